using System.Net;
using ApplianceStandIn;
using Xunit;
using ZENRATEC.VSClient.Util.NAS;

namespace ZENRATEC.VSClient.Tests
{
	/// <summary>
	/// The plug-in's NAS classes against the appliance stand-in (stubs/Appliance), started in the
	/// test on a free port. The stand-in is not the real device.
	/// </summary>
	public class NasTests
	{
		static Nas Connect(ApplianceServer server, string password = Harness.Password)
		{
			var nas = new Nas("127.0.0.1", server.Port, NasUtil.PROTOCOL_TYPE.HTTP, "admin", password);
			nas.NfsSecurityEnabled = true;
			nas.IscsiSecurityEnabled = true;
			return nas;
		}

		[Fact]
		public void AddingAnApplianceLogsInAndIsSupported()
		{
			var server = Harness.StartAppliance();
			try
			{
				var nas = Connect(server);
				Assert.True(nas.InitUtil());
				Assert.True(nas.Util.Login(30000));
				Assert.True(nas.StorageV2 && nas.isFlexibleVolumeSupport);
				Assert.False(string.IsNullOrEmpty(nas.SerialNumber));
			}
			finally { server.Stop(); }
		}

		[Fact]
		public void WrongPasswordIsRefused()
		{
			var server = Harness.StartAppliance();
			try
			{
				var nas = Connect(server, "wrong");
				nas.InitUtil();
				Assert.False(nas.Util != null && nas.Util.Login(30000));
			}
			finally { server.Stop(); }
		}

		[Fact]
		public void SystemInformationAndCapacity()
		{
			var server = Harness.StartAppliance();
			try
			{
				var nas = Connect(server);
				Assert.Equal("TS-1253U", nas.ModelName);
				Assert.Equal("4.2.0", nas.FwVersion);
				Assert.Equal("standin", nas.Hostname);
				Assert.Equal(4096m * 1024 * 1024 * 1024, nas.TotalCapacity);
				Assert.True(nas.FreeCapacity > 0 && nas.FreeCapacity < nas.TotalCapacity);
				Assert.Equal(NasUtil.NAS_STATUS.OK, nas.Status);
				Assert.True(nas.NfsProtocolEnabled && nas.IscsiProtocolEnabled);
			}
			finally { server.Stop(); }
		}

		[Theory]
		[InlineData("TS-1253U", "4.2.0", "NasUtilV420")]
		[InlineData("ES1640dc", "1.1.3", "NasUtilEsV113")]
		public void SubclassFollowsModelAndFirmware(string model, string fw, string expected)
		{
			var server = Harness.StartAppliance(model, fw);
			try
			{
				Assert.Equal(expected, Connect(server).Util.GetType().Name);
			}
			finally { server.Stop(); }
		}

		[Fact]
		public void NfsShareIsCreatedGivenAnAclAndRemoved()
		{
			var server = Harness.StartAppliance();
			try
			{
				var nas = Connect(server);
				string pool = nas.IscsiPoolList[0].ID;
				Assert.True(nas.Util.CreateNfsShareOnPool("dsnfs1", pool, "10", true, 0, 0, 0, 60000));
				nas.ClearCache();
				Assert.Contains(nas.NfsPoolList, p => p.Label == "dsnfs1");

				Assert.True(nas.Util.SetNfsAcl("dsnfs1", new[] { "10.0.0.5", "10.0.0.6" }, 30000));
				Assert.Equal(new[] { "10.0.0.5", "10.0.0.6" }, server.NfsHosts("dsnfs1"));
				Assert.True(nas.Util.DeleteNfsAcl("/share/dsnfs1", new[] { "10.0.0.5" }, 30000));
				Assert.Equal(new[] { "10.0.0.6" }, server.NfsHosts("dsnfs1"));

				Assert.True(nas.Util.RemoveVolume("/share/dsnfs1", 30000));
				nas.ClearCache();
				Assert.DoesNotContain(nas.NfsPoolList, p => p.Label == "dsnfs1");
			}
			finally { server.Stop(); }
		}

		[Fact]
		public void IscsiTargetAndLunAreCreatedGivenAnAclAndRemoved()
		{
			var server = Harness.StartAppliance();
			try
			{
				var nas = Connect(server);
				const string initiator = "iqn.1998-01.com.vmware:esx1";
				string target = nas.Util.CreateIscsiTarget("dsi1", "SCA", 30000);
				Assert.NotNull(target);
				string lun = nas.Util.CreateIscsiLun("dsi1", nas.IscsiPoolList[0], "10", true, target, 0, 0, 0, 60000);
				Assert.NotNull(lun);
				nas.ClearCache();
				string iqn = nas.GetTargetIqn("dsi1", 0);
				Assert.Equal(new[] { lun }, nas.GetIscsiShare(iqn).LunList);

				Assert.True(nas.Util.AddIscsiAcl(iqn, initiator, 30000));
				nas.IscsiTargetAclList = null;
				Assert.True(nas.IsInitiatorIqnInTargetAcl(iqn, initiator));
				Assert.True(nas.Util.DeleteIscsiAcl(iqn, initiator, 30000));
				nas.IscsiTargetAclList = null;
				Assert.False(nas.IsInitiatorIqnInTargetAcl(iqn, initiator));

				Assert.True(nas.Util.DeleteIscsiLun(lun, 60000));
				Assert.True(nas.Util.DeleteIscsiTarget(target, 30000));
				nas.ClearCache();
				Assert.Null(nas.GetIscsiShare(iqn));
				Assert.Empty(nas.IscsiLunList);
			}
			finally { server.Stop(); }
		}
	}
}
