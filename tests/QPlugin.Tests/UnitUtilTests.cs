using Xunit;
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
	}
}
