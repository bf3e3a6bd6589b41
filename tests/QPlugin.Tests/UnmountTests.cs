using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Windows.Forms;
using ApplianceStandIn;
using VMware.VIClient.Plugins2;
using VpxClientCommon.WizardFramework;
using Xunit;
using ZENRATEC.VSClient.GUI.UnmountDatastore;
using ZENRATEC.VSClient.Util.Controller;
using ZENRATEC.VSClient.Util.NAS;
using ZENRATEC.VSClient.Util.VSphere;

namespace ZENRATEC.VSClient.Tests
{
	/// <summary>
	/// Unmount and destroy, started from the plug-in's inventory menus as the client stand-in starts
	/// them, against both stand-ins.
	/// </summary>
	public class UnmountTests : IDisposable
	{
		/// <summary>Forgets this test's appliance and maps, also in the shared settings file.</summary>
		public void Dispose()
		{
			// The lists are cleared before the write, so the saved file holds none of this test's
			// appliance or maps.
			PluginCtrl.GetInstance().ClearNasList();
			PluginCtrl.GetInstance().DsMapList.Clear();
			PluginCtrl.GetInstance().WriteToDatabase();
		}

		static VsHostSystem Host(string name)
		{
			VsUtil vs = PluginCtrl.GetInstance().VsUtil;
			// Finds the host by name in the inventory and wraps it. The helpers call this once per
			// host name passed.
			return vs.CreateHostSystem(vs.GetMor("HostSystem", name));
		}

		/// <summary>An NFS datastore on a new volume, made with the calls the create wizard makes.</summary>
		static string MakeNfsDatastore(Nas nas, string share, string ds, params string[] hosts)
		{
			// Each host then mounts the share's remote path, read back from the appliance, under
			// the same datastore name, and that path is returned.
			Assert.True(nas.Util.CreateNfsShareOnPool(share, "1", "10", false, 0, 0, 0, 30000));
			foreach (string h in hosts)
				Assert.NotNull(Host(h).CreateNfsDatastore(ds, "127.0.0.1", nas.Util.GetShareFolderRemotePath(share)));
			return nas.Util.GetShareFolderRemotePath(share);
		}

		/// <summary>An iSCSI datastore on a new target and LUN, made with the calls the create wizard makes.</summary>
		static string MakeIscsiDatastore(Nas nas, string target, string ds, params string[] hosts)
		{
			// The target comes first, then a LUN on the first iSCSI pool bound to the target's
			// index. The iqn is read after both exist.
			string index = nas.Util.CreateIscsiTarget(target, "SCA", 30000);
			Assert.NotNull(nas.Util.CreateIscsiLun(target, nas.IscsiPoolList[0], "10", false, index, 0, 0, 0, 30000));
			string iqn = nas.Util.GetTargetIqn(target, 0);
			foreach (string h in hosts)
			{
				VsHostSystem hs = Host(h);
				// The initiator name comes from the host's first software iSCSI adapter. It is
				// added to the target's ACL before the host gets the static target, and the rescan
				// must bring the path up before any datastore is made.
				string initiator = hs.FirstSwIscsiHba.iScsiName;
				Assert.True(nas.Util.AddIscsiAcl(iqn, initiator, 30000));
				hs.AddInternetScsiStaticTargets("127.0.0.1", 3260, iqn, initiator);
				Assert.True(hs.rescanHbaUntilPathActive("127.0.0.1", iqn, initiator));
				// Only the first host listed creates the datastore. The other hosts just get the
				// target and an active path.
				if (h == hosts[0])
					Assert.NotNull(hs.CreateIscsiDatastore(ds, iqn));
			}
			return iqn;
		}

		[Fact]
		public void UnmountFromAClusterUnregistersTheVmsAndRemovesTheNfsDatastore()
		{
			ApplianceServer server = Harness.StartAppliance();
			try
			{
				VIApp app = Harness.LoadPlugin("unmount-nfs");
				Harness.AddAppliance(server);
				// Discovery fills the controller's datastore maps before the menu is used.
				PluginCtrl.GetInstance().DiscoverDatastores();
				// Opened from the cluster, the wizard starts on a datastore picker.
				ToolStripMenuItem item = Harness.MenuItem(app, "InventoryMenus.Cluster", Harness.Mor(app, "ClusterComputeResource", "domain-c4", "Cluster1"), "Unmount Datastore");
				string[] vms = null;

				Harness.RunWizard(() => { item.PerformClick(); return true; }, w =>
				{
					Assert.True(Harness.WaitFor(() => w.NextEnabled));
					ComboBox cb = Harness.Find<ComboBox>(w, "cbDatastore");
					// Items are matched by the name followed by a space, so only nfs-appliance's
					// entry fits.
					cb.SelectedItem = cb.Items.Cast<object>().Single(o => o.ToString().StartsWith("nfs-appliance "));
					Assert.True(Harness.Next(w));
					Assert.True(Harness.WaitFor(() => w.NextEnabled));
					// The VM list is read once Next is enabled again. The two Next presses that
					// follow finish the wizard.
					vms = Harness.Find<ListBox>(w, "lbVmList").Items.Cast<object>().Select(o => o.ToString()).ToArray();
					Assert.True(Harness.Next(w));
					Assert.True(Harness.Next(w));
				});
				// The run goes on after the dialog closes, so the checks wait until no run is
				// reported.
				Assert.True(Harness.WaitFor(() => !new UnmountDsWizard().IsRunning()));

				// web01 on esx1 must be listed, then unregistered, and the datastore removed. The
				// controller still keeps its map.
				Assert.Equal(new[] { "esx1.lab.local - web01 (Power On)" }, vms);
				Assert.Null(PluginCtrl.GetInstance().VsUtil.GetMor("VirtualMachine", "web01"));
				Assert.Null(PluginCtrl.GetInstance().VsUtil.GetMor("Datastore", "nfs-appliance"));
				Assert.Contains(PluginCtrl.GetInstance().DsMapList, m => m.DsName == "nfs-appliance");
			}
			finally { Harness.Stop(server); }
		}

		[Fact]
		public void UnmountFromTheDatastoreMenuUnmountsTheVmfsDatastoreFromItsHosts()
		{
			ApplianceServer server = Harness.StartAppliance();
			try
			{
				VIApp app = Harness.LoadPlugin("unmount-iscsi");
				Harness.AddAppliance(server);
				PluginCtrl.GetInstance().DiscoverDatastores();
				// Opened from the datastore itself, the wizard has no picker, and two Next presses
				// finish it.
				ToolStripMenuItem item = Harness.MenuItem(app, "InventoryMenus.Datastore", Harness.Mor(app, "Datastore", "datastore-20", "iscsi-appliance"), "Unmount Datastore");
				string[] vms = null;

				Harness.RunWizard(() => { item.PerformClick(); return true; }, w =>
				{
					Assert.True(Harness.WaitFor(() => w.NextEnabled));
					vms = Harness.Find<ListBox>(w, "lbVmList").Items.Cast<object>().Select(o => o.ToString()).ToArray();
					Assert.True(Harness.Next(w));
					Assert.True(Harness.Next(w));
				});
				Assert.True(Harness.WaitFor(() => !new UnmountDsWizard().IsRunning()));

				Assert.Equal(new[] { "esx2.lab.local - db01 (Power Off)" }, vms);
				Assert.Null(PluginCtrl.GetInstance().VsUtil.GetMor("VirtualMachine", "db01"));
				// The cache is cleared before the lookup, so the mount state read is the one after
				// the run.
				PluginCtrl.GetInstance().ClearDsCache();
				Assert.False(PluginCtrl.GetInstance().GetDatastore("iscsi-appliance").IsMounted);
				Assert.Contains(PluginCtrl.GetInstance().DsMapList, m => m.DsName == "iscsi-appliance");
			}
			finally { Harness.Stop(server); }
		}

		[Fact]
		public void DestroyFromTheDatastoreMenuRemovesTheNfsDatastoreAndItsVolume()
		{
			ApplianceServer server = Harness.StartAppliance();
			try
			{
				VIApp app = Harness.LoadPlugin("destroy-nfs");
				Nas nas = Harness.AddAppliance(server);
				// A new share ds2001 is mounted as nfs-new on esx1 and esx3, then discovered, so a
				// map exists for the menu to act on.
				MakeNfsDatastore(nas, "ds2001", "nfs-new", "esx1.lab.local", "esx3.lab.local");
				PluginCtrl.GetInstance().DiscoverDatastores();
				Assert.Contains(PluginCtrl.GetInstance().DsMapList, m => m.DsName == "nfs-new");
				ToolStripMenuItem item = Harness.MenuItem(app, "InventoryMenus.Datastore", Harness.Mor(app, "Datastore", "datastore-30", "nfs-new"), "Destroy Datastore");

				Harness.RunWizard(() => { item.PerformClick(); return true; }, w =>
				{
					Assert.True(Harness.Next(w));
					Assert.True(Harness.Next(w));
				});
				// Destroy is taken as done once nfs-new's map is gone. The datastore, the share's
				// NFS host list and the volume must then all be gone too.
				Assert.True(Harness.WaitFor(() => !PluginCtrl.GetInstance().DsMapList.Any(m => m.DsName == "nfs-new")));

				Assert.Null(PluginCtrl.GetInstance().VsUtil.GetMor("Datastore", "nfs-new"));
				Assert.Null(server.NfsHosts("ds2001"));
				Assert.DoesNotContain(((NasUtilBasic)nas.Util).GetSharesInfo(false, 30000).volumeList, v => v.volName == "ds2001");
			}
			finally { Harness.Stop(server); }
		}

		[Fact]
		public void DestroyFromTheDatacenterRemovesTheIscsiDatastoreTargetAndLun()
		{
			ApplianceServer server = Harness.StartAppliance();
			try
			{
				VIApp app = Harness.LoadPlugin("destroy-iscsi");
				Nas nas = Harness.AddAppliance(server);
				// iscsi-new sits on target ds2002 and is reached by esx1 and esx3. From the
				// datacenter the wizard needs the picker and three Next presses.
				string iqn = MakeIscsiDatastore(nas, "ds2002", "iscsi-new", "esx1.lab.local", "esx3.lab.local");
				PluginCtrl.GetInstance().DiscoverDatastores();
				Assert.Contains(PluginCtrl.GetInstance().DsMapList, m => m.DsName == "iscsi-new");
				ToolStripMenuItem item = Harness.MenuItem(app, "InventoryMenus.Datacenter", Harness.Mor(app, "Datacenter", "datacenter-2", "DC1"), "Destroy Datastore");

				Harness.RunWizard(() => { item.PerformClick(); return true; }, w =>
				{
					Assert.True(Harness.WaitFor(() => w.NextEnabled));
					ComboBox cb = Harness.Find<ComboBox>(w, "cbDatastore");
					cb.SelectedItem = cb.Items.Cast<object>().Single(o => o.ToString().StartsWith("iscsi-new "));
					Assert.True(Harness.Next(w));
					Assert.True(Harness.Next(w));
					Assert.True(Harness.Next(w));
				});
				Assert.True(Harness.WaitFor(() => !PluginCtrl.GetInstance().DsMapList.Any(m => m.DsName == "iscsi-new")));

				// The datastore object can still be found but must be unmounted. Once the Nas
				// cache is cleared, the target, its LUNs and esx1's static target entry must all
				// be gone.
				Assert.False(PluginCtrl.GetInstance().VsUtil.CreateDatastore(PluginCtrl.GetInstance().VsUtil.GetMor("Datastore", "iscsi-new")).IsMounted);
				nas.ClearCache();
				Assert.Null(nas.GetIscsiShare(iqn));
				Assert.Empty(nas.IscsiLunList);
				Assert.DoesNotContain(Host("esx1.lab.local").FirstSwIscsiHba.configuredStaticTarget, t => t.iScsiName == iqn);
			}
			finally { Harness.Stop(server); }
		}

		/// <summary>A host outside the cluster keeps the target, so only the cluster's hosts leave its ACL.</summary>
		[Fact]
		public void DestroyFromAClusterRemovesEachOfItsHostsFromTheTargetAcl()
		{
			ApplianceServer server = Harness.StartAppliance();
			try
			{
				VIApp app = Harness.LoadPlugin("destroy-acl");
				Nas nas = Harness.AddAppliance(server);
				// All three hosts get the target and an ACL entry, but only esx1 and esx2 are
				// destroyed through the cluster.
				MakeIscsiDatastore(nas, "ds2003", "iscsi-acl", "esx1.lab.local", "esx2.lab.local", "esx3.lab.local");
				PluginCtrl.GetInstance().DiscoverDatastores();
				ToolStripMenuItem item = Harness.MenuItem(app, "InventoryMenus.Cluster", Harness.Mor(app, "ClusterComputeResource", "domain-c4", "Cluster1"), "Destroy Datastore");

				Harness.RunWizard(() => { item.PerformClick(); return true; }, w =>
				{
					Assert.True(Harness.WaitFor(() => w.NextEnabled));
					ComboBox cb = Harness.Find<ComboBox>(w, "cbDatastore");
					cb.SelectedItem = cb.Items.Cast<object>().Single(o => o.ToString().StartsWith("iscsi-acl "));
					for (int i = 0; i < 3; i++)
						Assert.True(Harness.Next(w));
				});
				// The datastore stays on esx3, outside the cluster, so a later discovery may map it again.
				Assert.True(Harness.WaitFor(() => !new UnmountDsWizard().IsRunning()));

				// Only initiators whose name contains "hypervisor" are compared, and esx3's must
				// be the only one left.
				Assert.Equal(new[] { Host("esx3.lab.local").FirstSwIscsiHba.iScsiName }, server.TargetInitiators("ds2003").Where(i => i.Contains("hypervisor")));
			}
			finally { Harness.Stop(server); }
		}

		/// <summary>
		/// Opens Unmount on nfs-appliance with vm added to the inventory, waits on the VM list page
		/// until its throbber stops and cancels; gives whether Next was enabled there, and the
		/// texts of the message boxes shown.
		/// </summary>
		static bool VmPageNextEnabled(ApplianceServer server, string name, XElement vm, out List<string> texts)
		{
			// The given vm element is added to this call's own inventory.
			VIApp app = Harness.LoadPlugin(name, inventory: Harness.Inventory(name, vm));
			Harness.AddAppliance(server);
			ToolStripMenuItem item = Harness.MenuItem(app, "InventoryMenus.Datastore", Harness.Mor(app, "Datastore", "datastore-20", "nfs-appliance"), "Unmount Datastore");

			// Starts true, so the callers' false checks pass only once the poll has read the page.
			bool nextEnabled = true;
			texts = Harness.AnswerMessages(() => Harness.RunWizard(() => { item.PerformClick(); return true; }, w =>
			{
				// Polled from the wizard's own loop: the page's handler shows the box before it
				// stops the throbber, and may do so before this runs.
				var poll = new System.Windows.Forms.Timer { Interval = 50 };
				poll.Tick += delegate
				{
					// Keeps polling while the throbber mWait is visible.
					if (Harness.Find<PictureBox>(w, "mWait").Visible)
						return;
					poll.Stop();
					// Next is read before Cancel is pressed. The message texts reach the caller
					// through AnswerMessages.
					nextEnabled = w.NextEnabled;
					w.PressCancel();
				};
				poll.Start();
			}));
			return nextEnabled;
		}

		[Fact]
		public void AVmOnNoHostIsReportedAndKeepsNextDisabled()
		{
			ApplianceServer server = Harness.StartAppliance();
			try
			{
				List<string> texts;
				// app03 has no host attribute. One message and a disabled Next are expected.
				Assert.False(VmPageNextEnabled(server, "unmount-vm-nohost",
					new XElement("vm", new XAttribute("name", "app03"), new XAttribute("datastore", "nfs-appliance")), out texts));
				Assert.Single(texts);
			}
			finally { Harness.Stop(server); }
		}

		[Fact]
		public void AVmWithDisksOnOtherDatastoresIsNamedAndKeepsNextDisabled()
		{
			ApplianceServer server = Harness.StartAppliance();
			try
			{
				List<string> texts;
				// app01 on esx1 uses both appliance datastores. The message names it, and it must
				// stay registered.
				Assert.False(VmPageNextEnabled(server, "unmount-vm-rule",
					new XElement("vm", new XAttribute("name", "app01"), new XAttribute("host", "esx1.lab.local"), new XAttribute("datastore", "nfs-appliance iscsi-appliance")), out texts));
				Assert.Equal("These virtual machines also use other datastores:" + Environment.NewLine + Environment.NewLine + " - app01" + Environment.NewLine, texts.Single());
				Assert.NotNull(PluginCtrl.GetInstance().VsUtil.GetMor("VirtualMachine", "app01"));
			}
			finally { Harness.Stop(server); }
		}

		[Fact]
		public void TheDatastoreMenuShowsOnlyForDatastoresOfARegisteredAppliance()
		{
			ApplianceServer server = Harness.StartAppliance();
			try
			{
				// nfs-down points at the appliance's address but is marked inaccessible and
				// mounted only on esx3.
				VIApp app = Harness.LoadPlugin("unmount-menu", inventory: Harness.Inventory("unmount-menu",
					new XElement("nfs", new XAttribute("name", "nfs-down"), new XAttribute("remoteHost", "127.0.0.1"), new XAttribute("remotePath", "/Down"),
						new XAttribute("hosts", "esx3.lab.local"), new XAttribute("accessible", "false"))));
				Harness.AddAppliance(server);
				Extension ext = app.GetExtensions("InventoryMenus.Datastore")[0];
				ext.RaiseActivated();
				var menu = (ToolStripMenuItem)ext.Content;

				// Available follows each context change: false for nfs-other, true for
				// nfs-appliance, false for the inaccessible nfs-down.
				ext.RaiseContextChanged(Harness.Mor(app, "Datastore", "datastore-21", "nfs-other"));
				Assert.False(menu.Available);
				ext.RaiseContextChanged(Harness.Mor(app, "Datastore", "datastore-20", "nfs-appliance"));
				Assert.True(menu.Available);
				ext.RaiseContextChanged(Harness.Mor(app, "Datastore", PluginCtrl.GetInstance().VsUtil.GetMor("Datastore", "nfs-down").Value, "nfs-down"));
				Assert.False(menu.Available);
			}
			finally { Harness.Stop(server); }
		}

		[Fact]
		public void ASecondWizardIsRefusedWhileOneRuns()
		{
			ApplianceServer server = Harness.StartAppliance();
			try
			{
				VIApp app = Harness.LoadPlugin("unmount-twice");
				Harness.AddAppliance(server);
				// Both items act on esx1. The Destroy click comes while the Unmount wizard is open
				// and must only show the refusal.
				ToolStripMenuItem unmount = Harness.MenuItem(app, "InventoryMenus.HostSystem", Harness.Mor(app, "HostSystem", "host-5", "esx1.lab.local"), "Unmount Datastore");
				ToolStripMenuItem destroy = Harness.MenuItem(app, "InventoryMenus.HostSystem", Harness.Mor(app, "HostSystem", "host-5", "esx1.lab.local"), "Destroy Datastore");

				var texts = Harness.AnswerMessages(() => Harness.RunWizard(() => { unmount.PerformClick(); return true; }, w =>
				{
					destroy.PerformClick();
					w.PressCancel();
				}));

				Assert.StartsWith("Another datastore task is running.", texts.Single());
				// After Cancel no wizard may still report a run, or later wizards would be
				// refused.
				Assert.False(new UnmountDsWizard().IsRunning());
			}
			finally { Harness.Stop(server); }
		}

		/// <summary>Also when the appliance stops answering after the menu showed.</summary>
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void DestroyIsNotRunForADatastoreTheApplianceCannotDestroy(bool stopped)
		{
			ApplianceServer server = Harness.StartAppliance();
			try
			{
				VIApp app = Harness.LoadPlugin("destroy-refused-" + stopped);
				Harness.AddAppliance(server);
				ToolStripMenuItem item = Harness.MenuItem(app, "InventoryMenus.Datastore", Harness.Mor(app, "Datastore", "datastore-20", "nfs-appliance"), "Destroy Datastore");
				if (stopped)
					server.Stop();

				var texts = Harness.AnswerMessages(item.PerformClick);

				Assert.Equal("Datastore is not destroyabled!", texts.Single());
				Assert.Empty(Application.OpenForms.OfType<TocWizard>());
				Assert.NotNull(PluginCtrl.GetInstance().VsUtil.GetMor("Datastore", "nfs-appliance"));
			}
			finally { Harness.Stop(server); }
		}

		/// <summary>The VM is on the second host, so a run that went on would unmount the first.</summary>
		[Theory]
		[InlineData("InventoryMenus.Datastore", "Unmount Datastore")]
		[InlineData("InventoryMenus.Cluster", "Unmount Datastore")]
		[InlineData("InventoryMenus.Cluster", "Destroy Datastore")]
		public void AVmThatCannotBeUnregisteredStopsTheUnmountBeforeTheDatastore(string point, string text)
		{
			ApplianceServer server = Harness.StartAppliance();
			try
			{
				// Substring(15) drops "InventoryMenus.", so the three cases load as
				// vm-stays-DatastoreU, vm-stays-ClusterU and vm-stays-ClusterD.
				string name = "vm-stays-" + point.Substring(15) + text[0];
				// nfs-vm is mounted on esx1 and esx2, and app02 runs on esx2, powered on, with
				// tools false.
				VIApp app = Harness.LoadPlugin(name, inventory: Harness.Inventory(name,
					new XElement("nfs", new XAttribute("name", "nfs-vm"), new XAttribute("remoteHost", "127.0.0.1"), new XAttribute("remotePath", "/share/ds2005"), new XAttribute("hosts", "esx1.lab.local esx2.lab.local")),
					new XElement("vm", new XAttribute("name", "app02"), new XAttribute("host", "esx2.lab.local"), new XAttribute("datastore", "nfs-vm"),
						new XAttribute("power", "poweredOn"), new XAttribute("tools", "false"))));
				Nas nas = Harness.AddAppliance(server);
				Assert.True(nas.Util.CreateNfsShareOnPool("ds2005", "1", "10", false, 0, 0, 0, 30000));
				ToolStripMenuItem item = Harness.MenuItem(app, point, point.EndsWith("Cluster") ? Harness.Mor(app, "ClusterComputeResource", "domain-c4", "Cluster1")
					: Harness.Mor(app, "Datastore", PluginCtrl.GetInstance().VsUtil.GetMor("Datastore", "nfs-vm").Value, "nfs-vm"), text);

				var texts = Harness.AnswerMessages(() =>
				{
					Harness.RunWizard(() => { item.PerformClick(); return true; }, w =>
					{
						// Only the cluster menu's wizard has the picker. Without it two Next
						// presses are made, with it three.
						ComboBox cb = w.Controls.Find("cbDatastore", true).OfType<ComboBox>().SingleOrDefault();
						if (cb != null && Harness.WaitFor(() => w.NextEnabled))
							cb.SelectedItem = cb.Items.Cast<object>().Single(o => o.ToString().StartsWith("nfs-vm "));
						for (int i = cb == null ? 2 : 3; i > 0; i--)
							Assert.True(Harness.Next(w));
					});
					Assert.True(Harness.WaitFor(() => !new UnmountDsWizard().IsRunning()));
				});

				// The one message must name app02, which stays registered, and nfs-vm must still
				// be mounted on both hosts.
				Assert.Equal("Failed to unregister virtual machine app02.", texts.Single());
				Assert.NotNull(PluginCtrl.GetInstance().VsUtil.GetMor("VirtualMachine", "app02"));
				PluginCtrl.GetInstance().ClearDsCache();
				Assert.Equal(2, PluginCtrl.GetInstance().GetDatastore("nfs-vm").MountedHostList.Count);
			}
			finally { Harness.Stop(server); }
		}
	}
}
