using Xunit;
using ZALDEFEN.BCP.Windows.Components;

namespace ZALDEFEN.Tests
{
	public class PortTests
	{
		[Fact]
		public void TcpSendsCommandAndReadsStatus()
		{
			using (PrinterStandIn printer = new PrinterStandIn())
			using (BCPControl bcp = new BCPControl { PortSetting = printer.TcpPort })
			{
				long result;
				string status = "";
				Assert.True(bcp.OpenPort(out result), result.ToString("X"));
				Assert.True(bcp.SendCommand("U1;0001", out result));
				Assert.True(bcp.GetStatus(ref status, out result), result.ToString("X"));
				Assert.Equal("0010000", status);
				Assert.True(bcp.ClosePort(out result));
				Assert.Equal("\x1bU1;0001\n\0\x1bWS\n\0", printer.Log());
			}
		}
	}
}
