using System.IO;
using Xunit;
using ZALDEFEN.BCP.Windows.Components;

namespace ZALDEFEN.Tests
{
	public class BCPControlTests
	{
		[Fact]
		public void LoadsLabelFillsItAndIssuesWithStatus()
		{
			using (PrinterStandIn printer = new PrinterStandIn())
			using (BCPControl bcp = new BCPControl { PortSetting = printer.TcpPort })
			{
				long result;
				string status = "";
				string lfm = LfmFileTests.DataPath("label.lfm");
				Assert.False(bcp.LoadLfmFile(lfm, "B-SX5", null, out result));
				Assert.Equal((long)MyError.PRINTERTYPEDIFER, result);
				Assert.True(bcp.LoadLfmFile(lfm, "B-EX4", null, out result));
				Assert.True(bcp.SetObjectData(2, "BY NUMBER", out result));
				Assert.True(bcp.SetObjectDataEx("JAN", "123456789012", out result));
				Assert.False(bcp.SetObjectData(3, "NONE", out result));
				Assert.Equal((long)enumErrorCode.ERR_SEACH_KEYWORD, result);
				Assert.True(bcp.OpenPort(out result));
				Assert.True(bcp.Issue(2, 1, ref status, out result));
				Assert.Equal("0020002", status);
				bcp.ClosePort(out result);
				Assert.EndsWith("\x1bRC000;1234567890128\n\0\x1bRC001;BY NUMBER\n\0\x1bXS;I,0002,0010C3001\n\0", printer.Log());
			}
		}

		// 3 records, by item number in the normal mode, by field name in the scan-issue mode;
		// with end option 2 the dialog counts each record itself, not through IssueEndCnt too.
		[Theory]
		[InlineData(enumIssMode.ns_IssMode, "2", 0)]
		[InlineData(enumIssMode.ns_ScanIssMode, "NAME", 0)]
		[InlineData(enumIssMode.ns_ScanIssMode, "NAME", 2)]
		public void BatchIssuesEveryRecordThroughTheDialog(enumIssMode mode, string column, int endOption)
		{
			string data = Path.GetTempFileName();
			File.WriteAllText(data, column + ",IssueCnt\r\nREC1,1\r\nREC2,2\r\nREC3,1\r\n");
			using (PrinterStandIn printer = new PrinterStandIn())
			using (BCPControl bcp = new BCPControl { PortSetting = printer.TcpPort, IssMode = (int)mode })
			{
				long result;
				int printed;
				string status = "";
				bcp.LoadLfmFile(LfmFileTests.DataPath("label.lfm"), "B-EX4", null, out result);
				bcp.OpenPort(out result);
				Assert.True(bcp.AllIssue(data, endOption, out printed, ref status, out result), result.ToString("X"));
				Assert.Equal(3, printed);
				bcp.ClosePort(out result);
				string log = printer.Log();
				Assert.Contains("RC001;REC1\n\0\x1bXS;I,0001,", log);
				Assert.Contains("RC001;REC3\n\0\x1bXS;I,0001,", log);
				Assert.Contains("RC001;REC2\n\0\x1bXS;I,0002,", log);
			}
			File.Delete(data);
		}

		[Fact]
		public void BatchIssueStopsOnPrinterError()
		{
			string data = Path.GetTempFileName();
			File.WriteAllText(data, "2\r\nREC1\r\nREC2\r\n");
			using (PrinterStandIn printer = new PrinterStandIn("06"))
			using (BCPControl bcp = new BCPControl { PortSetting = printer.TcpPort })
			{
				long result;
				int printed;
				string status = "", message = "";
				bcp.LoadLfmFile(LfmFileTests.DataPath("label.lfm"), "B-EX4", null, out result);
				bcp.OpenPort(out result);
				Assert.False(bcp.AllIssue(data, 0, out printed, ref status, out result));
				Assert.Equal(0, printed);
				Assert.Equal((long)enumErrorCode.ERR_NOTREADY, result);
				Assert.Equal("0620001", status);
				bcp.CheckIssueRetMsg(status, result, ref message);
				Assert.Equal("プリンタエラーです (ステータス: 0620001)", message);
				bcp.ClosePort(out result);
			}
			File.Delete(data);
		}

		[Fact]
		public void PaperAndUpkeepCommandsReachThePrinter()
		{
			using (PrinterStandIn printer = new PrinterStandIn())
			using (BCPControl bcp = new BCPControl { PortSetting = printer.TcpPort })
			{
				long result;
				bcp.LoadLfmFile(LfmFileTests.DataPath("label.lfm"), "B-EX4", null, out result);
				bcp.OpenPort(out result);
				Assert.True(bcp.Feed(1, out result));
				Assert.True(bcp.Exhaust(out result));
				Assert.True(bcp.ForwardFeed(3, out result));
				Assert.True(bcp.BackwardFeed(4, out result));
				Assert.True(bcp.BadDotCheck(out result));
				Assert.True(bcp.AreaClear(true, System.Drawing.Rectangle.FromLTRB(1, 2, 30, 40), out result));
				Assert.True(bcp.AreaClear(false, System.Drawing.Rectangle.FromLTRB(1, 2, 30, 10040), out result));
				Assert.True(bcp.Reset((int)enumSendMode.ns_PrinterReset, 0, out result));
				Assert.True(bcp.SetInsertData(4, new byte[] { (byte)'#' }, out result));
				Assert.True(bcp.SaveData(out result));
				bcp.ClosePort(out result);
				Assert.Equal("\x1bT01C30\n\0\x1bIB\n\0\x1bU1;0003\n\0\x1bU2;0004\n\0\x1bHD001,A\n\0"
					+ "\x1bXR;0001,0002,0030,0040,B\n\0\x1bXR;0001,00002,0030,10040,A\n\0\n\0\x1bWR\n\0"
					+ "\x1b" + "C\n\0\x1b" + "D0820,1000,0800\n\0\x1b" + "AX;+000,+000,+00\n\0\x1b" + "AY;+00,1\n\0\x1b" + "AY;+00,0\n\0\x1b" + "C\n\0"
					+ "\x1bPC000;0110,0272,1,1,B,+00,00,W,J0000,+0000000000,P1\n\0"
					+ "\x1bPC001;0110,0472,1,1,B,+00,00,W,J0000,+0000000000,P1\n\0"
					+ "\x1bRC000;4901234567894\n\0\x1bRC001;SAMPLE-TEXT\n\0", printer.Log());
			}
		}
	}
}
