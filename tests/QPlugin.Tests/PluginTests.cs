using System.IO;
using System.Linq;
using System.Windows.Forms;
using ApplianceStandIn;
using VMware.VIClient.Plugins2;
using Xunit;
using ZENRATEC.VSClient.GUI;
using ZENRATEC.VSClient.Util.Controller;

namespace ZENRATEC.VSClient.Tests
{
	/// <summary>The plug-in's start and stop, as the client stand-in runs them.</summary>
	public class PluginTests
	{
		[Fact]
		public void LoadRegistersViewsMenusAndTheTaskExtension()
		{
			VIApp app = Harness.LoadPlugin("load");

			// Each of these extension points must hold exactly one extension after load.
			foreach (string point in new[] { "HomeView.Applications", "InventoryView.HostSystem", "InventoryView.Cluster", "InventoryView.Datacenter",
				"InventoryMenus.HostSystem", "InventoryMenus.Datastore", "InventoryMenus.Cluster", "InventoryMenus.Datacenter" })
			{
				Assert.Single(app.GetExtensions(point));
			}
			Extension view = app.GetExtensions("InventoryView.HostSystem")[0];
			// Content is read only after RaiseActivated, as the view test below also does.
			view.RaiseActivated();
			Assert.IsType<MainView>(view.Content);
			// The task extension is looked up by its key through the controller's VsUtil.
			Assert.NotNull(PluginCtrl.GetInstance().VsUtil.FindExtension("com.zenratec.taskExtension.key"));
		}

		/// <summary>The client's panel that holds the view; the view reads the object shown from it.</summary>
		class ViewHost : Panel
		{
			/// <summary>
			/// The show lambda sets this before each context change. This panel must be the view's
			/// parent for the view to find it.
			/// </summary>
			public VirtualInfrastructure.ManagedObject ManagedObject { get; set; }
		}

		[Fact]
		public void DatastoreViewListsWhatTheSelectedHostOrClusterMounts()
		{
			ApplianceServer server = Harness.StartAppliance();
			var form = new Form();
			try
			{
				VIApp app = Harness.LoadPlugin("view-scope");
				Harness.AddAppliance(server);
				Extension ext = app.GetExtensions("InventoryView.HostSystem")[0];
				ext.RaiseActivated();
				// The view goes into a ViewHost on a shown form, so it has a parent to read
				// ManagedObject from.
				var host = new ViewHost { Dock = DockStyle.Fill };
				host.Controls.Add((MainView)ext.Content);
				form.Controls.Add(host);
				form.Show();
				// Private fields are read by name. Renaming _datastores, lveOnlineDS, lveOfflineDS
				// or _bgWorkReload breaks this test.
				var datastores = Harness.Field<ZENRATECDatastores>(ext.Content, "_datastores");
				ListView online = Harness.Field<ListView>(datastores, "lveOnlineDS"), offline = Harness.Field<ListView>(datastores, "lveOfflineDS");
				System.Func<string, string, string[]> show = (type, id) =>
				{
					host.ManagedObject = new VirtualInfrastructure.ManagedObject { WsdlTypeName = type, Id = id };
					ext.RaiseContextChanged(new ManagedObjectReference(type, id));
					// The reload runs in the background, so the list is read only once
					// _bgWorkReload is null again.
					Assert.True(Harness.WaitFor(() => Harness.Field<object>(datastores, "_bgWorkReload") == null));
					// Names are sorted, so the comparison does not depend on the order of the
					// list.
					return online.Items.Cast<ListViewItem>().Select(r => r.SubItems[0].Text).OrderBy(n => n).ToArray();
				};

				Assert.Equal(new[] { "iscsi-appliance", "nfs-appliance" }, show("ClusterComputeResource", "domain-c4"));
				Assert.Empty(show("HostSystem", "host-8"));	// esx3 mounts neither
				// After this, host-5 still mounts nfs-appliance but no longer iscsi-appliance.
				PluginCtrl.GetInstance().VsUtil.CreateHostSystem(new Vim25Api.ManagedObjectReference { type = "HostSystem", Value = "host-5" })
					.UnmountVmfsVolume(PluginCtrl.GetInstance().GetDatastore("iscsi-appliance"));	// from esx1 only
				// This map's datastore is not in the inventory. After the next reload it must be
				// the only entry in the offline list.
				PluginCtrl.GetInstance().AddDsMap(new PluginCtrl.NfsDsMap("gone-uid", "gone-nfs", "/gone", "127.0.0.1"));
				Assert.Equal(new[] { "nfs-appliance" }, show("HostSystem", "host-5"));
				Assert.Equal(new[] { "gone-nfs" }, offline.Items.Cast<ListViewItem>().Select(r => r.SubItems[0].Text));
			}
			finally { form.Close(); Harness.Stop(server); }
		}

		[Fact]
		public void UnloadWritesTheSettingsFile()
		{
			ApplianceServer server = Harness.StartAppliance();
			try
			{
				Harness.LoadPlugin("unload");
				string serial = Harness.AddAppliance(server).SerialNumber;
				string path = Harness.SettingsFile;
				// Deleting the file first makes the later read prove that Unload wrote it.
				File.Delete(path);

				// A new QPlugin instance is unloaded, and the file must still contain the serial
				// of the appliance added through the shared controller.
				new QPlugin().Unload();

				Assert.Contains(serial, File.ReadAllText(path));
			}
			finally { Harness.Stop(server); }
		}

		[Fact]
		public void SettingsKeepAnNfsPortAndOutliveAnImportThatFails()
		{
			ApplianceServer server = Harness.StartAppliance();
			string file = Path.Combine(Path.GetTempPath(), "broken-" + server.Port + ".xml");
			try
			{
				Harness.LoadPlugin("settings");
				PluginCtrl ctrl = PluginCtrl.GetInstance();
				string serial = Harness.AddAppliance(server).SerialNumber;
				// The map carries NFS port 2050, and a write followed by a read must keep it.
				ctrl.AddDsMap(new PluginCtrl.NfsDsMap("nfs-uid", "nfs", "/share", "127.0.0.1", 2050));
				ctrl.WriteToDatabase();
				ctrl.ReadFromDatabase();
				Assert.Equal(2050, ctrl.DsMapList.Single(m => m.DsUID == "nfs-uid").NasPort);

				// A hand-edited copy whose appliance port is not a number.
				File.WriteAllText(file, File.ReadAllText(Harness.SettingsFile).Replace("[" + server.Port + "]", "[x]"));
				// Windows are answered as they open: one with no message text is taken as the file
				// dialog and given the broken copy, and any message box is closed. The import must
				// return false.
				Harness.Answer(f => { if (Harness.MessageText(f) == null) return Harness.AnswerFileDialog(f, file); f.Close(); return true; },
					() => Assert.False(ctrl.ImportDatabase()));
				// The failed import must leave the one appliance in place, and a later write must
				// still keep the NFS map.
				Assert.Equal(serial, ctrl.NasList.Single().SerialNumber);
				ctrl.WriteToDatabase();
				Assert.Contains("nfs-uid", File.ReadAllText(Harness.SettingsFile));
			}
			finally { Harness.Stop(server); File.Delete(file); }
		}
	}
}
