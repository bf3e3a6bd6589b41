using System;
using System.Linq;
using System.Net;
using ApplianceStandIn;
using Xunit;
using ZENRATEC.VSClient.Util.Controller;
using ZENRATEC.VSClient.Util.NAS;
using ZENRATEC.VSClient.Util.VSphere;

namespace ZENRATEC.VSClient.Tests
{
	/// <summary>
	/// The plug-in's management-server layer against the server stand-in (stubs/Vim, inventory.xml) and,
	/// for datastore discovery, the appliance stand-in (stubs/Appliance). Neither is the real product.
	/// Each test uses its own service URL, so each gets a fresh copy of the stand-in's inventory.
	/// </summary>
	public class VSphereTests
	{
		/// <summary>
		/// CreateInstance selects on the apiType and apiVersion query parameters; the "&amp;test="
		/// suffix each test appends leaves them unchanged.
		/// </summary>
		const string Url = "https://vc.test/sdk?apiType=VirtualCenter&apiVersion=5.5";
		static readonly Cookie Session = new Cookie("session", "stand-in-session");

		/// <summary>
		/// InitVSphere runs first so the clears below act on the server this URL names. The clears
		/// remove state left by earlier tests in the same process, because GetInstance always hands
		/// back the same controller.
		/// </summary>
		static PluginCtrl Plugin(string url)
		{
			PluginCtrl ctrl = PluginCtrl.GetInstance();
			ctrl.InitVSphere(url, Session);
			// PluginCtrl's finalizer writes the settings through DbCtrl when the process ends.
			if (ctrl.DbCtrl == null)
				ctrl.DbCtrl = DatabaseCtrl.CreateInstance();
			ctrl.ClearNasList();
			ctrl.ClearDsCache();
			ctrl.DsMapList.Clear();	// maps the settings file held for the stand-in's server
			return ctrl;
		}

		[Fact]
		public void ManagementServerGetsTheVCenterFamily()
		{
			VsUtil vs = VsUtil.CreateInstance(Url + "&test=vc", Session);
			Assert.Equal("VsUtilV51v", vs.GetType().Name);
			Assert.Equal("VirtualCenter", vs.ApiType);
			Assert.Equal("6b1f2a30-8c4d-4e5f-9a7b-0c1d2e3f4a5b", vs.UID);
			Assert.Equal(3, vs.GetHostSystemList().Count);
		}

		[Fact]
		public void HostAgentGetsTheHostFamily()
		{
			string url = "https://esx.test/sdk?apiType=HostAgent&apiVersion=6.0";
			VsUtil vs = VsUtil.CreateInstance(url, Session);
			Assert.Equal("VsUtilV60h", vs.GetType().Name);
			// A host agent's UID is the whole URL it was created with, while the management server
			// above reports an identifier from its inventory.
			Assert.Equal(url, vs.UID);
		}

		[Fact]
		public void UnknownVersionIsRefused()
		{
			// Without apiType and with an unhandled version, CreateInstance returns null instead
			// of throwing.
			Assert.Null(VsUtil.CreateInstance("https://vc.test/sdk?apiVersion=6.5", Session));
		}

		[Fact]
		public void DiscoveryMapsDatastoresOfARegisteredAppliance()
		{
			var appliance = new ApplianceServer(new ApplianceOptions { Port = ApplianceOptions.FreePort(), Password = "secret" });
			appliance.Start();
			PluginCtrl ctrl = Plugin(Url + "&test=discover");
			try
			{
				Assert.True(ctrl.AddNas(new Nas("127.0.0.1", appliance.Port, NasUtil.PROTOCOL_TYPE.HTTP, "admin", "secret")));

				// Four datastores are discovered, but only the two served by the registered
				// appliance are expected to get maps.
				Assert.Equal(4, ctrl.DiscoverDatastores().Count);

				var nfs = ctrl.DsMapList.OfType<PluginCtrl.NfsDsMap>().Single(m => m.DsName == "nfs-appliance");
				Assert.Equal("127.0.0.1", nfs.NasServer);
				Assert.Equal("/NFSShare", nfs.RemotePath);
				var iscsi = ctrl.DsMapList.OfType<PluginCtrl.IscsiDsMap>().Single(m => m.DsName == "iscsi-appliance");
				Assert.Equal("iqn.2004-04.com.zenratec:standin:iscsi.ds1.abcdef", iscsi.TargetIQN);
				// The iSCSI map keeps port 3260, the standard iSCSI port, not the appliance's HTTP
				// port.
				Assert.Equal(3260, iscsi.NasPort);
				// The other two discovered datastores are left unmapped.
				Assert.DoesNotContain(ctrl.DsMapList, m => m.DsName == "nfs-other" || m.DsName == "datastore1");
			}
			finally
			{
				ctrl.ClearNasList();	// else the finalizer's settings write asks the stopped appliance for its serial number
				appliance.Stop();
			}
		}

		[Fact]
		public void SettingsFileKeepsAppliancesAndDatastoreMaps()
		{
			PluginCtrl ctrl = Plugin(Url + "&test=db");
			DatabaseCtrl db = DatabaseCtrl.CreateInstance();
			Assert.Equal("4", db.VERSION);
			db.Language = "en"; db.VcServer = "vc.test"; db.VcUsername = "user"; db.VcPassword = "pw";
			ctrl.ClearNasList();	// CreateInstance read what the settings file held before
			var nas = new Nas("192.0.2.10", 8080, NasUtil.PROTOCOL_TYPE.HTTP, "admin", "secret") { SerialNumber = "Q0123456789" };
			ctrl.AddNas(nas);
			// The maps are filed under a server id other than the test's, and any entries already
			// read for it are cleared, so the round trip shows exactly these two.
			var maps = ctrl.CreateDsMapList("other-server-uuid");
			maps.Clear();
			maps.Add(new PluginCtrl.NfsDsMap("ds-uid-1", "nfs1", "/share1", "192.0.2.10"));
			maps.Add(new PluginCtrl.IscsiDsMap("ds-uid-2", "lun1", "iqn.2004-04.com.zenratec:t1", "192.0.2.10", 3260));
			// One write stores the server settings, the appliance list and the datastore maps
			// together.
			db.WriteToDatabase();

			// The in-memory lists are emptied so that the second CreateInstance must refill
			// NasList and DsMapDic from the file. Without this the assertions below would pass on
			// the old objects.
			ctrl.ClearNasList();
			ctrl.DsMapDic.Clear();
			DatabaseCtrl read = DatabaseCtrl.CreateInstance();

			Assert.Equal("vc.test", read.VcServer);
			Assert.Equal("Q0123456789", ctrl.NasList.Single().SerialNumber);
			Assert.Equal("192.0.2.10", ctrl.NasList.Single().Server);
			var back = ctrl.DsMapDic["other-server-uuid"];
			Assert.Equal("/share1", back.OfType<PluginCtrl.NfsDsMap>().Single().RemotePath);
			Assert.Equal("iqn.2004-04.com.zenratec:t1", back.OfType<PluginCtrl.IscsiDsMap>().Single().TargetIQN);
			// Empties the list again so later settings writes leave out this appliance.
			ctrl.ClearNasList();
		}

		[Fact]
		public void OlderServerNfsUidIsHostAndWholeExportPath()
		{
			// With apiVersion 4.1 an NFS datastore's UID is the NFS host, a colon and the full
			// export path.
			VsUtil vs = VsUtil.CreateInstance("https://vc.test/sdk?apiType=VirtualCenter&apiVersion=4.1&test=uid", Session);
			var uids = vs.GetDatastoreList().Select(d => d.UID).ToList();
			Assert.Contains("127.0.0.1:/NFSShare", uids);
			Assert.Contains("10.0.0.50:/export/iso", uids);
		}

		[Fact]
		public void VirtualMachineLookupsFindNothingWithoutFailing()
		{
			VsUtil vs = VsUtil.CreateInstance(Url + "&test=novm", Session);
			VsHostSystem hs = vs.GetHostSystemList().First();
			// A datastore that no virtual machine uses gives empty lists rather than an exception.
			VsDatastore empty = vs.CreateDatastore(hs.CreateNfsDatastore("nfs-empty", "10.0.0.60", "/export/empty"));
			Assert.Empty(empty.ConnectedVirtualMachineList);
			Assert.Empty(empty.PoweredOnVirtualMachineList);

			VsDatastore ds = vs.GetDatastoreList().First(d => d.Name == "nfs-appliance");
			// Reverting to a snapshot name that doesn't exist reports false instead of throwing.
			Assert.False(ds.ConnectedVirtualMachineList.Single().RevertToSnapshot("none", true));
		}

		[Fact]
		public void IscsiLookupsPassOverAHostWithoutTheDisk()
		{
			VsUtil vs = VsUtil.CreateInstance(Url + "&test=nodisk", Session);
			VsDatastore ds = vs.GetDatastoreList().First(d => d.Name == "iscsi-appliance");
			VsHostSystem esx3 = vs.GetHostSystemList().Single(h => h.Name == "esx3.lab.local");
			// Both lookups give empty results for a host without the disk, and the rescan
			// completes without failing.
			Assert.Empty(ds.getRemoteIscsiTargetIqnByHost(esx3));
			Assert.Empty(esx3.GetIscsiInitiatorIQN(ds));
			esx3.RescanIscsiHba(ds);

			// esx1 loses its target, so only esx2 still sees the disk; neither has a preferred path
			VsHostSystem esx1 = ds.MountedHostList.First();
			esx1.RemoveInternetScsiStaticTargets(ds);
			esx1.RescanIscsiHba(ds);
			// CreateDatastore re-reads the datastore by its VimMor, so the preferred-target lookup
			// sees the state after the rescan.
			Assert.Null(vs.CreateDatastore(ds.VimMor).getPreferredTarget());
		}

		[Fact]
		public void TaskExtensionReplacesAnOlderOne()
		{
			const string key = "com.zenratec.taskExtension.key";
			PluginCtrl ctrl = Plugin(Url + "&test=tasks");
			// An older version with an empty task list is registered first, so
			// RegisterTaskExtension has to replace it.
			ctrl.VsUtil.RegisterExtension(new Vim25Api.Extension { key = key, version = "0.9", taskList = new Vim25Api.ExtensionTaskTypeInfo[0] });

			TaskExtensionCtrl.RegisterTaskExtension();

			Vim25Api.Extension ext = ctrl.VsUtil.FindExtension(key);
			// After replacement the version is 1.0.1, and the task ids follow the declaration
			// order of VsTask.TaskId.
			Assert.Equal("1.0.1", ext.version);
			Assert.Equal(Enum.GetNames(typeof(VsTask.TaskId)), ext.taskList.Select(t => t.taskID).ToArray());
		}
	}
}
