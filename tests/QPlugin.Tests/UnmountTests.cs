using System;
using System.Linq;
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
			PluginCtrl.GetInstance().ClearNasList();
			PluginCtrl.GetInstance().DsMapList.Clear();
			PluginCtrl.GetInstance().WriteToDatabase();
		}

		/// <summary>The item of the plug-in's submenu for the object, as the client shows it.</summary>
		static ToolStripMenuItem MenuItem(VIApp app, string point, ManagedObjectReference mor, string text)
		{
			Extension ext = app.GetExtensions(point)[0];
			ext.RaiseActivated();
			ext.RaiseContextChanged(mor);
			var menu = (ToolStripMenuItem)ext.Content;
			var strip = new ContextMenuStrip();
			strip.Items.Add(menu);
			strip.Show(System.Drawing.Point.Empty);
			menu.ShowDropDown();
			strip.Close();
			return menu.DropDownItems.Cast<ToolStripMenuItem>().FirstOrDefault(i => i.Text == text);
		}

		static T Find<T>(Control parent, string name) where T : Control
		{
			return (T)parent.Controls.Find(name, true)[0];
		}

		/// <summary>Waits for the current page's work, then presses Next.</summary>
		static void Next(TocWizard w)
		{
			Harness.WaitFor(() => w.NextEnabled);
			Assert.True(w.PressNext());
		}

		static VsHostSystem Host(string name)
		{
			VsUtil vs = PluginCtrl.GetInstance().VsUtil;
			return vs.CreateHostSystem(vs.GetMor("HostSystem", name));
		}

		/// <summary>An NFS datastore on a new volume, made with the calls the create wizard makes.</summary>
		static string MakeNfsDatastore(Nas nas, string share, string ds, params string[] hosts)
		{
			Assert.True(nas.Util.CreateNfsShareOnPool(share, "1", "10", false, 0, 0, 0, 30000));
			foreach (string h in hosts)
				Assert.NotNull(Host(h).CreateNfsDatastore(ds, "127.0.0.1", nas.Util.GetShareFolderRemotePath(share)));
			return nas.Util.GetShareFolderRemotePath(share);
		}

		/// <summary>An iSCSI datastore on a new target and LUN, made with the calls the create wizard makes.</summary>
		static string MakeIscsiDatastore(Nas nas, string target, string ds, params string[] hosts)
		{
			string index = nas.Util.CreateIscsiTarget(target, "SCA", 30000);
			Assert.NotNull(nas.Util.CreateIscsiLun(target, nas.IscsiPoolList[0], "10", false, index, 0, 0, 0, 30000));
			string iqn = nas.Util.GetTargetIqn(target, 0);
			foreach (string h in hosts)
			{
				VsHostSystem hs = Host(h);
				string initiator = hs.FirstSwIscsiHba.iScsiName;
				Assert.True(nas.Util.AddIscsiAcl(iqn, initiator, 30000));
				hs.AddInternetScsiStaticTargets("127.0.0.1", 3260, iqn, initiator);
				Assert.True(hs.rescanHbaUntilPathActive("127.0.0.1", iqn, initiator));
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
				PluginCtrl.GetInstance().DiscoverDatastores();
				ToolStripMenuItem item = MenuItem(app, "InventoryMenus.Cluster", Harness.Mor(app, "ClusterComputeResource", "domain-c4", "Cluster1"), "Unmount Datastore");
				string[] vms = null;

				Harness.RunWizard(() => { item.PerformClick(); return true; }, w =>
				{
					Harness.WaitFor(() => w.NextEnabled);
					ComboBox cb = Find<ComboBox>(w, "cbDatastore");
					cb.SelectedItem = cb.Items.Cast<object>().Single(o => o.ToString().StartsWith("nfs-appliance "));
					Next(w);
					Harness.WaitFor(() => w.NextEnabled);
					vms = Find<ListBox>(w, "lbVmList").Items.Cast<object>().Select(o => o.ToString()).ToArray();
					Next(w);
					Next(w);
				});
				Harness.WaitFor(() => !new UnmountDsWizard().IsRunning());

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
				ToolStripMenuItem item = MenuItem(app, "InventoryMenus.Datastore", Harness.Mor(app, "Datastore", "datastore-20", "iscsi-appliance"), "Unmount Datastore");
				string[] vms = null;

				Harness.RunWizard(() => { item.PerformClick(); return true; }, w =>
				{
					Harness.WaitFor(() => w.NextEnabled);
					vms = Find<ListBox>(w, "lbVmList").Items.Cast<object>().Select(o => o.ToString()).ToArray();
					Next(w);
					Next(w);
				});
				Harness.WaitFor(() => !new UnmountDsWizard().IsRunning());

				Assert.Equal(new[] { "esx2.lab.local - db01 (Power Off)" }, vms);
				Assert.Null(PluginCtrl.GetInstance().VsUtil.GetMor("VirtualMachine", "db01"));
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
				MakeNfsDatastore(nas, "ds2001", "nfs-new", "esx1.lab.local", "esx3.lab.local");
				PluginCtrl.GetInstance().DiscoverDatastores();
				Assert.Contains(PluginCtrl.GetInstance().DsMapList, m => m.DsName == "nfs-new");
				ToolStripMenuItem item = MenuItem(app, "InventoryMenus.Datastore", Harness.Mor(app, "Datastore", "datastore-30", "nfs-new"), "Destroy Datastore");

				Harness.RunWizard(() => { item.PerformClick(); return true; }, w =>
				{
					Next(w);
					Next(w);
				});
				Harness.WaitFor(() => !PluginCtrl.GetInstance().DsMapList.Any(m => m.DsName == "nfs-new"));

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
				string iqn = MakeIscsiDatastore(nas, "ds2002", "iscsi-new", "esx1.lab.local", "esx3.lab.local");
				PluginCtrl.GetInstance().DiscoverDatastores();
				Assert.Contains(PluginCtrl.GetInstance().DsMapList, m => m.DsName == "iscsi-new");
				ToolStripMenuItem item = MenuItem(app, "InventoryMenus.Datacenter", Harness.Mor(app, "Datacenter", "datacenter-2", "DC1"), "Destroy Datastore");

				Harness.RunWizard(() => { item.PerformClick(); return true; }, w =>
				{
					Harness.WaitFor(() => w.NextEnabled);
					ComboBox cb = Find<ComboBox>(w, "cbDatastore");
					cb.SelectedItem = cb.Items.Cast<object>().Single(o => o.ToString().StartsWith("iscsi-new "));
					Next(w);
					Next(w);
					Next(w);
				});
				Harness.WaitFor(() => !PluginCtrl.GetInstance().DsMapList.Any(m => m.DsName == "iscsi-new"));

				Assert.False(PluginCtrl.GetInstance().VsUtil.CreateDatastore(PluginCtrl.GetInstance().VsUtil.GetMor("Datastore", "iscsi-new")).IsMounted);
				nas.ClearCache();
				Assert.Null(nas.GetIscsiShare(iqn));
				Assert.Empty(nas.IscsiLunList);
				Assert.DoesNotContain(Host("esx1.lab.local").FirstSwIscsiHba.configuredStaticTarget, t => t.iScsiName == iqn);
			}
			finally { Harness.Stop(server); }
		}
	}
}
