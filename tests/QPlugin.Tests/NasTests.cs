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
		static Nas Connect(ApplianceServer server)
		{
			var nas = new Nas("127.0.0.1", server.Port, NasUtil.PROTOCOL_TYPE.HTTP, "admin", Harness.Password);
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
		public void SystemInformationAndCapacity()
		{
			var server = Harness.StartAppliance();
			try
			{
				var nas = Connect(server);
				Assert.Equal("TS-0000U", nas.ModelName);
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
		[InlineData("TS-0000U", "4.2.0", "NasUtilV420")]
		[InlineData("ES0000", "1.1.3", "NasUtilEsV113")]
		public void SubclassFollowsModelAndFirmware(string model, string fw, string expected)
		{
			var server = Harness.StartAppliance(model, fw);
			try
			{
				Assert.Equal(expected, Connect(server).Util.GetType().Name);
			}
			finally { server.Stop(); }
		}

		[Theory]
		[InlineData("1.1.1")]
		[InlineData("4.0.0")]
		public void EsFamilies(string fw)
		{
			var server = Harness.StartAppliance("ES0000", fw);
			try
			{
				var nas = Connect(server);
				var util = (NasUtilBasic)nas.Util;
				Assert.NotNull(util.GetVolsInfo(new object[] { 1 }, false));
				nas.SessionID = "expired";
				Assert.NotNull(util.GetServiceBindingInfo());
				nas.NfsSecurityEnabled = false;
				Assert.True(nas.Util.CreateNfsShareOnPool("s1", "1", "10", true, 0, 0, 0));
				Assert.True(nas.Util.SetNfsAcl("s1", new[] { "10.0.0.5" }));
				Assert.Empty(server.NfsHosts("s1"));
				server.Stop();
				Assert.False(nas.Util.EnableNfs(5000));
				if (fw == "1.1.1")
					Assert.Null(util.GetVolsInfo(new object[] { 99 }));
			}
			finally { server.Stop(); }
		}

		[Fact]
		public void LunListOfAnUnknownTargetIsEmpty()
		{
			var server = Harness.StartAppliance();
			try
			{
				Assert.Empty(Connect(server).GetIscsiLunList("iqn.2004-04.com.zenratec:none"));
			}
			finally { server.Stop(); }
		}
	}
}
