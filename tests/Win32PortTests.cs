/*
 * Exercises BCPControl's TCP, COM, USB, driver and file ports against the stubs/win32 layer. The
 * constructor points its device and spool folders at one temporary folder per test through
 * environment variables. COM and USB devices are reached through PtyLink, which runs ptylink.sh
 * and waits for the link path to appear. Each test opens a port and sends commands, then compares
 * what PrinterStandIn logged or what landed in the spool or output file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;
using ZALDEFEN.BCP.Windows.Components;

namespace ZALDEFEN.Tests
{
	/// <summary>
	/// The COM, driver, file and USB ports over the Windows-API stand-in (stubs/win32), whose device
	/// and spool folders are a temporary folder of each test.
	/// </summary>
	public class Win32PortTests : IDisposable
	{
		private readonly string m_Dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

		public Win32PortTests()
		{
			Directory.CreateDirectory(m_Dir);
			// Both variables name the same folder, so device links and printer spool folders are
			// created side by side in it.
			Environment.SetEnvironmentVariable("WIN32_STUB_DEVICE_DIR", m_Dir);
			Environment.SetEnvironmentVariable("WIN32_STUB_SPOOL_DIR", m_Dir);
		}

		public void Dispose()
		{
			Directory.Delete(m_Dir, true);
		}

		// A device (COM, USB) is a pty linked to the printer stand-in; TCP goes to it straight.
		[Theory]
		[InlineData(null, "TCP://127.0.0.1:", 0)]
		[InlineData("COM1", "COM1:9600,n,8,1", 0)]
		[InlineData("COM1", "COM1:9600,n,8,1", 1)]
		[InlineData("USB001", @"USB:\\.\USB001", 0)]
		public void PortSendsCommandAndReadsStatus(string device, string port, int issMode)
		{
			using (PrinterStandIn printer = new PrinterStandIn())
			using (PtyLink link = (device == null) ? null : new PtyLink(Path.Combine(m_Dir, device), printer.Port))
			using (BCPControl bcp = new BCPControl { PortSetting = (device == null) ? port + printer.Port : port, IssMode = issMode })
			{
				long result;
				string status = "";
				Assert.True(bcp.OpenPort(out result), result.ToString("X"));
				Assert.True(bcp.SendCommand("U1;0001", out result), result.ToString("X"));
				Assert.True(bcp.GetStatus(ref status, out result), result.ToString("X"));
				Assert.Equal("0010000", status);
				Assert.True(bcp.ClosePort(out result));
				// Each command reaches the printer framed as ESC, text, LF and NUL; the second
				// frame is the status query sent by GetStatus.
				Assert.Equal("\x1bU1;0001\n\0\x1bWS\n\0", printer.Log());
			}
		}

		[Fact]
		public void HeldCommandIsCountedAndCancelled()
		{
			using (PrinterStandIn printer = new PrinterStandIn())
			using (PtyLink link = new PtyLink(Path.Combine(m_Dir, "COM2"), printer.Port))
			using (BCPControl bcp = new BCPControl { PortSetting = "COM2:9600,n,8,1", RecvTimeout = 1 })
			{
				long result;
				int count;
				Assert.True(bcp.OpenPort(out result), result.ToString("X"));
				Assert.True(bcp.Reset((int)enumSendMode.ns_CancelJob, 1, out result));		// hold
				// While held, the send does not go out; it times out and stays queued, as the
				// count of 1 shows.
				Assert.False(bcp.SendCommand("U1;0001", out result));
				Assert.Equal((long)enumErrorCode.ERR_SEND_TIMEOUT, result);
				Assert.True(bcp.GetSendBuffCount(out count, out result));
				Assert.Equal(1, count);
				Assert.True(bcp.Reset((int)enumSendMode.ns_CancelJob, 0, out result));		// cancel
				bcp.GetSendBuffCount(out count, out result);
				Assert.Equal(0, count);
				Assert.True(bcp.Reset((int)enumSendMode.ns_CancelJob, 2, out result));		// release
				Assert.True(bcp.SendCommand("U2;0002", out result), result.ToString("X"));
				Assert.True(bcp.ClosePort(out result));
				// Only the second command arrives, because the first was cancelled from the queue
				// before release.
				Assert.Equal("\x1bU2;0002\n\0", printer.Log());
			}
		}

		[Fact]
		public void DriverPutsJobIntoOneSpoolFile()
		{
			string printer = Path.Combine(m_Dir, "Label Printer");
			Directory.CreateDirectory(printer);
			using (BCPControl bcp = new BCPControl { PortSetting = "DRV:Other Printer" })
			{
				long result;
				// No spool folder is named "Other Printer", so opening fails with ERR_OPENPORT.
				Assert.False(bcp.OpenPort(out result));
				Assert.Equal((long)enumErrorCode.ERR_OPENPORT, result);
				bcp.PortSetting = "DRV:Label Printer";
				Assert.True(bcp.OpenPort(out result), result.ToString("X"));
				Assert.True(bcp.ClosePort(out result));
				Assert.Empty(Directory.GetFiles(printer));			// nothing written: the job is aborted
				Assert.True(bcp.OpenPort(out result), result.ToString("X"));
				Assert.True(bcp.SendCommand("U1;0001", out result));
				Assert.True(bcp.SendCommand("T20C52", out result));
				Assert.True(bcp.ClosePort(out result));
				// Both commands of one open/close span must land in one spool file.
				Assert.Equal("\x1bU1;0001\n\0\x1bT20C52\n\0", File.ReadAllText(Assert.Single(Directory.GetFiles(printer))));
			}
		}

		[Fact]
		public void FileReplacesOrAppends()
		{
			string file = Path.Combine(m_Dir, "label.prn");
			File.WriteAllText(file, "old");
			using (BCPControl bcp = new BCPControl { PortSetting = "FILE:" + file })
			{
				long result;
				try
				{
					Assert.True(bcp.OpenPort(out result), result.ToString("X"));
					Assert.True(bcp.SendCommand("U1;0001", out result));
					Assert.True(bcp.ClosePort(out result));
					// With the default FileOption the open replaced the earlier "old" contents.
					Assert.Equal("\x1bU1;0001\n\0", File.ReadAllText(file));
					// FileOption 1 makes the next open append to the existing file.
					bcp.FileOption = 1;
					Assert.True(bcp.OpenPort(out result), result.ToString("X"));
					Assert.True(bcp.SendCommand("T20C52", out result));
					Assert.True(bcp.ClosePort(out result));
					Assert.Equal("\x1bU1;0001\n\0\x1bT20C52\n\0", File.ReadAllText(file));
				}
				finally
				{
					bcp.FileOption = 0;			// static: other tests expect the default
				}
			}
		}

		/// <summary>
		/// ptylink.sh: a pty at link that socat joins to the printer stand-in's port.
		/// </summary>
		private sealed class PtyLink : IDisposable
		{
			private readonly Process m_Socat;

			public PtyLink(string link, int port)
			{
				string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ptylink.sh");
				// ptylink.sh gets the link path and the TCP port of PrinterStandIn.
				m_Socat = Process.Start(new ProcessStartInfo("sh", "\"" + script + "\" \"" + link + "\" " + port) { UseShellExecute = false });
				// Waits up to 5 s, 100 tries of 50 ms, for the link to appear before the port is
				// opened.
				for (int i = 0; i < 100 && !File.Exists(link); i++)
					Thread.Sleep(50);
			}

			public void Dispose()
			{
				// Killing socat and waiting for its exit removes the link before the temporary
				// folder is deleted.
				m_Socat.Kill();
				m_Socat.WaitForExit();
			}
		}
	}
}
