/*
 * Checks that the plug-in's Mount Datastore menu items put a datastore back on a host, against an
 * appliance server and the in-memory management server. Each test runs inside WithAppliance, which
 * starts the appliance, loads the plug-in, and afterwards restores the datastore map list to its
 * earlier contents. Setup helpers make a share or LUN on the appliance and a datastore on esx1,
 * let discovery map it, then take it off esx1 and clear the plug-in's datastore cache. Reconnect
 * then clicks a menu item, presses Next until the wizard closes, and waits for an observer
 * notification. The asserts read the appliance's access lists and the host mount state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using ApplianceStandIn;
using VMware.VIClient.Plugins2;
using VpxClientCommon.WizardFramework;
using Xunit;
using ZENRATEC.VSClient.Util.Controller;
using ZENRATEC.VSClient.Util.NAS;
using ZENRATEC.VSClient.Util.VSphere;

namespace ZENRATEC.VSClient.Tests
{
	/// <summary>
	/// Reconnect (the "Mount Datastore" items) from the plug-in's menus against both stand-ins. The
	/// starting state is a datastore on the appliance stand-in, mapped by discovery and then
	/// unmounted with the calls the unmount wizard makes.
	/// </summary>
	public class ConnectTests
	{
		const string Esx1 = "esx1.lab.local";

		/// <summary>
		/// Searches the plug-in's host list on every call. First throws, and so fails the test,
		/// when no host has that name.
		/// </summary>
		static VsHostSystem Host(string name)
		{
			return PluginCtrl.GetInstance().VsUtil.GetHostSystemList().First(h => h.Name == name);
		}

		static ManagedObjectReference MorOf(VIApp app, VsObject obj)
		{
			return Harness.Mor(app, obj.VimMor.type, obj.VimMor.Value, obj.Name);
		}

		/// <summary>An NFS share with a datastore on esx1, mapped, then removed from esx1.</summary>
		static void UnmountedNfs(Nas nas, string name)
		{
			Assert.True(nas.Util.CreateNfsShareOnPool(name, nas.IscsiPoolList[0].ID, "10", true, 0, 0, 0, 60000));
			VsHostSystem esx1 = Host(Esx1);
			Assert.NotNull(esx1.CreateNfsDatastore(name, "127.0.0.1", nas.Util.GetShareFolderRemotePath(name)));
			// Discovery runs while the datastore is still on esx1, so GetDatastore on the next
			// line can hand it to RemoveDatastore. The cache is cleared afterwards so later
			// lookups see the datastore as gone from esx1.
			PluginCtrl.GetInstance().DiscoverDatastores();
			esx1.RemoveDatastore(PluginCtrl.GetInstance().GetDatastore(name));
			PluginCtrl.GetInstance().ClearDsCache();
		}

		/// <summary>An iSCSI target and LUN with a VMFS datastore on esx1, mapped, then unmounted on esx1.</summary>
		static string UnmountedIscsi(Nas nas, string name)
		{
			string target = nas.Util.CreateIscsiTarget(name, "SCA", 30000);
			Assert.NotNull(nas.Util.CreateIscsiLun(name, nas.IscsiPoolList[0], "10", true, target, 0, 0, 0, 60000));
			// The cache is cleared after the target is made, so the iqn lookup does not use a
			// target list from before it existed.
			nas.ClearCache();
			string iqn = nas.GetTargetIqn(name, 0);
			VsHostSystem esx1 = Host(Esx1);
			esx1.AddInternetScsiStaticTargets("127.0.0.1", 3260, iqn, esx1.FirstIscsiHba.iScsiName);
			// The rescan comes after the static target is added so that esx1 sees the new LUN
			// before a VMFS datastore is created on it for that iqn.
			esx1.RescanHba(esx1.FirstIscsiHba.device);
			Assert.NotNull(esx1.CreateIscsiDatastore(name, iqn));
			PluginCtrl.GetInstance().DiscoverDatastores();
			esx1.UnmountVmfsVolume(PluginCtrl.GetInstance().GetDatastore(name));
			PluginCtrl.GetInstance().ClearDsCache();
			// The iqn is returned because the callers check the target ACL for it after the
			// remount.
			return iqn;
		}

		/// <summary>Clicks the item, drives its wizard to Finish and waits for the work to end.</summary>
		static void Reconnect(ToolStripMenuItem item, System.Action<TocWizard> choose)
		{
			Assert.NotNull(item);
			// The observer is attached before the click so that a task which ends quickly still
			// counts. Count above zero is the only sign that the work has ended, with 20000 as the
			// limit passed to WaitFor.
			var done = new Notified();
			PluginCtrl.GetInstance().AttachQDs(done);
			Assert.True(Harness.RunWizard(() => { item.PerformClick(); return true; }, wizard =>
			{
				choose(wizard);
				// Next is pressed only once it is enabled, and again until the wizard closes, so
				// every page and finally Finish are passed. A page whose Next never enables fails
				// the assert.
				while (wizard.Visible)
					Assert.True(Harness.WaitFor(() => wizard.NextEnabled) && wizard.PressNext());
			}));
			Assert.True(Harness.WaitFor(() => done.Count > 0, 20000));
		}

		static void Pick(TocWizard wizard, string list, string text)
		{
			// Find with true also searches nested controls, and [0] throws when no control has
			// that name.
			var box = (ListBox)wizard.Controls.Find(list, true)[0];
			Assert.True(Harness.WaitFor(() => box.Items.Cast<object>().Any(i => i.ToString().StartsWith(text))));
			// Selects the first entry whose text starts with the given text, and only after the
			// wait above has seen such an entry.
			box.SetSelected(box.Items.Cast<object>().ToList().FindIndex(i => i.ToString().StartsWith(text)), true);
		}

		/// <summary>
		/// Counts notifications; the tests only check whether any have arrived.
		/// </summary>
		class Notified : DesignPattern.Observer.Observer
		{
			public int Count;
			public void Update(object arg) { Count++; }
		}

		/// <summary>
		/// Runs a test with the appliance stand-in registered; afterwards puts the datastore maps
		/// back and rewrites the settings file without the appliance, as both outlive the test (the
		/// map list stays bound to the first server's id, so a host-mode run would add its ids to it).
		/// </summary>
		static void WithAppliance(string name, string apiType, Action<VIApp, Nas, ApplianceServer> test, string inventory = null)
		{
			ApplianceServer appliance = Harness.StartAppliance();
			VIApp app = Harness.LoadPlugin(name, apiType, apiType == "HostAgent" ? "6.0" : "5.5", inventory);
			// ToList takes a copy before the test, because the test changes the live list itself.
			List<PluginCtrl.DsMap> maps = PluginCtrl.GetInstance().DsMapList.ToList();
			try
			{
				test(app, Harness.AddAppliance(appliance), appliance);
			}
			finally
			{
				Harness.Stop(appliance);
				// Clear and AddRange refill the same list object instead of replacing it, and
				// WriteToDatabase then saves the restored maps. Both run even when the test
				// throws.
				PluginCtrl.GetInstance().DsMapList.Clear();
				PluginCtrl.GetInstance().DsMapList.AddRange(maps);
				PluginCtrl.GetInstance().WriteToDatabase();
			}
		}

		[Fact]
		public void NfsDatastoreIsRemountedFromTheHostMenu()
		{
			WithAppliance("connect-nfs", "VirtualCenter", (app, nas, appliance) =>
			{
				UnmountedNfs(nas, "cnfs");

				Reconnect(Harness.MenuItem(app, "InventoryMenus.HostSystem", MorOf(app, Host(Esx1)), "Mount Datastore"),
					wizard => Pick(wizard, "lbDsList", "cnfs (NFS)"));

				Assert.Contains("10.0.0.11", appliance.NfsHosts("cnfs"));
				Assert.True(PluginCtrl.GetInstance().GetDatastore("cnfs").IsMountedOnHost(Host(Esx1)));
			});
		}

		[Fact]
		public void IscsiDatastoreIsRemountedFromTheDatastoreMenuInHostMode()
		{
			WithAppliance("connect-iscsi", "HostAgent", (app, nas, appliance) =>
			{
				string iqn = UnmountedIscsi(nas, "ciscsi");
				ManagedObjectReference ds = MorOf(app, PluginCtrl.GetInstance().GetDatastore("ciscsi"));

				Reconnect(Harness.MenuItem(app, "InventoryMenus.Datastore", ds, "Mount Datastore"),
					wizard => Pick(wizard, "lbHostList", Esx1));

				// The list is set to null so that the ACL check below is not answered from a list
				// held since before the wizard ran.
				nas.IscsiTargetAclList = null;
				Assert.True(nas.IsInitiatorIqnInTargetAcl(iqn, Host(Esx1).FirstIscsiHba.iScsiName));
				Assert.True(PluginCtrl.GetInstance().GetDatastore("ciscsi").IsMountedOnHost(Host(Esx1)));
				// In host mode, once the datastore is back on esx1, its menu no longer has a Mount
				// Datastore item.
				Assert.Null(Harness.MenuItem(app, "InventoryMenus.Datastore", ds, "Mount Datastore"));
			});
		}

		[Fact]
		public void VCenterDatastoreMenuMountsOnANewHostThroughItsAdapter()
		{
			const string esx3 = "esx3.lab.local";
			WithAppliance("connect-vc", "VirtualCenter", (app, nas, appliance) =>
			{
				string iqn = UnmountedIscsi(nas, "cvc");
				ManagedObjectReference ds = MorOf(app, PluginCtrl.GetInstance().GetDatastore("cvc"));
				// In vCenter mode the datastore menu offers only the "to Hosts" item, not Mount
				// Datastore.
				Assert.Null(Harness.MenuItem(app, "InventoryMenus.Datastore", ds, "Mount Datastore"));

				Reconnect(Harness.MenuItem(app, "InventoryMenus.Datastore", ds, "Mount Datastore to Hosts"),
					wizard => Pick(wizard, "lbHostList", esx3));

				nas.IscsiTargetAclList = null;
				// esx3 never had this datastore, so the wizard must add esx3's initiator to the
				// target ACL and give its adapter a static target for the iqn.
				Assert.True(nas.IsInitiatorIqnInTargetAcl(iqn, Host(esx3).FirstIscsiHba.iScsiName));
				Assert.Contains(Host(esx3).FirstIscsiHba.configuredStaticTarget, t => t.iScsiName == iqn);
				Assert.True(PluginCtrl.GetInstance().GetDatastore("cvc").IsMountedOnHost(Host(esx3)));
			});
		}

		static XElement NewHost(string name, string attribute)
		{
			return new XElement("host", new XAttribute("name", name), new XAttribute("ip", "10.0.0.15"), new XAttribute(attribute, "false"));
		}

		[Fact]
		public void AHostThatIsNotConnectedIsNotOfferedAndItsOwnMenuRefusesIt()
		{
			const string esx5 = "esx5.lab.local";
			WithAppliance("connect-down", "VirtualCenter", (app, nas, appliance) =>
			{
				string[] hosts = null;
				bool nextEnabled = true;
				ToolStripMenuItem fromDc = Harness.MenuItem(app, "InventoryMenus.Datacenter", Harness.Mor(app, "Datacenter", "datacenter-2", "DC1"), "Mount Datastore to Hosts");
				Harness.RunWizard(() => { fromDc.PerformClick(); return true; }, w =>
				{
					ListBox list = Harness.Find<ListBox>(w, "lbHostList");
					// Waits until the wait picture is hidden and the list has entries, so the
					// names copied are the complete list.
					Assert.True(Harness.WaitFor(() => !Harness.Find<PictureBox>(w, "mWait").Visible && list.Items.Count > 0));
					hosts = list.Items.Cast<object>().Select(i => i.ToString()).ToArray();
					w.PressCancel();
				});
				ToolStripMenuItem fromHost = Harness.MenuItem(app, "InventoryMenus.HostSystem", MorOf(app, Host(esx5)), "Mount Datastore");
				// AnswerMessages returns the text of each message box shown while the wizard runs,
				// and exactly one is expected.
				var texts = Harness.AnswerMessages(() => Harness.RunWizard(() => { fromHost.PerformClick(); return true; }, w =>
				{
					// Polled from the wizard's own loop: the page shows the box as the wizard opens.
					var poll = new Timer { Interval = 50 };
					poll.Tick += delegate
					{
						// Ticks do nothing while a message box is still showing. The first tick
						// after it has been answered reads Next, stops the timer and cancels.
						if (Application.OpenForms.Cast<Form>().Any(f => f.GetType().Name == "MessageBoxForm" && f.Visible))
							return;
						poll.Stop();
						nextEnabled = w.NextEnabled;
						w.PressCancel();
					};
					poll.Start();
				}));

				Assert.Contains(Esx1, hosts);
				Assert.DoesNotContain(esx5, hosts);
				Assert.Equal("Host is not connected", texts.Single());
				Assert.False(nextEnabled);
			}, Harness.Inventory("connect-down", NewHost(esx5, "connected")));
		}

		[Fact]
		public void AnIscsiDatastoreOnAHostWithoutAnIscsiAdapterFindsNoHba()
		{
			const string esx5 = "esx5.lab.local";
			WithAppliance("connect-nohba", "VirtualCenter", (app, nas, appliance) =>
			{
				UnmountedIscsi(nas, "cnohba");
				string[] hbas = null;
				bool nextEnabled = true;
				ToolStripMenuItem item = Harness.MenuItem(app, "InventoryMenus.HostSystem", MorOf(app, Host(esx5)), "Mount Datastore");
				Harness.RunWizard(() => { item.PerformClick(); return true; }, w =>
				{
					Pick(w, "lbDsList", "cnohba");
					Assert.True(Harness.Next(w));
					// The adapter choice is the single combo box in that group; Single fails if
					// there is not exactly one.
					hbas = Harness.Find<GroupBox>(w, "gpBoxIniaiators").Controls.OfType<ComboBox>().Single().Items.Cast<object>().Select(i => i.ToString()).ToArray();
					nextEnabled = w.NextEnabled;
					w.PressCancel();
				});

				// The only entry is the wizard's message, and Next stays off, so the wizard cannot
				// go on for esx5.
				Assert.Equal(new[] { "Cannot find any HBAs!" }, hbas);
				Assert.False(nextEnabled);
			}, Harness.Inventory("connect-nohba", NewHost(esx5, "iscsi")));
		}
	}
}
