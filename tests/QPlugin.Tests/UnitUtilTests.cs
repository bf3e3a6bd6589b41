/*
 * Checks UnitUtil's conversions between capacity text and bytes, the protocol text built from two
 * flags, and that FormatToByte reads a dot as the decimal point under a culture that uses a comma.
 */
using System.Globalization;
using System.Threading;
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
			// 16 TB is expected as 16 × UnitUtil.GB × 1024 bytes, so one TB counts as 1024 GB.
			Assert.Equal(16m * UnitUtil.GB * 1024, UnitUtil.ConvertCapacityString("16 TB"));
		}

		[Fact]
		public void ViewsShowCapacitiesRoundedDownAndTheProtocols()
		{
			// 1610612736 = 1.5 × 1024³, shown with three decimals. 2 TB shows none, and 512 stays
			// in bytes.
			Assert.Equal("1.500 GB", UnitUtil.ConvertToCapacityString(1610612736m));
			Assert.Equal("2 TB", UnitUtil.ConvertToCapacityString(2m * 1024 * UnitUtil.GB));
			Assert.Equal("512 Bytes", UnitUtil.ConvertToCapacityString(512m));
			// iSCSI is listed before NFS, and a protocol whose flag is false is left out of the
			// text.
			Assert.Equal("iSCSI, NFS", UnitUtil.ConvertToProtocolEnabledString(true, true));
			Assert.Equal("NFS", UnitUtil.ConvertToProtocolEnabledString(false, true));
		}

		[Fact]
		public void ByteTextReadsADotAsTheDecimalPointInAnyCulture()
		{
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// de-DE writes a comma as decimal separator, yet 1.5 KB must still give 1.5 × 1024 =
			// 1536.0. The old culture is restored in finally so the thread is left as found.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try { Assert.Equal("1536.0", UnitUtil.FormatToByte("1.5 KB")); }
			finally { Thread.CurrentThread.CurrentCulture = culture; }
		}
	}
}
