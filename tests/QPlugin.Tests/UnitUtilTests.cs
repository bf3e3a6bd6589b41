using System.Collections.Generic;
using Xunit;
using ZENRATEC.VSClient.DesignPattern.Observer;
using ZENRATEC.VSClient.Util.Unit;

// The plug-in's controller is a process-wide singleton, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZENRATEC.VSClient.Tests
{
	public class UnitUtilTests
	{
		[Fact]
		public void CapacityTextBecomesBytes()
		{
			Assert.Equal(16m * UnitUtil.GB * 1024, UnitUtil.ConvertCapacityString("16 TB"));
		}

		[Fact]
		public void ViewsShowCapacitiesRoundedDownAndTheProtocols()
		{
			Assert.Equal("1.500 GB", UnitUtil.ConvertToCapacityString(1610612736m));
			Assert.Equal("2 TB", UnitUtil.ConvertToCapacityString(2m * 1024 * UnitUtil.GB));
			Assert.Equal("512 Bytes", UnitUtil.ConvertToCapacityString(512m));
			Assert.Equal("iSCSI, NFS", UnitUtil.ConvertToProtocolEnabledString(true, true));
			Assert.Equal("NFS", UnitUtil.ConvertToProtocolEnabledString(false, true));
		}
	}

	public class SubjectTests
	{
		class Recorder : Observer
		{
			public List<object> Seen = new List<object>();
			public void Update(object arg) { Seen.Add(arg); }
		}

		[Fact]
		public void NotifyReachesEveryAttachedObserver()
		{
			var subject = new Subject();
			Recorder a = new Recorder(), b = new Recorder();
			subject.Attach(a);
			subject.Attach(b);

			subject.Notify("changed");

			Assert.Equal(new object[] { "changed" }, a.Seen);
			Assert.Equal(new object[] { "changed" }, b.Seen);
		}
	}
}
