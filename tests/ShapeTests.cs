using System;
using System.IO;
using Xunit;
using ZALDEFEN.BCP.Windows.Components;

namespace ZALDEFEN.Tests
{
	public class ShapeTests
	{
		// One line (stored from its lower right to its upper left), box, rounded box, circle and
		// triangle; margins 30 left, 20 top.
		const string Lfm = "[Paper]\nPrinter=B-TEST\nPaperSize=1000,800\nLabelFormSize=1000,800\nLeftMergine=30\nTopMergine=20\nSensore=0\nPrintSpeed=3\nPrintMode=C\nNoOfObjects=5\n"
			+ "[Object]\n1=1,L1,100,200,50,150,0,0\n2=2,R1,10,20,300,120,0,0\n3=3,RR1,10,130,300,230,0,0\n4=4,C1,400,100,500,200,0,0\n5=7,P1,600,100,700,200,0,0\n"
			+ "[Extention]\n1=3\n2=2\n3=2,15\n4=1\n5=2,3,0,0,100,0,50,100\n";

		[Fact]
		public void ShapesArriveAsLineCommandsAtTheirFieldsOffsetByTheMargins()
		{
			string lfm = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".lfm");
			File.WriteAllText(lfm, Lfm);
			try
			{
				using (PrinterStandIn printer = new PrinterStandIn())
				using (BCPControl bcp = new BCPControl { PortSetting = printer.TcpPort })
				{
					long result;
					string status = "";
					Assert.True(bcp.LoadLfmFile(lfm, "B-TEST", null, out result), result.ToString("X"));
					Assert.True(bcp.OpenPort(out result), result.ToString("X"));
					Assert.True(bcp.Issue(1, 0, ref status, out result), result.ToString("X"));
					Assert.True(bcp.ClosePort(out result));
					Assert.Contains("\x1bLC;0130,0220,0080,0170,0,3\n\0"
						+ "\x1bLC;0040,0040,0330,0140,1,2\n\0"
						+ "\x1bLC;0040,0150,0330,0250,1,2,015\n\0"
						+ "\x1bLC;0430,0120,0530,0220,1,1,050\n\0"
						+ "\x1bLC;0630,0120,0730,0120,0,2\n\0\x1bLC;0730,0120,0680,0220,0,2\n\0\x1bLC;0680,0220,0630,0120,0,2\n\0",
						printer.Log());
				}
			}
			finally
			{
				File.Delete(lfm);
			}
		}
	}
}
