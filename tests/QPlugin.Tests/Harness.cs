using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using ApplianceStandIn;
using VMware.VIClient.Plugins2;
using VpxClientCommon.WizardFramework;
using Xunit;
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

		/// <summary>The plug-in's settings file under Mono (its common application-data folder).</summary>
		public static readonly string SettingsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "QSVCPlugin", "QVSCPlugin.xml");

		static Harness()
		{
			ServicePointManager.DefaultConnectionLimit = 50;
		}

		public static ApplianceServer StartAppliance(string model = "TS-0000U", string fw = "4.2.0", Action<ApplianceOptions> options = null)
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
		/// <param name="inventory">Another inventory file for the server stand-in (see stubs/Vim/Inventory.cs).</param>
		public static VIApp LoadPlugin(string name, string apiType = "VirtualCenter", string apiVersion = "5.5", string inventory = null)
		{
			var app = new VIApp();
			string url = string.Format("https://{0}.test/sdk?apiType={1}&apiVersion={2}", name, apiType, apiVersion);
			if (inventory != null)
				url += "&inventory=" + Uri.EscapeDataString(inventory);
			app.ServerList.Add(new ServerInfo(url, new Cookie("session", name)));
			// As in a new client process: the client helper keeps the first app it is given, and
			// the controller binds its datastore map list once to the first server.
			ZENRATEC.VSClient.Util.VSphere.VscUtil.Destroy();
			// Mono posts every WinForms callback, BackgroundWorker completions among them, to one
			// control made on the first thread that used WinForms. xunit may run a later test class
			// on another pool thread, where those callbacks would never arrive; a client has one UI
			// thread, so the control is made again on this one.
			FieldInfo invoke = typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.NonPublic | BindingFlags.Static);
			if (invoke != null && ((Control)invoke.GetValue(null)).InvokeRequired)
			{
				var control = new Control();
				control.CreateControl();
				invoke.SetValue(null, control);
			}
			typeof(PluginCtrl).GetField("_dsMapList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(PluginCtrl.GetInstance(), null);
			new QPlugin().Load(app);
			PluginCtrl.GetInstance().ClearNasList();
			PluginCtrl.GetInstance().ClearDsCache();
			PluginCtrl.GetInstance().DsMapList.Clear();
			return app;
		}

		/// <summary>The stand-in's inventory.xml with more elements in its datacenter, as a new file.</summary>
		public static string Inventory(string name, params XElement[] more)
		{
			string dir = Path.GetDirectoryName(new Uri(typeof(Vim25Api.VimService).Assembly.CodeBase).LocalPath);
			XElement doc = XElement.Load(Path.Combine(dir, "inventory.xml"));
			doc.Element("datacenter").Add(more);
			string file = Path.Combine(Path.GetTempPath(), name + ".xml");
			doc.Save(file);
			return file;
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
		/// wizard shows, to fill its pages and press its buttons. Returns what run returned; fails
		/// as <see cref="Answer"/> does when the wizard is still open after 60 s.
		/// </summary>
		public static bool RunWizard(Func<bool> run, Action<TocWizard> drive)
		{
			Exception error = null;
			bool result = false;
			Answer(f =>
			{
				var wizard = f as TocWizard;
				if (wizard == null)
					return false;
				try { drive(wizard); }
				catch (Exception e) { error = e; wizard.Close(); }
				return true;
			}, () => result = run());
			if (error != null)
				throw new Exception("driving the wizard failed", error);
			return result;
		}

		/// <summary>
		/// Opens the plug-in's inventory menu at <paramref name="point"/> for an object as the client
		/// does (activate, context change, submenu opening) and returns its item named
		/// <paramref name="text"/>, or null.
		/// </summary>
		public static ToolStripMenuItem MenuItem(VIApp app, string point, ManagedObjectReference mor, string text)
		{
			Extension ext = app.GetExtensions(point)[0];
			ext.RaiseActivated();
			ext.RaiseContextChanged(mor);
			var menu = (ToolStripMenuItem)ext.Content;
			typeof(ToolStripDropDownItem).GetMethod("OnDropDownShow", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(menu, new object[] { EventArgs.Empty });
			return menu.DropDownItems.OfType<ToolStripMenuItem>().FirstOrDefault(i => i.Text == text);
		}

		/// <summary>
		/// Runs <paramref name="body"/>, which opens forms (modal ones included), while every 50 ms
		/// each visible form it opened and not answered yet is passed to <paramref name="answer"/> on
		/// the UI thread, which returns true once it has dealt with it. Forms still open after 60 s
		/// are closed and the test fails, so that a modal loop that never ends does not stop the run.
		/// </summary>
		public static void Answer(Func<Form, bool> answer, Action body)
		{
			var done = new HashSet<Form>();
			List<Form> before = Application.OpenForms.Cast<Form>().ToList();
			var clock = Stopwatch.StartNew();
			bool late = false;
			var timer = new Timer { Interval = 50 };
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms.Cast<Form>().Except(before).ToList())
					if (clock.ElapsedMilliseconds > 60000) { late = true; form.BeginInvoke((Action)form.Close); }
					else if (form.Visible && !done.Contains(form) && answer(form))
						done.Add(form);
			};
			timer.Start();
			try { body(); }
			finally { timer.Stop(); }
			Assert.False(late, "forms still open after 60 s were closed");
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
			// Mono's dialog refuses a name while its folder, by default the Desktop, does not exist.
			Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Desktop"));
			Field<ComboBox>(dialog, "fileNameComboBox", typeof(FileDialog)).Text = path;
			Button button = Field<Button>(dialog, "openSaveButton", typeof(FileDialog));
			// Later, so that a message box it opens is answered by the next tick.
			form.BeginInvoke((Action)button.PerformClick);
			return true;
		}

		/// <summary>Pumps the UI thread until <paramref name="done"/> holds; false after the timeout.</summary>
		public static bool WaitFor(Func<bool> done, int timeoutMs = 15000)
		{
			var clock = System.Diagnostics.Stopwatch.StartNew();
			while (!done())
			{
				if (clock.ElapsedMilliseconds > timeoutMs)
					return false;
				Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
			return true;
		}

		/// <summary>Waits until the wizard enables Next (pages load in the background), then presses it.</summary>
		public static bool Next(TocWizard wizard)
		{
			return WaitFor(() => wizard.NextEnabled) && wizard.PressNext();
		}

		/// <summary>The control named <paramref name="name"/> (the designer's name) inside <paramref name="root"/>.</summary>
		public static T Find<T>(Control root, string name) where T : Control
		{
			return (T)root.Controls.Find(name, true).Single();
		}

		/// <summary>
		/// Runs <paramref name="body"/> while a timer answers every message box (from any thread)
		/// with its default button; returns the texts of the boxes answered.
		/// </summary>
		public static List<string> AnswerMessages(Action body)
		{
			var texts = new List<string>();
			var closing = new HashSet<Form>();
			var timer = new Timer { Interval = 50 };
			timer.Tick += delegate
			{
				foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && f.Visible).ToList())
				{
					if (!closing.Add(box))
						continue;
					lock (texts) texts.Add(MessageText(box) ?? box.Text);
					box.BeginInvoke((Action)box.Close);
				}
			};
			timer.Start();
			try { body(); }
			finally { timer.Stop(); }
			return texts;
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
