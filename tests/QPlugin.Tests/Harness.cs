using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using ApplianceStandIn;
using VMware.VIClient.Plugins2;
using VpxClientCommon.WizardFramework;
using ZENRATEC.VSClient.Util.Controller;
using ZENRATEC.VSClient.Util.NAS;

namespace ZENRATEC.VSClient.Tests
{
	/// <summary>
	/// What the tests share: the appliance stand-in on a free port, and the plug-in loaded by the
	/// tests as the client stand-in loads it (one server whose service URL names the server
	/// stand-in's inventory; each URL gets a fresh copy of stubs/Vim/inventory.xml).
	/// </summary>
	static class Harness
	{
		public const string Password = "secret";

		static Harness()
		{
			ServicePointManager.DefaultConnectionLimit = 50;
		}

		public static ApplianceServer StartAppliance(string model = "TS-1253U", string fw = "4.2.0", Action<ApplianceOptions> options = null)
		{
			var o = new ApplianceOptions
			{
				Port = ApplianceOptions.FreePort(), Model = model, Firmware = fw, Password = Password
			};
			if (options != null) options(o);
			var server = new ApplianceServer(o);
			server.Start();
			return server;
		}

		/// <summary>Loads a new QPlugin on a new VIApp whose server is a fresh inventory.</summary>
		public static VIApp LoadPlugin(string name, string apiType = "VirtualCenter", string apiVersion = "5.5")
		{
			var app = new VIApp();
			string url = string.Format("https://{0}.test/sdk?apiType={1}&apiVersion={2}", name, apiType, apiVersion);
			app.ServerList.Add(new ServerInfo(url, new Cookie("session", name)));
			// As in a new process: the datastore map list binds again to the list read at Load.
			typeof(PluginCtrl).GetField("_dsMapList", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(PluginCtrl.GetInstance(), null);
			new QPlugin().Load(app);
			PluginCtrl.GetInstance().ClearNasList();
			PluginCtrl.GetInstance().ClearDsCache();
			return app;
		}

		/// <summary>Registers the appliance stand-in with the plug-in, as Add does.</summary>
		public static Nas AddAppliance(ApplianceServer server)
		{
			var nas = new Nas("127.0.0.1", server.Port, NasUtil.PROTOCOL_TYPE.HTTP, "admin", Password);
			nas.NfsSecurityEnabled = true;
			nas.IscsiSecurityEnabled = true;
			PluginCtrl.GetInstance().AddNas(nas);
			return nas;
		}

		/// <summary>
		/// Names an inventory object for the host (as the client's tree does) and returns the
		/// host's reference to it.
		/// </summary>
		public static ManagedObjectReference Mor(VIApp app, string type, string value, string name)
		{
			var mor = new ManagedObjectReference(type, value);
			app.Inventory.SetName(mor, name);
			return mor;
		}

		/// <summary>
		/// Runs a modal wizard: <paramref name="drive"/> is called on the UI thread once the
		/// wizard shows, to fill its pages and press its buttons. Returns what run returned.
		/// </summary>
		public static bool RunWizard(Func<bool> run, Action<TocWizard> drive)
		{
			Exception error = null;
			var timer = new Timer { Interval = 50 };
			timer.Tick += delegate
			{
				TocWizard wizard = Application.OpenForms.OfType<TocWizard>().FirstOrDefault(w => w.Visible);
				if (wizard == null)
					return;
				timer.Stop();
				try { drive(wizard); }
				catch (Exception e) { error = e; wizard.Close(); }
			};
			timer.Start();
			bool result = run();
			timer.Stop();
			if (error != null)
				throw new Exception("driving the wizard failed", error);
			return result;
		}

		/// <summary>
		/// Answers the forms the code opens (modal ones included): every 50 ms each visible open
		/// form not answered yet is passed to <paramref name="answer"/> on the UI thread, which
		/// returns true once it has dealt with it. Stop the returned timer when done.
		/// </summary>
		public static Timer Answer(Func<Form, bool> answer)
		{
			var done = new HashSet<Form>();
			var timer = new Timer { Interval = 50 };
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
					if (form.Visible && !done.Contains(form) && answer(form))
						done.Add(form);
			};
			timer.Start();
			return timer;
		}

		/// <summary>The text of a message box form (Mono's MessageBoxForm), or null for another form.</summary>
		public static string MessageText(Form form)
		{
			FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
			return text == null ? null : (string)text.GetValue(form);
		}

		/// <summary>
		/// Fills Mono's open/save file dialog form with a file name and presses its Open/Save
		/// button (Mono's timer does not tick again inside its own tick); false for another form.
		/// </summary>
		public static bool AnswerFileDialog(Form form, string path)
		{
			FileDialog dialog = form.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
				.Select(f => f.GetValue(form) as FileDialog).FirstOrDefault(d => d != null);
			if (dialog == null)
				return false;
			Field<ComboBox>(dialog, "fileNameComboBox", typeof(FileDialog)).Text = path;
			Button button = Field<Button>(dialog, "openSaveButton", typeof(FileDialog));
			// Later, so that a message box it opens is answered by the next tick.
			form.BeginInvoke((Action)button.PerformClick);
			return true;
		}

		/// <summary>Pumps the UI thread's messages until the condition holds; false on timeout.</summary>
		public static bool WaitFor(Func<bool> condition, int timeoutMs = 10000)
		{
			var watch = Stopwatch.StartNew();
			while (!condition())
			{
				if (watch.ElapsedMilliseconds > timeoutMs)
					return false;
				Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
			return true;
		}

		/// <summary>A private field of the plug-in's forms and views.</summary>
		public static T Field<T>(object target, string name, Type type = null)
		{
			return (T)(type ?? target.GetType()).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
		}

		/// <summary>Calls a private handler of the plug-in's forms and views, as its control would.</summary>
		public static object Call(object target, string name, params object[] args)
		{
			return target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).Invoke(target, args);
		}

		/// <summary>Stops the appliance after the plug-in forgot it (else the settings write asks it).</summary>
		public static void Stop(ApplianceServer server)
		{
			PluginCtrl.GetInstance().ClearNasList();
			server.Stop();
		}
	}
}
