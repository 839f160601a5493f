using System.IO;
using Xunit;
using ZALDEFEN.BCP.Windows.Components;

namespace ZALDEFEN.Tests
{
	public class GraphicTests
	{
		// data/logo.bmp: 16x4 1-bit, dark rows F0 0F / 0F F0 / FF 00 / 81 18
		[Fact]
		public void IssueSendsBitmapPiecesAndRfidData()
		{
			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(dir);
			File.Copy(LfmFileTests.DataPath("logo.bmp"), Path.Combine(dir, "logo.bmp"));
			string lfm = Path.Combine(dir, "label.lfm");
			File.WriteAllText(lfm, "[Paper]\nPrinter=B-EX4T\nPaperSize=1000,500\nLabelFormSize=1000,500\n"
				+ "LeftMergine=0\nTopMergine=0\nSensore=0\nPrintSpeed=3\nPrintMode=C\nNoOfObjects=2\n"
				+ "[Object]\n1=6,LOGO,100,200,120,205,0,0\n2=20,TAG,0,0,0,0,0,0\n"
				+ "[Extention]\n1=128\n2=0\n[Sample]\n1=logo.bmp\n2=SAMPLE\n");
			string ini = Path.Combine(dir, "printer.ini");
			File.WriteAllText(ini, "[PRINTSYSTEM]\nSENDBYTE=1\nSENDLINE=3\n");

			using (PrinterStandIn printer = new PrinterStandIn())
			using (BCPControl bcp = new BCPControl { PortSetting = printer.TcpPort })
			{
				long result;
				string status = "";
				Assert.True(bcp.LoadLfmFile(lfm, "B-EX4T", ini, out result), result.ToString("X"));
				Assert.False(bcp.SetObjectDataEx("LOGO", "missing.bmp", out result));
				Assert.Equal((long)MyError.GRAPHICNONE, result);
				Assert.True(bcp.SetObjectDataEx("TAG", "E200,34", out result));
				Assert.True(bcp.OpenPort(out result), result.ToString("X"));
				Assert.True(bcp.Issue(1, 0, ref status, out result), result.ToString("X"));
				Assert.True(bcp.ClosePort(out result));
				// The sample bitmap in pieces of 1 byte by 3 lines, the origins scaled to the 20x5 field.
				Assert.Contains("\x1bSG;0100,0200,0001,0003,0,?00???\n\0\x1bSG;0110,0200,0001,0003,0,0??000\n\0"
					+ "\x1bSG;0100,0203,0001,0001,0,81\n\0\x1bSG;0110,0203,0001,0001,0,18\n\0"
					+ "\x1bRB30;E200,34\n\0", printer.Log());
			}
			Directory.Delete(dir, true);
		}
	}
}
