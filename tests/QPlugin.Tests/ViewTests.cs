using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ApplianceStandIn;
using Xunit;
using ZENRATEC.VSClient.GUI;
using ZENRATEC.VSClient.GUI.Storages;
using ZENRATEC.VSClient.Util.Controller;
using ZENRATEC.VSClient.Util.NAS;

namespace ZENRATEC.VSClient.Tests
{
	/// <summary>The jobs of the plug-in's view: the Storages list and the Datastores list.</summary>
	public class ViewTests : IDisposable
	{
		/// <summary>Closes the forms the test opened, also when one of its waits ran out.</summary>
		public void Dispose()
		{
			// The list is copied first because closing a form removes it from OpenForms during the
			// loop. Forms owned by another thread are closed through BeginInvoke on that thread.
			foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
				if (form.InvokeRequired) form.BeginInvoke((Action)form.Close);
				else form.Close();
		}

		/// <summary>The text the plug-in's string table gives a key.</summary>
		static string S(string key)
		{
			// The string table is found by type name in the plug-in's assembly and its static
			// GetString is invoked, so expected texts come from the same table the views use.
			return (string)typeof(QPlugin).Assembly.GetType("ZENRATEC.VSClient.Strings.StringTable").GetMethod("GetString").Invoke(null, new object[] { key });
		}

		static ZENRATECStorages ShowStorages()
		{
			var view = new ZENRATECStorages { Dock = DockStyle.Fill };
			var form = new Form();
			form.Controls.Add(view);
			form.Show();
			// The view is treated as loaded once its _bgws field is null.
			Assert.True(Harness.WaitFor(() => Harness.Field<object>(view, "_bgws") == null));
			return view;
		}

		static ListView Rows(ZENRATECStorages view)
		{
			return Harness.Field<ListView>(view, "lvQStorages");
		}

		/// <summary>Shows the appliance registered by the harness as the view lists it, row selected.</summary>
		static ZENRATECStorages ShowAppliance(ApplianceServer server)
		{
			Harness.LoadPlugin("views");
			Harness.AddAppliance(server).InitUtil();
			ZENRATECStorages view = ShowStorages();
			// Waits for both the single row and an idle worker before selecting the row, so the
			// menu handlers called next act on this appliance.
			Assert.True(Harness.WaitFor(() => Rows(view).Items.Count == 1 && Harness.Field<object>(view, "_bgws") == null));
			Rows(view).Items[0].Selected = true;
			return view;
		}

		/// <summary>
		/// Queues the action on the control's thread, so a button click runs after the answer
		/// callback has returned rather than inside it.
		/// </summary>
		static void Later(Control control, Action action)
		{
			control.BeginInvoke(action);
		}

		/// <summary>Clicks Add, fills AddNas and presses its button; returns the messages shown.</summary>
		static List<string> RunAdd(ZENRATECStorages view, string address, string password, Func<Form, bool> other = null)
		{
			// The callback handles message boxes by recording and closing them. The first AddNas
			// is filled, its Add button is clicked later, and false is returned. When that same
			// dialog is seen again it is closed only if a message was recorded, and that outcome
			// is returned. Any other form goes to other, or gets false.
			var messages = new List<string>();
			AddNas dialog = null;
			Harness.Answer(f =>
			{
				string text = Harness.MessageText(f);
				if (text != null) { messages.Add(text); f.Close(); return true; }
				if (f is AddNas && dialog == null)
				{
					dialog = (AddNas)f;
					Harness.Field<ComboBox>(f, "txtNasServerComboBox").Text = address;
					Harness.Field<TextBox>(f, "txtPassword").Text = password;
					Later(f, () => Harness.Field<Button>(f, "AddButton").PerformClick());
					return false;
				}
				if (f == dialog) { if (messages.Count > 0) f.Close(); return messages.Count > 0; }
				return other != null && other(f);
			}, () => Harness.Call(view, "lleAddNAS_LinkClicked", null, null));
			return messages;
		}

		/// <summary>
		/// Handles only NasSettings: it ticks the named box, clicks OK later and returns true. Any
		/// other form gets false.
		/// </summary>
		static bool TickAndOk(Form f, string checkBox)
		{
			if (!(f is NasSettings)) return false;
			Harness.Field<CheckBox>(f, checkBox).Checked = true;
			Later(f, () => Harness.Field<Button>(f, "OkButton").PerformClick());
			return true;
		}

		/// <summary>
		/// A new Nas with its own InitUtil reads the protocol flags from the appliance, not from
		/// the plug-in's copy.
		/// </summary>
		static Nas Fresh(ApplianceServer server)
		{
			var nas = new Nas("127.0.0.1", server.Port, NasUtil.PROTOCOL_TYPE.HTTP, "admin", Harness.Password);
			Assert.True(nas.InitUtil());
			return nas;
		}

		[Fact]
		public void AddListsTheApplianceWritesItAndEnablesTheProtocolThatIsOff()
		{
			// With NFS off, adding the appliance brings up NasSettings, where the test ticks
			// chkNfsEnabled.
			ApplianceServer server = Harness.StartAppliance(options: o => o.Nfs = false);
			try
			{
				Harness.LoadPlugin("views-add");
				ZENRATECStorages view = ShowStorages();

				List<string> messages = RunAdd(view, "127.0.0.1:" + server.Port, Harness.Password, f => TickAndOk(f, "chkNfsEnabled"));

				Assert.Empty(messages);
				Nas nas = PluginCtrl.GetInstance().NasList.Single();
				// The serial number in the settings file shows that the add was written out.
				Assert.Contains(nas.SerialNumber, File.ReadAllText(Harness.SettingsFile));
				Assert.Equal("127.0.0.1", Rows(view).Items[0].SubItems[1].Text);
				// Column 6 of a row lists the enabled protocols.
				Assert.Contains("NFS", Rows(view).Items[0].SubItems[6].Text);
				Assert.True(Fresh(server).NfsProtocolEnabled);
			}
			finally { Harness.Stop(server); }
		}

		[Fact]
		public void AddShowsTheMessagesOfItsChecks()
		{
			ApplianceServer server = Harness.StartAppliance();
			ApplianceServer old = Harness.StartAppliance(fw: "3.8.1");
			try
			{
				Harness.LoadPlugin("views-add-errors");
				ZENRATECStorages view = ShowStorages();
				string address = "127.0.0.1:" + server.Port;
				// Each tuple holds an address, a password and the string-table key of the one
				// message expected. The cases are an empty address, an empty password, an address
				// with an out-of-range part, a free port nothing listens on, a wrong password and
				// the older firmware.
				var cases = new[]
				{
					Tuple.Create("", "x", "nas.add.ip.empty"),
					Tuple.Create(address, "", "MAIN_APP_ADD_NAS_MSG_password_empty"),
					Tuple.Create("300.1.1.1", "x", "MAIN_APP_ADD_NAS_MSG_IP_format"),
					Tuple.Create("127.0.0.1:" + ApplianceOptions.FreePort(), "x", "MAIN_APP_ADD_NAS_MSG_FAILED_TO_INIT_MSG"),
					Tuple.Create(address, "wrong", "NAS authentication failed, verify the login and password is correct."),
					Tuple.Create("127.0.0.1:" + old.Port, Harness.Password, "MAIN_APP_ADD_NAS_MSG_MODEL_NOT_SUPPORT"),
				};
				foreach (var c in cases)
					Assert.Equal(new[] { S(c.Item3) }, RunAdd(view, c.Item1, c.Item2));

				// Registering the appliance directly first makes the same address a duplicate, and
				// the list stays at one entry.
				Harness.AddAppliance(server);
				Assert.Equal(new[] { S("MAIN_APP_ADD_NAS_MSG_duplicate_nas") }, RunAdd(view, address, Harness.Password));
				Assert.Single(PluginCtrl.GetInstance().NasList);
			}
			finally { Harness.Stop(server); old.Stop(); }
		}

		[Fact]
		public void AddReportsASettingsFileItCannotWrite()
		{
			ApplianceServer server = Harness.StartAppliance();
			try
			{
				Harness.LoadPlugin("views-add-unwritable");
				ZENRATECStorages view = ShowStorages();
				// A folder in the settings file's place cannot be written as a file.
				File.Delete(Harness.SettingsFile);
				Directory.CreateDirectory(Harness.SettingsFile);

				// The failed write gives exactly one message, and no row is added.
				Assert.Single(RunAdd(view, "127.0.0.1:" + server.Port, Harness.Password));
				Assert.Empty(Rows(view).Items);
			}
			finally { Directory.Delete(Harness.SettingsFile); Harness.Stop(server); }
		}

		[Fact]
		public void SetCredentialsChecksTheNewPasswordAndSavesTheChoices()
		{
			ApplianceServer server = Harness.StartAppliance();
			try
			{
				ZENRATECStorages view = ShowAppliance(server);
				Nas nas = PluginCtrl.GetInstance().NasList.Single();
				// Set Credentials reopens AddNas. The callback enters the password again, unticks
				// NFS security and clicks Add.
				Harness.Answer(f =>
				{
					if (!(f is AddNas)) return false;
					Harness.Field<TextBox>(f, "txtPassword").Text = Harness.Password;
					Harness.Field<CheckBox>(f, "chkNfsSecurity").Checked = false;
					Later(f, () => Harness.Field<Button>(f, "AddButton").PerformClick());
					return true;
				}, () => Harness.Call(view, "tsmiSetCredentials_Click", null, EventArgs.Empty));

				Assert.False(nas.NfsSecurityEnabled);
				// The choice is saved as CDATA "no" in the settings file.
				Assert.Contains("<NfsSecurityEnabled><![CDATA[no]]>", File.ReadAllText(Harness.SettingsFile));
			}
			finally { Harness.Stop(server); }
		}

		[Fact]
		public void RemoveAsksThenDropsTheApplianceFromTheListAndTheSettingsFile()
		{
			ApplianceServer server = Harness.StartAppliance();
			try
			{
				ZENRATECStorages view = ShowAppliance(server);
				string serial = PluginCtrl.GetInstance().NasList.Single().SerialNumber;
				var asked = new List<string>();
				// Every message box is recorded and answered Yes through DialogResult, which
				// confirms the removal.
				Harness.Answer(f =>
				{
					if (Harness.MessageText(f) == null) return false;
					asked.Add(Harness.MessageText(f));
					f.DialogResult = DialogResult.Yes;
					return true;
				}, () => Harness.Call(view, "tsmiRemove_Click", null, EventArgs.Empty));

				Assert.Equal(new[] { S("MAIN_APP_MSG_confirm_remove") }, asked);
				Assert.Empty(Rows(view).Items);
				Assert.Empty(PluginCtrl.GetInstance().NasList);
				Assert.DoesNotContain(serial, File.ReadAllText(Harness.SettingsFile));
			}
			finally { Harness.Stop(server); }
		}

		/// <summary>
		/// No URL opener is installed here, so Mono's shell execute runs the URL as a program path
		/// from the working directory: an executable "http:/127.0.0.1:PORT" there records the call.
		/// </summary>
		[Fact]
		public void OpenWebPageOpensTheAppliancesAddress()
		{
			ApplianceServer server = Harness.StartAppliance();
			string cwd = Environment.CurrentDirectory;
			string dir = Path.Combine(Path.GetTempPath(), "views-open-" + Guid.NewGuid().ToString("N"));
			try
			{
				ZENRATECStorages view = ShowAppliance(server);
				string opener = Path.Combine(dir, "http:", "127.0.0.1:" + server.Port);
				Directory.CreateDirectory(Path.GetDirectoryName(opener));
				// The script writes "$0.log" next to itself, so a run shows up as the opener path
				// plus ".log".
				File.WriteAllText(opener, "#!/bin/sh\necho opened > \"$0.log\"\n");
				Process.Start("chmod", "+x \"" + opener + "\"").WaitForExit();
				// The working directory is process-wide, so it is set only after the view is
				// loaded and is restored in finally.
				Environment.CurrentDirectory = dir;

				Harness.Call(view, "tsmiOpenWeb_Click", null, EventArgs.Empty);

				Assert.True(Harness.WaitFor(() => File.Exists(opener + ".log")));
			}
			finally
			{
				Environment.CurrentDirectory = cwd;
				Harness.Stop(server);
				if (Directory.Exists(dir)) Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void EnableProtocolsSwitchesIscsiOnAndRedrawsTheRow()
		{
			ApplianceServer server = Harness.StartAppliance(options: o => o.Iscsi = false);
			try
			{
				ZENRATECStorages view = ShowAppliance(server);
				Assert.DoesNotContain("iSCSI", Rows(view).Items[0].SubItems[6].Text);
				// Ticks chkIscsiEnabled in NasSettings and confirms it.
				Harness.Answer(f => TickAndOk(f, "chkIscsiEnabled"), () => Harness.Call(view, "tsmiProtocols_Click", null, EventArgs.Empty));

				// The change is checked on the appliance itself and in the redrawn row.
				Assert.True(Fresh(server).IscsiProtocolEnabled);
				Assert.Contains("iSCSI", Rows(view).Items[0].SubItems[6].Text);
			}
			finally { Harness.Stop(server); }
		}

		/// <summary>
		/// Records and closes message boxes like RunAdd, and hands every other form to
		/// AnswerFileDialog with the given path.
		/// </summary>
		static List<string> RunFileLink(ZENRATECStorages view, string link, string path)
		{
			var messages = new List<string>();
			Harness.Answer(f =>
			{
				string text = Harness.MessageText(f);
				if (text != null) { messages.Add(text); f.Close(); return true; }
				return Harness.AnswerFileDialog(f, path);
			}, () => Harness.Call(view, link, null, null));
			return messages;
		}

		[Fact]
		public void ExportThenImportBringsTheApplianceBack()
		{
			ApplianceServer server = Harness.StartAppliance();
			string file = Path.Combine(Path.GetTempPath(), "views-export-" + Guid.NewGuid().ToString("N") + ".xml");
			try
			{
				ZENRATECStorages view = ShowAppliance(server);
				string serial = PluginCtrl.GetInstance().NasList.Single().SerialNumber;

				Assert.Equal(new[] { S("MAIN_APP_MSG_export_successful") }, RunFileLink(view, "lleExportSettings_LinkClicked", file));
				Assert.Contains(serial, File.ReadAllText(file));

				// The list is emptied so that only the import can bring the appliance back.
				PluginCtrl.GetInstance().ClearNasList();
				Assert.Equal(new[] { S("MAIN_APP_MSG_import_successful") }, RunFileLink(view, "lleImportSettings_LinkClicked", file));
				Assert.Equal(serial, PluginCtrl.GetInstance().NasList.Single().SerialNumber);
				// The row comes back through the view's background reload, so the test polls for
				// it.
				Assert.True(Harness.WaitFor(() => Rows(view).Items.Count == 1));

				// Content that isn't a settings file must give the failure message.
				File.WriteAllText(file, "not a settings file");
				Assert.Equal(new[] { S("MAIN_APP_MSG_import_fail") }, RunFileLink(view, "lleImportSettings_LinkClicked", file));
			}
			finally { Harness.Stop(server); File.Delete(file); }
		}

		[Fact]
		public void RefreshShowsAnApplianceThatStoppedAnsweringAsOffline()
		{
			ApplianceServer server = Harness.StartAppliance();
			try
			{
				ZENRATECStorages view = ShowAppliance(server);
				// Column 4 holds the status text.
				Assert.Equal(S("MAIN_APP_STATUS_normal"), Rows(view).Items[0].SubItems[4].Text);
				server.Stop();

				Harness.Call(view, "lleRefresh_LinkClicked", null, null);

				Assert.True(Harness.WaitFor(() => Harness.Field<object>(view, "_bgws") == null));
				// After the refresh, an appliance that no longer answers shows "N/A".
				Assert.Equal("N/A", Rows(view).Items[0].SubItems[4].Text);
			}
			finally { Harness.Stop(server); }
		}

		static ZENRATECDatastores ShowDatastores()
		{
			var view = new ZENRATECDatastores(MainView.getInstance()) { Dock = DockStyle.Fill };
			var form = new Form();
			form.Controls.Add(view);
			form.Show();
			// The Datastores view loads through _bgWorkReload and counts as ready once that field
			// is null.
			Assert.True(Harness.WaitFor(() => Harness.Field<BackgroundWorker>(view, "_bgWorkReload") == null, 15000));
			return view;
		}

		[Fact]
		public void RefreshListsTheConnectedDatastoresOfTheAppliances()
		{
			ApplianceServer server = Harness.StartAppliance();
			try
			{
				Harness.LoadPlugin("views-ds");
				Harness.AddAppliance(server);
				ZENRATECDatastores view = ShowDatastores();

				ListViewItem row = Harness.Field<ListView>(view, "lveOnlineDS").Items.Cast<ListViewItem>()
					.Single(r => r.SubItems[0].Text == "nfs-appliance");
				// The expected columns are name, server, status and capacity, then a second size
				// with its share of the capacity (320 / 500 = 64.0%), then the protocol and three
				// counts.
				Assert.Equal(new[] { "nfs-appliance", "127.0.0.1", S("MAIN_APP_STATUS_normal"), "500 GB", "320 GB (64.0%)", "NFS", "2", "1", "1" },
					row.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
			}
			finally { Harness.Stop(server); }
		}

		[Fact]
		public void ForgetRemovesARememberedNfsMapButNotAnIscsiOne()
		{
			Harness.LoadPlugin("views-forget");
			PluginCtrl ctrl = PluginCtrl.GetInstance();
			ctrl.DsMapList.Clear();
			ctrl.DsMapList.Add(new PluginCtrl.NfsDsMap("gone-nfs", "gone-nfs", "/gone", "192.0.2.1"));
			ctrl.DsMapList.Add(new PluginCtrl.IscsiDsMap("gone-lun", "gone-lun", "iqn.2004-04.com.zenratec:gone", "192.0.2.1"));
			ZENRATECDatastores view = ShowDatastores();
			ListView offline = Harness.Field<ListView>(view, "lveOfflineDS");
			// Selects the named offline row and raises the context menu's Opening handler with a
			// fresh CancelEventArgs; the menu opens when Cancel stays false.
			Func<string, bool> menuOpens = name =>
			{
				offline.Items.Cast<ListViewItem>().Single(r => r.SubItems[0].Text == name).Selected = true;
				var e = new CancelEventArgs();
				Harness.Call(view, "cmsLveOnlineDS_Opening", null, e);
				return !e.Cancel;
			};

			// The menu is cancelled for the iSCSI map but opens for the NFS one, and Forget then
			// acts on the selected NFS row.
			Assert.False(menuOpens("gone-lun"));
			Assert.True(menuOpens("gone-nfs"));
			Harness.Call(view, "tsmiForget_Click", null, EventArgs.Empty);

			Assert.DoesNotContain(ctrl.DsMapList, m => m.DsUID == "gone-nfs");
			Assert.DoesNotContain("gone-nfs", File.ReadAllText(Harness.SettingsFile));
			Assert.Contains("gone-lun", File.ReadAllText(Harness.SettingsFile));
		}

		[Fact]
		public void EnterOnTheOnlyScanResultPicksIt()
		{
			var scan = new FormScan(null);
			DataGridView grid = Harness.Field<DataGridView>(scan, "dataGridView_SCAN_NAS");
			// On a form of its own: showing FormScan would start a scan.
			new Form { Controls = { grid } }.Show();
			// One row with five columns, the third holding the address that Enter should pick.
			grid.Rows.Add("standin", "TS-0000U", "192.0.2.7", "4.2.0", "02:00:00:00:00:01");
			grid.CurrentCell = grid.Rows[0].Cells[0];
			// Character '\r' stands for the Enter key.
			Harness.Call(scan, "dataGridView_SCAN_NAS_KeyPress", grid, new KeyPressEventArgs('\r'));
			Assert.Equal("192.0.2.7", scan.ServerIp);
		}

		/// <summary>
		/// The scan inside two network namespaces made here: the appliance stand-in with its
		/// discovery responder in one, this assembly driving AddNas's Scan in the other (see
		/// ScanDriver). Nothing is broadcast on this machine's own interfaces.
		/// </summary>
		[NetnsFact]
		public void ScanFindsTheApplianceAndPickingItFillsTheAddress()
		{
			// The process id in the namespace names keeps concurrent runs apart.
			string a = "qvs" + Process.GetCurrentProcess().Id + "a", b = "qvs" + Process.GetCurrentProcess().Id + "b";
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			Process appliance = null;
			try
			{
				Ip("netns add " + a);
				Ip("netns add " + b);
				// A veth pair links the two namespaces, one end in each.
				Ip("link add " + a + "0 netns " + a + " type veth peer name " + b + "0 netns " + b);
				Ip("-n " + a + " addr add 10.200.0.1/24 dev " + a + "0");
				Ip("-n " + b + " addr add 10.200.0.2/24 dev " + b + "0");
				Ip("-n " + a + " link set lo up");
				Ip("-n " + a + " link set " + a + "0 up");
				Ip("-n " + b + " link set " + b + "0 up");
				appliance = Start("ip", "netns exec " + b + " mono \"" + Path.Combine(dir, "Appliance.exe") + "\" --address 10.200.0.2 --port 8080 --discovery");
				Assert.Contains("listening", appliance.StandardOutput.ReadLine());

				// The driver is this assembly started with "scan", which runs ScanDriver.Main in
				// namespace a.
				Process driver = Start("ip", "netns exec " + a + " mono \"" + Path.Combine(dir, "QPlugin.Tests.exe") + "\" scan");
				string output = driver.StandardOutput.ReadToEnd();
				// Waits up to 20000 ms for the driver to exit, then kills it.
				if (!driver.WaitForExit(20000)) driver.Kill();

				// The driver prints the picked address last, so only the final output line is
				// compared.
				Assert.Equal("10.200.0.2", output.Trim().Split('\n').Last().Trim());
			}
			finally
			{
				if (appliance != null && !appliance.HasExited) appliance.Kill();
				// Deletion isn't checked, so cleanup carries on when setup failed part of the way.
				Ip("netns del " + a, false);
				Ip("netns del " + b, false);
			}
		}

		static Process Start(string file, string args)
		{
			// Shell execute is off so that stdout and stderr can be redirected and read.
			return Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
		}

		internal static bool Ip(string args, bool check = true)
		{
			// Stderr is read to the end before WaitForExit, so a full pipe can't stall ip. When
			// check is set, a nonzero exit fails the test with the command line; the success flag
			// is returned either way.
			Process p = Process.Start(new ProcessStartInfo("ip", args) { UseShellExecute = false, RedirectStandardError = true });
			p.StandardError.ReadToEnd();
			p.WaitForExit();
			Assert.True(!check || p.ExitCode == 0, "ip " + args);
			return p.ExitCode == 0;
		}
	}

	/// <summary>Skips the test, with a message, where namespaces cannot be made (not root, no iproute2).</summary>
	public sealed class NetnsFactAttribute : FactAttribute
	{
		public NetnsFactAttribute()
		{
			// Probes by creating and deleting a throwaway namespace. An exception or a failed add
			// sets Skip.
			string name = "qvsprobe" + Process.GetCurrentProcess().Id;
			bool made = false;
			try { made = ViewTests.Ip("netns add " + name, false); }
			catch (Exception) { }
			if (made) ViewTests.Ip("netns del " + name, false);
			else Skip = "ip netns is not permitted here (needs root and iproute2); the scan test runs only inside namespaces it makes";
		}
	}

	/// <summary>
	/// Run by the scan test inside its client namespace: opens AddNas, presses Scan, picks the
	/// first appliance FormScan lists and prints the address AddNas then shows. Gives up after 60 s.
	/// </summary>
	static class ScanDriver
	{
		/// <summary>
		/// WinForms dialogs need a single-threaded apartment.
		/// </summary>
		[STAThread]
		static int Main(string[] args)
		{
			// Any other arguments end the program with exit code 2.
			if (args.Length != 1 || args[0] != "scan") return 2;
			var add = new AddNas(null);
			Harness.Answer(f =>
			{
				// On AddNas, Scan is clicked later. Once FormScan has rows, the first row is
				// selected, a left click on cell 0,0 is simulated, and AddNas is closed later.
				if (f is AddNas) { f.BeginInvoke((Action)(() => Harness.Call(f, "btnScan_Click", null, EventArgs.Empty))); return true; }
				DataGridView grid = f is FormScan ? Harness.Field<DataGridView>(f, "dataGridView_SCAN_NAS") : null;
				if (grid == null || grid.Rows.Count == 0) return false;
				grid.Rows[0].Selected = true;
				Harness.Call(f, "dataGridView_SCAN_NAS_CellMouseClick", grid, new DataGridViewCellMouseEventArgs(0, 0, 0, 0, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0)));
				add.BeginInvoke((Action)add.Close);
				return true;
			}, () => add.ShowDialog());
			// This printed line is the last one the scan test reads.
			Console.WriteLine(Harness.Field<ComboBox>(add, "txtNasServerComboBox").Text);
			return 0;
		}
	}
}
