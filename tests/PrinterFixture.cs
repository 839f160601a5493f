using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ZALDEFEN.Tests
{
	/// <summary>
	/// Starts the printer stand-in on a free loopback port; Log() is what it received, as one char a byte.
	/// </summary>
	public sealed class PrinterStandIn : IDisposable
	{
		public readonly int Port;
		public readonly string LogFile = Path.GetTempFileName();
		private readonly Process m_Process;

		public PrinterStandIn(string status = "00")
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PrinterStandIn.exe");
			m_Process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + Port + " \"" + LogFile + "\" " + status + " 300")
			{
				UseShellExecute = false,
				RedirectStandardOutput = true
			});
			m_Process.StandardOutput.ReadLine();		// "listening on …"
		}

		public string TcpPort { get { return "TCP://127.0.0.1:" + Port; } }

		/// <summary>
		/// The log once it has stopped growing.
		/// </summary>
		public string Log()
		{
			long last = -1;
			while (new FileInfo(LogFile).Length != last)
			{
				last = new FileInfo(LogFile).Length;
				Thread.Sleep(300);
			}
			return Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(LogFile));
		}

		public void Dispose()
		{
			if (!m_Process.HasExited)
				m_Process.Kill();
			File.Delete(LogFile);
		}
	}
}
