/*
 * Checks the create-datastore wizards started from the host, datacenter and cluster menus, against
 * an appliance server and the in-memory management server. Create starts the appliance, loads the
 * plug-in under a new name, adds the appliance, lets a test prepare it, then points the menu at
 * the given object and clicks its first item. A test's fill action drives the pages while message
 * box texts are collected in _messages. Create then waits for the wizard's work to end and reads
 * the settings file once. AssertCreated checks the outcome on the server, in the plug-in's maps
 * and in that file, and each test stops the appliance in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using ApplianceStandIn;
using VMware.VIClient.Plugins2;
using VpxClientCommon.WizardFramework;
using Xunit;
using ZENRATEC.VSClient.GUI.CreateDatastore;
using ZENRATEC.VSClient.Util.Controller;
using ZENRATEC.VSClient.Util.VSphere;

namespace ZENRATEC.VSClient.Tests
{
	/// <summary>The create-datastore wizards, started from the inventory menus, against the stand-ins.</summary>
	public class CreateTests
	{

		/// <summary>
		/// Create sets these fields and the asserts read them afterwards. xUnit makes a new class
		/// instance for each test, so they never carry over between tests.
		/// </summary>
		ApplianceServer _server;
		VIApp _app;
		CreateDsWizard _wizard;
		readonly List<string> _messages = new List<string>();
		string _settings;

		/// <summary>
		/// Clicks the create item of the object's inventory menu with the appliance registered;
		/// <paramref name="fill"/> drives the pages. Message boxes are answered and kept in _messages.
		/// </summary>
		void Create(string point, string type, string name, Action<TocWizard> fill, string model = "TS-0000U", Action<Util.NAS.Nas> setup = null, string inventory = null)
		{
			_server = Harness.StartAppliance(model);
			// A new Guid in each call makes the plug-in name differ on every run.
			_app = Harness.LoadPlugin("create-" + Guid.NewGuid().ToString("N"), inventory: inventory);
			Util.NAS.Nas nas = Harness.AddAppliance(_server);
			if (setup != null)
				setup(nas);
			Extension menu = _app.GetExtensions("InventoryMenus." + point)[0];
			// The menu is activated and given the object's reference before its first drop-down
			// item is read and clicked, so the item acts on that object.
			menu.RaiseActivated();
			menu.RaiseContextChanged(Harness.Mor(_app, type, name, name));
			ToolStripItem item = ((ToolStripMenuItem)menu.Content).DropDownItems[0];
			_messages.AddRange(Harness.AnswerMessages(() =>
			{
				Harness.RunWizard(() => { item.PerformClick(); return true; }, w => { _wizard = (CreateDsWizard)w; fill(w); });
				// The wizard's work can continue after its pages are done, so IsRunning turning
				// false is the end signal, with 20000 as the limit.
				Assert.True(Harness.WaitFor(() => !_wizard.IsRunning(), 20000), "the create wizard did not finish");
				// Read at once: test runs in other work trees on this machine write the same file.
				_settings = File.Exists(Harness.SettingsFile) ? File.ReadAllText(Harness.SettingsFile) : "";	// not there until a first write
			}));
		}

		/// <summary>Presses Next on the summary page (Finish).</summary>
		static void Finish(TocWizard w)
		{
			// The first Next must land on the summary page and the second is Finish. If a page
			// before the summary still needs input, the type assert fails.
			Assert.True(Harness.Next(w));
			Assert.IsType<TocSummaryPage>(w.CurrentPage);
			Assert.True(Harness.Next(w));
		}

		/// <summary>State and progress of the server's last task.</summary>
		static Vim25Api.TaskInfoState LastTask()
		{
			VsUtil vs = PluginCtrl.GetInstance().VsUtil;
			// Takes the task manager's recentTask list and reads the state of its last entry,
			// which is taken as the wizard's task. Last throws on an empty list.
			var tasks = (Vim25Api.ManagedObjectReference[])vs.GetDynamicProperty(vs.SvcContent.taskManager, "recentTask");
			return (Vim25Api.TaskInfoState)vs.GetDynamicProperty(tasks.Last(), "info.state");
		}

		static VsDatastore Datastore(string name)
		{
			// Gives null when no datastore has the name, and throws when two do.
			return PluginCtrl.GetInstance().VsUtil.GetDatastoreList().SingleOrDefault(d => d.Name == name);
		}

		static string[] MountedOn(VsDatastore ds)
		{
			// The mount list is fetched first because MountedHostList is read right after. Sorting
			// the names makes the result independent of the server's order.
			ds.GetHostMountList();
			return ds.MountedHostList.Select(h => h.Name).OrderBy(n => n).ToArray();
		}

		static void SelectType(TocWizard w, bool nfs)
		{
			// Starts on the first page: Next goes to the type page, the radio button picks NFS or
			// iSCSI, Next goes to that type's page, and then it waits for that page to enable
			// Next.
			Assert.True(Harness.Next(w));
			var page = (CreateDsSelectTypePage)w.CurrentPage;
			(nfs ? page.nfsProtocol : page.iscsiProtocol).Checked = true;
			Assert.True(Harness.Next(w));
			Assert.True(Harness.WaitFor(() => w.NextEnabled));
		}

		void AssertCreated(string name, params string[] hosts)
		{
			// Any message box counts as a failure. The hosts must be passed in name order to match
			// MountedOn, and the settings text read in Create must contain the name.
			Assert.Empty(_messages);
			VsDatastore ds = Datastore(name);
			Assert.NotNull(ds);
			Assert.Equal(hosts, MountedOn(ds));
			Assert.Equal(Vim25Api.TaskInfoState.success, LastTask());
			Assert.Contains(PluginCtrl.GetInstance().DsMapList, m => m.DsName == name);
			Assert.True(_settings.Contains(name), _settings);
		}

		[Fact]
		public void NfsOnAnExistingVolumeForAHost()
		{
			string share = null;
			try
			{
				Create("HostSystem", "HostSystem", "esx3.lab.local", w =>
				{
					SelectType(w, true);
					var page = (CreateDsNfsPage)w.CurrentPage;
					Harness.Find<RadioButton>(page, "rbExistVolume").Checked = true;
					Harness.Find<TextBox>(page, "tbNfsDsName").Text = "nfs-new";
					// The share name is read from the page before Finish so the appliance can be
					// asked about that share afterwards.
					share = page.ShareName;
					Finish(w);
				});
				AssertCreated("nfs-new", "esx3.lab.local");
				Assert.Equal(new[] { "10.0.0.13" }, _server.NfsHosts(share));
			}
			finally { Harness.Stop(_server); }
		}

		[Fact]
		public void NfsOnANewShareOnAPoolForADatacenter()
		{
			string share = null;
			try
			{
				Create("Datacenter", "Datacenter", "DC1", w =>
				{
					Assert.True(Harness.WaitFor(() => w.NextEnabled));
					ListBox hosts = Harness.Find<ListBox>(w, "lbHosts");
					// The default selection is cleared so that only esx1 and esx3, picked by
					// address, are chosen. A missing address gives IndexOf -1, which SetSelected
					// rejects by throwing.
					hosts.ClearSelected();
					foreach (string ip in new[] { "10.0.0.11", "10.0.0.13" })
						hosts.SetSelected(hosts.Items.Cast<object>().Select(o => o.ToString()).ToList().IndexOf(ip), true);
					SelectType(w, true);
					var page = (CreateDsNfsPage)w.CurrentPage;
					Harness.Find<RadioButton>(page, "rbNewVolume").Checked = true;
					Assert.Equal(100m, Harness.Find<NumericUpDown>(page, "nudSize").Value);	// the page's starting size, in GB
					Harness.Find<TextBox>(page, "tbNfsDsName").Text = "nfs-pool";
					share = page.ShareName;
					Finish(w);
				});
				AssertCreated("nfs-pool", "esx1.lab.local", "esx3.lab.local");
				Assert.Equal(new[] { "10.0.0.11", "10.0.0.13" }, _server.NfsHosts(share).OrderBy(h => h));
			}
			finally { Harness.Stop(_server); }
		}

		[Fact]
		public void IscsiBlockBasedForAHost()
		{
			string target = null;
			try
			{
				Create("HostSystem", "HostSystem", "esx3.lab.local", w =>
				{
					SelectType(w, false);
					Harness.Find<TextBox>(w.CurrentPage, "tbIscsiDsName").Text = "lun-block";
					target = ((CreateDsIscsiPage)w.CurrentPage).TargetName;
					Finish(w);
				});
				AssertCreated("lun-block", "esx3.lab.local");
				// This is esx3's initiator name, and it must be on the new target's initiator
				// list.
				Assert.Contains("iqn.1998-01.local.hypervisor:esx3-5b3c7a23", _server.TargetInitiators(target));
				Util.NAS.Nas nas = PluginCtrl.GetInstance().NasList[0];
				// The cache is cleared so the target's LUN list is read after the wizard made the
				// LUN.
				nas.ClearCache();
				Assert.Single(nas.GetIscsiShare(nas.GetTargetIqn(target, 0)).LunList);
				VsUtil vs = PluginCtrl.GetInstance().VsUtil;
				var paths = (Vim25Api.HostMultipathInfo)vs.GetDynamicProperty(vs.GetMor("HostSystem", "esx3.lab.local"), "config.storageDevice.multipathInfo");
				// Exactly one LUN on esx3 must have a path whose name contains the target, and
				// that LUN must carry a fixed-path policy.
				Assert.Single(paths.lun, l => l.path.Any(p => p.name.Contains(target)) && l.policy is Vim25Api.HostMultipathInfoFixedLogicalUnitPolicy);
			}
			finally { Harness.Stop(_server); }
		}

		[Fact]
		public void IscsiFileBasedForACluster()
		{
			string target = null;
			try
			{
				Create("Cluster", "ClusterComputeResource", "Cluster1", w =>
				{
					Assert.True(Harness.WaitFor(() => w.NextEnabled));
					ListBox hosts = Harness.Find<ListBox>(w, "lbHosts");
					// Selects every host of the cluster, which the AssertCreated line below
					// expects to be esx1 and esx2.
					for (int i = 0; i < hosts.Items.Count; i++) hosts.SetSelected(i, true);
					SelectType(w, false);
					Harness.Find<RadioButton>(w.CurrentPage, "rbFile").Checked = true;
					Harness.Find<TextBox>(w.CurrentPage, "tbIscsiDsName").Text = "lun-file";
					target = ((CreateDsIscsiPage)w.CurrentPage).TargetName;
					Finish(w);
				});
				AssertCreated("lun-file", "esx1.lab.local", "esx2.lab.local");
				// Both hosts' initiators must be on the target; other initiators may be there too.
				Assert.Superset(new HashSet<string> { "iqn.1998-01.local.hypervisor:esx1-5b3c7a21", "iqn.1998-01.local.hypervisor:esx2-5b3c7a22" }, new HashSet<string>(_server.TargetInitiators(target)));
			}
			finally { Harness.Stop(_server); }
		}
	
		[Fact]
		public void DatastoreNamesAreChecked()
		{
			var stayed = new List<bool>();
			try
			{
				Create("HostSystem", "HostSystem", "esx3.lab.local", w =>
				{
					SelectType(w, true);
					TextBox name = Harness.Find<TextBox>(w.CurrentPage, "tbNfsDsName");
					string generated = name.Text;
					// These are a blank name, one with characters that are not allowed, and one
					// already taken. The expected messages at the end are in this same order.
					foreach (string bad in new[] { " ", "bad name!", "nfs-appliance" })
					{
						name.Text = bad;
						// PressNext returning false while the NFS page is still shown means the
						// name was refused.
						stayed.Add(!w.PressNext() && w.CurrentPage is CreateDsNfsPage);
						if (bad == " ")
							Assert.Equal(generated, name.Text);
					}
					w.PressCancel();
				});
				Assert.Equal(new[] { true, true, true }, stayed);
				Assert.Equal(new[] { "Please enter a datastore name.", "The datastore name contains invalid characters.", "A datastore with this name already exists." }, _messages);
			}
			finally { Harness.Stop(_server); }
		}

		[Fact]
		public void NoPoolWithRoomKeepsTheIscsiPage()
		{
			try
			{
				// The controller's only pool is filled by a thick LUN.
				Create("HostSystem", "HostSystem", "esx3.lab.local", w =>
				{
					// Two Nexts with no type chosen must land on the iSCSI page, which must then
					// show no pool and keep Next off.
					Assert.True(Harness.Next(w));
					Assert.True(Harness.Next(w));
					Assert.IsType<CreateDsIscsiPage>(w.CurrentPage);
					Assert.True(Harness.WaitFor(() => Harness.Find<ComboBox>(w.CurrentPage, "cbIscsiVolume").Text == "No available pool!"));
					Assert.False(w.NextEnabled);
					w.PressCancel();
				}, "ES0000", nas =>
				{
					nas.InitUtil();
					Assert.NotNull(nas.Util.CreateIscsiLun("fill", nas.IscsiPoolList.First(p => p.PoolOwner == "SCA"), "4096", false, "-1", 0, 0, 0));
					nas.ClearCache();
				});
			}
			finally { Harness.Stop(_server); }
		}

		[Fact]
		public void ASecondCreateWizardIsRefusedWhileOneRuns()
		{
			try
			{
				Create("HostSystem", "HostSystem", "esx3.lab.local", w =>
				{
					Extension menu = _app.GetExtensions("InventoryMenus.HostSystem")[0];
					((ToolStripMenuItem)menu.Content).DropDownItems[0].PerformClick();
					Assert.Single(Application.OpenForms.OfType<CreateDsWizard>());
					w.PressCancel();
				});
				Assert.Single(_messages);
				Assert.StartsWith("Another datastore task is running.", _messages[0]);
				Assert.False(_wizard.IsRunning());
			}
			finally { Harness.Stop(_server); }
		}

		/// <summary>A thick LUN in the stand-in's pool (4096 GB, a 1024 GB volume in it).</summary>
		static void FillPool(Util.NAS.Nas nas, string gb)
		{
			nas.InitUtil();
			// The LUN is thick, so it takes its full size. With 1024 GB of the 4096 GB pool
			// already used, a 2048 GB fill leaves 1024 GB free, and a 3072 GB fill leaves nothing.
			Assert.NotNull(nas.Util.CreateIscsiLun("fill", nas.IscsiPoolList.First(), gb, false, "-1", 0, 0, 0));
			nas.ClearCache();
		}

		[Fact]
		public void SizeLimitsOnAHostOfVersion41()
		{
			var sizes = new List<decimal>();
			string inventory = Harness.Inventory("create-41", new XElement("host", new XAttribute("name", "esx41.lab.local"), new XAttribute("ip", "10.0.0.41"), new XAttribute("version", "4.1.0")));
			try
			{
				Create("HostSystem", "HostSystem", "esx41.lab.local", w =>
				{
					Action toTbAndBack = () =>
					{
						// Sets 100, switches the unit to index 1 and back to 0, and records the
						// value after the round trip, so any rounding in the unit conversion
						// shows.
						NumericUpDown size = Harness.Find<NumericUpDown>(w.CurrentPage, "nudSize");
						ComboBox unit = Harness.Find<ComboBox>(w.CurrentPage, "cbDsSizeUnit");
						size.Value = 100;
						unit.SelectedIndex = 1;
						unit.SelectedIndex = 0;
						sizes.Add(size.Value);
					};
					SelectType(w, false);
					toTbAndBack();
					// Two Backs return to the type page so the NFS page can be checked with the
					// same pool.
					Assert.True(w.PressBack() && w.PressBack());
					SelectType(w, true);
					Harness.Find<RadioButton>(w.CurrentPage, "rbNewVolume").Checked = true;
					// With thin provisioning off, the recorded maximum is the pool's free space,
					// which is 1024 after the 2048 GB fill.
					Harness.Find<CheckBox>(w.CurrentPage, "cbThinProvisioning").Checked = false;
					sizes.Add(Harness.Find<NumericUpDown>(w.CurrentPage, "nudSize").Maximum);
					toTbAndBack();
					w.PressCancel();
				}, setup: nas => FillPool(nas, "2048"), inventory: inventory);
				// 100 GB is 0.097 TB, which is 99.328 GB again; the pool has 1024 GB free.
				Assert.Equal(new[] { 99.328m, 1024m, 99.328m }, sizes);
			}
			finally { Harness.Stop(_server); File.Delete(inventory); }
		}

		[Fact]
		public void AnOfflineApplianceKeepsNextOff()
		{
			try
			{
				Create("HostSystem", "HostSystem", "esx3.lab.local", w =>
				{
					ComboBox nases = Harness.Find<ComboBox>(w, "cbNas");
					Assert.True(Harness.WaitFor(() => nases.Items.Count == 1));
					Assert.EndsWith("(offline)", nases.Text);
					Assert.False(w.NextEnabled);
					w.PressCancel();
				}, setup: nas => nas.Port = ApplianceOptions.FreePort());
			}
			finally { Harness.Stop(_server); }
		}

		[Fact]
		public void AnApplianceWithAFullPoolAfterOneWithRoomOffersNoNewVolume()
		{
			// A second appliance named full joins the first. The setup fills its pool while the
			// first one keeps room.
			ApplianceServer full = Harness.StartAppliance(options: o => o.Hostname = "full");
			try
			{
				Create("HostSystem", "HostSystem", "esx3.lab.local", w =>
				{
					ComboBox nases = Harness.Find<ComboBox>(w, "cbNas");
					Assert.True(Harness.WaitFor(() => nases.Items.Count == 2));
					// The appliance with room is chosen first, then the full one, to check that
					// the New Volume choice is not left on from the first.
					nases.SelectedItem = nases.Items.Cast<object>().First(i => i.ToString().StartsWith("standin"));
					SelectType(w, true);
					Assert.True(w.PressBack() && w.PressBack());
					nases.SelectedItem = nases.Items.Cast<object>().First(i => i.ToString().StartsWith("full"));
					SelectType(w, true);
					RadioButton newVolume = Harness.Find<RadioButton>(w.CurrentPage, "rbNewVolume");
					Assert.False(newVolume.Enabled);
					newVolume.Checked = true;
					// New Volume is disabled, so setting Checked has no effect.
					Assert.False(newVolume.Checked);
					w.PressCancel();
				}, setup: nas => FillPool(Harness.AddAppliance(full), "3072"));
			}
			finally { Harness.Stop(_server); full.Stop(); }
		}

		[Fact]
		public void ALunTheApplianceRefusesFailsTheTask()
		{
			try
			{
				Create("HostSystem", "HostSystem", "esx3.lab.local", w =>
				{
					SelectType(w, false);
					var page = (CreateDsIscsiPage)w.CurrentPage;
					Harness.Find<TextBox>(page, "tbIscsiDsName").Text = "lun-refused";
					// A LUN of the same name makes the appliance refuse the wizard's LUN.
					var nas = PluginCtrl.GetInstance().NasList[0];
					// A LUN with the target name the page will use is made directly on the
					// appliance before Finish.
					Assert.NotNull(nas.Util.CreateIscsiLun(page.TargetName, page.SelectedIscsiPool, "10", true, "-1", 0, 0, 0));
					Finish(w);
				});
				Assert.Equal(new[] { "Error: Could not create iScsi target on Nas!" }, _messages);
				// The task ends in error, and neither a datastore nor a map is left for the name.
				Assert.Equal(Vim25Api.TaskInfoState.error, LastTask());
				Assert.Null(Datastore("lun-refused"));
				Assert.DoesNotContain(PluginCtrl.GetInstance().DsMapList, m => m.DsName == "lun-refused");
			}
			finally { Harness.Stop(_server); }
		}
	}
}
