using Xunit;
using ZENRATEC.VSClient.Util.Unit;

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
