/*
 * Runs end-to-end checks of SkyPrintWin. The SkyPrintApp fixture copies the program and its
 * libraries into a temporary folder once for the test class, and each test starts the program
 * under mono with a skyprint URL. The test then reads back the callback URL the program logged and
 * the job it spooled. Run writes the printer setting, points the spool folder and callback log at
 * the test through environment variables, and waits for the callback line. AssertCallback checks
 * the result code, and checks the decoded message against the program's own resource strings. Two
 * tests drive URLData and FormMain in-process instead.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Resources;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using SkyPrintWin;
using Xunit;

namespace ZALDEFEN.Tests
{
	/// <summary>
	/// A copy of SkyPrintWin.exe with the Windows-API stand-in beside it, as the start command lays it out.
	/// </summary>
	public sealed class SkyPrintApp : IDisposable
	{
		/// <summary>
		/// A fresh folder per fixture, so parallel or repeated runs never share copied binaries or
		/// settings.
		/// </summary>
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "skyprint-" + Guid.NewGuid().ToString("N"));
		public readonly string Root = AppDomain.CurrentDomain.BaseDirectory;

		public SkyPrintApp()
		{
			// Walks up from the output folder until it finds the repository folder that holds
			// stubs/browser/xdg-open; Root is then used for the install script and the PATH entry.
			while (!File.Exists(Path.Combine(Root, "stubs/browser/xdg-open")))
				Root = Path.GetDirectoryName(Root.TrimEnd('/'));
			Directory.CreateDirectory(Dir);
			// Every file copied here must exist in the test output folder, or File.Copy throws and
			// the fixture fails before any test runs.
			foreach (string file in new[] { "SkyPrintWin.exe", "SkyPrintWin.exe.config", "log4net.dll",
				"ZALDEFEN.BCP.Windows.Components.dll", "ZALDEFEN.Stubs.dll" })
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(Dir, file));
			// install.sh gets the copy folder as its argument, and a nonzero exit fails the
			// fixture.
			Process install = Process.Start("bash", "\"" + Root + "/stubs/win32/install.sh\" \"" + Dir + "\"");
			install.WaitForExit();
			Assert.Equal(0, install.ExitCode);
		}

		public void Dispose()
		{
			Directory.Delete(Dir, true);
		}
	}

	public class SkyPrintTests : IClassFixture<SkyPrintApp>
	{
		private const string Callback = "http://127.0.0.1/result";
		private const string Printer = "LabelPrinter";
		private readonly SkyPrintApp m_App;
		private readonly string m_Spool;

		public SkyPrintTests(SkyPrintApp app)
		{
			m_App = app;
			// Each test gets its own spool folder, with a subfolder named after Printer, so
			// Spooled and the empty-folder check only see that test's job.
			m_Spool = Path.Combine(app.Dir, Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(m_Spool, Printer));
		}

		/// <summary>
		/// Runs the program with a URL (plus callback) and the printer in its settings; returns the callback URL
		/// it opened. With closes, the window must close by itself; otherwise it is killed.
		/// </summary>
		private string Run(string url, string printer, bool closes)
		{
			// Rewritten before every run because the program reads its printer choice from this
			// file; passing "NoSuchPrinter" names a printer with no spool folder.
			File.WriteAllText(Path.Combine(m_App.Dir, "SkyPrintSetting.xml"),
				"<SettingData><DriverName>" + printer + "</DriverName></SettingData>");
			string callbackLog = Path.Combine(m_Spool, "callback.log");
			ProcessStartInfo info = new ProcessStartInfo("mono", "SkyPrintWin.exe \"" + url + ";callback=" + Callback + "\"")
			{
				UseShellExecute = false,
				WorkingDirectory = m_App.Dir
			};
			info.EnvironmentVariables["WIN32_STUB_SPOOL_DIR"] = m_Spool;
			info.EnvironmentVariables["SKYPRINT_CALLBACK_LOG"] = callbackLog;
			// Putting stubs/browser first makes its xdg-open the one found when the program opens
			// the callback URL.
			info.EnvironmentVariables["PATH"] = m_App.Root + "/stubs/browser:" + Environment.GetEnvironmentVariable("PATH");
			using (Process process = Process.Start(info))
			{
				if (closes)
				{
					Assert.True(process.WaitForExit(30000), "window did not close");
				}
				// Polls every 100 ms for up to 30 s until the callback log ends in a newline,
				// which marks a complete line.
				for (int i = 0; i < 300 && !(File.Exists(callbackLog) && File.ReadAllText(callbackLog).EndsWith("\n")); i++)
				{
					Thread.Sleep(100);
				}
				// Tests that expect the window to stay open end here by killing it once the
				// callback is in.
				if (!process.HasExited)
				{
					process.Kill();
				}
			}
			return File.ReadAllText(callbackLog).TrimEnd('\n');
		}

		private static void AssertCallback(string callbackUrl, int resultCode, string resourceName)
		{
			string prefix = Callback + "?resultcode=" + resultCode + ";resultmessage=";
			Assert.StartsWith(prefix, callbackUrl);
			string text = new ResourceManager("SkyPrintWin.Properties.Resources", typeof(SettingData).Assembly).GetString(resourceName);
			// '+' is turned into a space before unescaping, because the message may encode spaces
			// as '+', which Uri.UnescapeDataString leaves alone.
			Assert.Equal(text, Uri.UnescapeDataString(callbackUrl.Substring(prefix.Length).Replace('+', ' ')));
		}

		/// <summary>
		/// The one print job of the printer, read as Shift_JIS (code page 0)
		/// </summary>
		private string Spooled()
		{
			// Single fails the test if the printer folder holds zero jobs or more than one.
			return Encoding.GetEncoding(932).GetString(File.ReadAllBytes(Directory.GetFiles(Path.Combine(m_Spool, Printer)).Single()));
		}

		[Fact]
		public void TpclPrintsDataWithIssueCommandAndAutoCloses()
		{
			string data = "{C|}{PC000;0100,0100,1,1,A,00,B|}{RC000;ラベル|}";
			// printnumber=0002 must reappear as the count in the issue command
			// "{XS;I,0002,0000C1000|}" appended after the data.
			AssertCallback(Run("skyprint:///tpcl?data=" + Uri.EscapeDataString(data) + ";printnumber=0002;autoclose=1", Printer, true), 0, "SUCCESS");
			Assert.Equal(data + "{XS;I,0002,0000C1000|}", Spooled());
		}

		[Fact]
		public void SendDataPrintsData()
		{
			string data = "{C|}{RC000;ABC|}{XS;I,0001,0002C3001|}";
			AssertCallback(Run("skyprint:///senddata?data=" + Uri.EscapeDataString(data) + ";autoclose=1", Printer, true), 0, "SUCCESS");
			Assert.Equal(data, Spooled());
		}

		[Fact]
		public void SendFilePrintsDownloadedFile()
		{
			string text = "{C|}{RC000;ファイル|}";
			// Binding to port 0 lets the system pick a free port; the listener is stopped right
			// away so HttpListener can take that port.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/label.txt";
			probe.Stop();
			using (HttpListener server = new HttpListener())
			{
				server.Prefixes.Add(url.Replace("label.txt", ""));
				server.Start();
				// Serves one request only, the label file as UTF-8 bytes, matching encoding=UTF8
				// in the URL.
				server.BeginGetContext(r =>
				{
					HttpListenerResponse response = server.EndGetContext(r).Response;
					byte[] body = Encoding.UTF8.GetBytes(text);
					response.OutputStream.Write(body, 0, body.Length);
					response.Close();
				}, null);
				AssertCallback(Run("skyprint:///sendfile?datafile=" + Uri.EscapeDataString(url) + ";encoding=UTF8;autoclose=1", Printer, true), 0, "SUCCESS");
			}
			Assert.Equal(text, Spooled());
		}

		[Theory]
		[InlineData("skyprint:///tpcl?printnumber=0001", Printer, "ERROR_DATA_PARAM")]
		[InlineData("skyprint:///print?data=X", Printer, "ERROR_COMMAND")]
		[InlineData("skyprint:///senddata?data=X", "NoSuchPrinter", "ERROR_OPENPORT")]
		public void FailureIsSentToCallback(string url, string printer, string resourceName)
		{
			AssertCallback(Run(url, printer, false), 1, resourceName);
			// A failed request must leave the printer's spool folder empty.
			Assert.Empty(Directory.GetFiles(Path.Combine(m_Spool, Printer)));
		}

		[Fact]
		public void StartWithoutUrlIsAFailedParse()
		{
			// An empty start URL must give a failed parse with the ERROR_URL message.
			URLData data = URLData.getInstance(string.Empty);
			Assert.False(data.parseResult);
			Assert.Equal(new ResourceManager("SkyPrintWin.Properties.Resources", typeof(SettingData).Assembly).GetString("ERROR_URL"), data.errorMessage);
		}

		[Fact]
		public void SettingsSurviveRestart()
		{
			// The settings file sits beside the assembly and is deleted in finally, so later tests
			// start without saved settings.
			string file = Path.Combine(Path.GetDirectoryName(typeof(SettingData).Assembly.Location), "SkyPrintSetting.xml");
			// The result is discarded; the call is made only for its effect before any FormMain is
			// created.
			URLData.getInstance(string.Empty);
			try
			{
				// Disposing the first form must have saved the three changed settings, since the
				// second form must show them.
				using (FormMain form = new FormMain())
				{
					form.Show();
					form.Controls.Find("comboBoxPrinter", true)[0].Text = Printer;
					((CheckBox)form.Controls.Find("checkBoxAutoClose", true)[0]).Checked = true;
					((CheckBox)form.Controls.Find("checkBoxMinimumStart", true)[0]).Checked = true;
				}
				using (FormMain form = new FormMain())
				{
					form.Show();
					Assert.Equal(Printer, form.Controls.Find("comboBoxPrinter", true)[0].Text);
					Assert.True(((CheckBox)form.Controls.Find("checkBoxAutoClose", true)[0]).Checked);
					Assert.True(((CheckBox)form.Controls.Find("checkBoxMinimumStart", true)[0]).Checked);
				}
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
