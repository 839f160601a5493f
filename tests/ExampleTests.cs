using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ZALDEFEN.Tests
{
	public class ExampleTests
	{
		[Fact]
		public void ExamplePrintsItsLabelAndDataFile()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			string label = Path.Combine(dir, "label");
			using (PrinterStandIn printer = new PrinterStandIn())
			{
				Process example = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} B-EX4 \"{2}/sample.lfm\" \"{2}/sample.ini\" \"{2}/data.csv\"",
					Path.Combine(dir, "BCPExample.exe"), printer.TcpPort, label)) { UseShellExecute = false, RedirectStandardOutput = true });
				string output = example.StandardOutput.ReadToEnd();
				example.WaitForExit();
				Assert.True(example.ExitCode == 0, output);
				Assert.DoesNotContain("failure", output);
				string log = printer.Log();
				Assert.Contains("\x1bRC000;BCPControl example\n\0", log);
				Assert.Contains("\x1bRC000;Third record\n\0\x1bRB01;QR-3\n\0\x1bXS;I,0001,", log);
			}
		}
	}
}
