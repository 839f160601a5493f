using System.IO;
using Xunit;
using ZALDEFEN.BCP.Windows.Components;

namespace ZALDEFEN.Tests
{
	public class PortTests
	{
		[Fact]
		public void TcpAsyncIssueReturnsOnceQueuedAndStatusArrives()
		{
			using (PrinterStandIn printer = new PrinterStandIn())
			using (BCPControl bcp = new BCPControl { PortSetting = printer.TcpPort, IssMode = (int)enumIssMode.ns_ScanIssMode, ControlCode = 1 })
			{
				long result;
				string status = "";
				Assert.True(bcp.LoadLfmFile(LfmFileTests.DataPath("label.lfm"), "B-EX4", null, out result));
				Assert.True(bcp.OpenPort(out result));
				Assert.True(bcp.Issue(1, 0, ref status, out result));
				Assert.Equal("", status);
				Assert.EndsWith("{XS;I,0001,0000C3001|}", printer.Log());
				Assert.True(bcp.GetStatus(ref status, out result));
				Assert.Equal("0010000", status);
				bcp.ClosePort(out result);
			}
		}

		[Fact]
		public void PrinterErrorIsToldWithItsText()
		{
			string messages = Path.GetTempFileName();
			File.WriteAllText(messages, "[MESSAGE]\r\n06=Label end\r\n800A044D=No answer\r\n");
			using (PrinterStandIn printer = new PrinterStandIn("06"))
			using (BCPControl bcp = new BCPControl { PortSetting = printer.TcpPort, Language = 1 })
			{
				long result;
				string status = "", message = "";
				bcp.OpenPort(out result);
				Assert.True(bcp.GetStatus(ref status, out result));
				Assert.Equal("0610000", status);
				bcp.CheckIssueRetMsg(status, (long)enumErrorCode.ERR_NOTREADY, ref message);
				Assert.Equal("Printer error (status: 0610000)", message);
				bcp.MessageFile = messages;
				bcp.CheckIssueRetMsg(status, (long)enumErrorCode.ERR_NOTREADY, ref message);
				Assert.Equal("Label end", message);
				bcp.CheckIssueRetMsg("", (long)enumErrorCode.ERR_RESPONSE, ref message);
				Assert.Equal("No answer", message);
				bcp.ClosePort(out result);
			}
			File.Delete(messages);
		}

		[Fact]
		public void RefusesBadSettingsAndClosedPort()
		{
			using (BCPControl bcp = new BCPControl())
			{
				long result;
				string status = "";
				bcp.PortSetting = "COM1";
				Assert.False(bcp.OpenPort(out result));
				Assert.Equal((long)enumErrorCode.ERR_PORTSETTING, result);
				bcp.PortSetting = "TCP://127.0.0.1:1";
				Assert.False(bcp.OpenPort(out result));
				Assert.Equal((long)enumErrorCode.ERR_OPENPORT, result);
				Assert.False(bcp.SendCommand("WS", out result));
				Assert.Equal((long)enumErrorCode.ERR_PORTCLOSED, result);
				Assert.False(bcp.Issue(1, 0, ref status, out result));
				Assert.Equal((long)enumErrorCode.ERR_PORTCLOSED, result);
				Assert.False(bcp.ClosePort(out result));
				Assert.Equal((long)enumErrorCode.ERR_PORTCLOSED, result);
			}
		}

		class WatchedCom : ComStruct
		{
			public WatchedCom() { SetStartStatus(); }
			public void Stop() { SetEndStatus(); }
		}

		// A 0x01 inside the window after a 0x02 is skipped, and the status frame behind it is taken.
		[Fact]
		public void StatusFrameIsFoundBehindAStray01()
		{
			using (WatchedCom com = new WatchedCom { DeviceNumber = 3 })
			{
				com.RecBuffer = "\x01\x02\x01\x01\x02" + "001" + "0000\x03\x04\r\n";
				com.RecDataLength = com.RecBuffer.Length;
				System.Threading.Tasks.Task scan = System.Threading.Tasks.Task.Run(() => com.CheckReceiveStatus());
				bool ended = scan.Wait(5000);
				com.Stop();
				Assert.True(ended);
				Assert.Equal("\x01\x02\x01", com.RecBuffer);
			}
		}
	}
}
