using Xunit;
using ZALDEFEN.BCP.Windows.Components;

namespace ZALDEFEN.Tests
{
	public class CodeTests
	{
		[Fact]
		public void BarcodeAndQrArriveAsCodeCommands()
		{
			using (PrinterStandIn printer = new PrinterStandIn())
			using (BCPControl bcp = new BCPControl { PortSetting = printer.TcpPort })
			{
				long result;
				string status = "";
				string lfm = LfmFileTests.DataPath("codes.lfm");
				Assert.True(bcp.LoadLfmFile(lfm, "B-EX4", null, out result), result.ToString("X"));
				Assert.True(bcp.SetObjectDataEx("JAN", "490123456789", out result));
				Assert.True(bcp.SetObjectDataEx("QR", "LINE1\\nLINE2", out result));
				Assert.True(bcp.OpenPort(out result), result.ToString("X"));
				Assert.True(bcp.Issue(1, 0, ref status, out result), result.ToString("X"));
				Assert.True(bcp.ClosePort(out result));
				// JAN-13 with its check digit, the QR line break in the printer's form
				Assert.Contains("\x1bXB00;0110,0220,5,1,03,06,0,0100,1\n\0\x1bXB01;0110,0420,T,M,05,A,0\n\0"
					+ "\x1bRB00;4901234567894\n\0\x1bRB01;LINE1>M>JLINE2\n\0", printer.Log());
			}
		}
	}
}
