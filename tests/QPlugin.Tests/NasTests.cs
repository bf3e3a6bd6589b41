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
		/// <summary>
		/// Builds the Nas every test uses. The security flags are set after construction, and
		/// EsFamilies turns NFS security off again before it sets an NFS ACL.
		/// </summary>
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
				// The default model must report both StorageV2 and flexible-volume support, and a
				// non-empty serial number.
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
				// Capacity is compared in bytes as a decimal: 4096 × 1024³ = 4,398,046,511,104.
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
				// The cast requires the utility of every ES family to derive from NasUtilBasic.
				var util = (NasUtilBasic)nas.Util;
				Assert.NotNull(util.GetVolsInfo(new object[] { 1 }, false));
				// Replaces the session id just before the next call, which must still return a
				// result.
				nas.SessionID = "expired";
				Assert.NotNull(util.GetServiceBindingInfo());
				nas.NfsSecurityEnabled = false;
				Assert.True(nas.Util.CreateNfsShareOnPool("s1", "1", "10", true, 0, 0, 0));
				Assert.True(nas.Util.SetNfsAcl("s1", new[] { "10.0.0.5" }));
				// With NFS security off, setting the ACL leaves s1 with an empty host list, not a
				// null one.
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
				// An iqn that names no target must give an empty list, not null.
				Assert.Empty(Connect(server).GetIscsiLunList("iqn.2004-04.com.zenratec:none"));
			}
			finally { server.Stop(); }
		}

		[Fact]
		public void RemovingAVolumeLeavesAShareWhoseNameOnlyBeginsAlike()
		{
			var server = Harness.StartAppliance();
			try
			{
				var nas = Connect(server);
				// ds10 is created before ds1, so ds1's name is a prefix of an existing share.
				// Removing /share/ds1 must drop ds1 and leave ds10.
				Assert.True(nas.Util.CreateNfsShareOnPool("ds10", "1", "10", false, 0, 0, 0, 30000));
				Assert.True(nas.Util.CreateNfsShareOnPool("ds1", "1", "10", false, 0, 0, 0, 30000));
				Assert.True(nas.Util.RemoveVolume("/share/ds1"));
				Assert.Null(server.NfsHosts("ds1"));
				Assert.NotNull(server.NfsHosts("ds10"));
				// All volumes, after only one was read into the cache.
				nas.VolsInfo = null;
				((NasUtilBasic)nas.Util).GetVolsInfo(new object[] { 1 }, false);
				// Index 1 is read first into the cleared cache. Index 0 must then still return
				// both volumes, ds10 and ds1.
				Assert.Equal(2, ((NasUtilBasic)nas.Util).GetVolsInfo(new object[] { 0 }).Count);
			}
			finally { server.Stop(); }
		}

		[Fact]
		public void AnInitiatorAddedInPlaceOfTheDefaultOneCanBeDeleted()
		{
			var server = Harness.StartAppliance();
			try
			{
				var nas = Connect(server);
				Assert.NotNull(nas.Util.CreateIscsiTarget("t1", "SCA", 30000));
				// The iqn is read back by the target's name after creation. The initiator is then
				// added and deleted by that iqn.
				string iqn = nas.Util.GetTargetIqn("t1", 0), init = "iqn.1998-01.com.example:h1";
				Assert.True(nas.Util.AddIscsiAcl(iqn, init, 30000));
				Assert.True(nas.Util.DeleteIscsiAcl(iqn, init, 30000));
				Assert.DoesNotContain(init, server.TargetInitiators("t1"));
			}
			finally { server.Stop(); }
		}

		[Theory]
		[InlineData("3.8.1")]
		[InlineData("4.0.0")]
		public void PoolsAreReadOverOneConnection(string fw)
		{
			var server = Harness.StartAppliance("TS-0000U", fw);
			try
			{
				var nas = Connect(server);
				Assert.True(nas.Util.Login(30000));
				// The limit is set after login, so GetPoolInfo passes only if its requests never
				// need a second connection at once within 5000.
				System.Net.ServicePointManager.FindServicePoint(new System.Uri("http://127.0.0.1:" + server.Port)).ConnectionLimit = 1;
				Assert.True(nas.Util.GetPoolInfo(5000));
			}
			finally { server.Stop(); }
		}

		[Fact]
		public void AnAclOnATargetWithThreeLunsIsSetOverTwoConnections()
		{
			var server = Harness.StartAppliance("TS-0000U", "3.8.1");
			try
			{
				var nas = Connect(server);
				string index = nas.Util.CreateIscsiTarget("t2", "SCA", 30000), iqn = nas.Util.GetTargetIqn("t2", 0), init = "iqn.1998-01.com.example:h2";
				foreach (string lun in new[] { "l1", "l2", "l3" })
					Assert.NotNull(nas.Util.CreateIscsiLun(lun, nas.NfsPoolList[0], "1", true, index, 0, 0, 0, 30000));
				// With three LUNs on the target and only two connections allowed, adding and
				// deleting the ACL must each finish within 5000.
				System.Net.ServicePointManager.FindServicePoint(new System.Uri("http://127.0.0.1:" + server.Port)).ConnectionLimit = 2;
				Assert.True(nas.Util.AddIscsiAcl(iqn, init, 5000));
				Assert.True(nas.Util.DeleteIscsiAcl(iqn, init, 5000));
			}
			finally { server.Stop(); }
		}
	}
}
