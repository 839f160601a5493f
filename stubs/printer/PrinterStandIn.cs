// Stand-in for the label printer (see README): a TCP server on 127.0.0.1 that logs every byte it
// receives and answers status requests and issue commands with the 13-byte status frame
// (SOH STX, two-digit status, type, four-digit count, ETX EOT CR LF).
// Usage: PrinterStandIn.exe <port> <log file> [status code, default 00] [seconds to run, default 600]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PrinterStandIn
{
	static class Program
	{
		static string LogFile;
		static string Status = "00";

		static int Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.Error.WriteLine("usage: PrinterStandIn.exe <port> <log file> [status] [seconds]");
				return 2;
			}
			LogFile = args[1];
			if (args.Length > 2)
				Status = args[2];
			int seconds = (args.Length > 3) ? int.Parse(args[3]) : 600;
			new Thread(() => { Thread.Sleep(seconds * 1000); Environment.Exit(0); }) { IsBackground = true }.Start();

			TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
			listener.Start();
			Console.WriteLine("listening on 127.0.0.1:" + args[0]);
			while (true)
			{
				using (TcpClient client = listener.AcceptTcpClient())
				{
					Serve(client.GetStream());
				}
			}
		}

		// One connection: log what arrives, answer each complete command.
		static void Serve(NetworkStream stream)
		{
			StringBuilder pending = new StringBuilder();
			byte[] buf = new byte[4096];
			int n;
			try
			{
				while ((n = stream.Read(buf, 0, buf.Length)) > 0)
				{
					using (FileStream log = new FileStream(LogFile, FileMode.Append, FileAccess.Write))
						log.Write(buf, 0, n);
					for (int i = 0; i < n; i++)
						pending.Append((char)buf[i]);
					string command;
					while ((command = NextCommand(pending)) != null)
					{
						byte[] reply = Answer(command);
						if (reply != null)
							stream.Write(reply, 0, reply.Length);
					}
				}
			}
			catch (IOException)
			{
			}
		}

		// Takes the next framed command (ESC ... LF or { ... |}) off the front of pending; null when
		// no complete command is there yet.
		static string NextCommand(StringBuilder pending)
		{
			string s = pending.ToString();
			int esc = s.IndexOf('\x1b');
			int brace = s.IndexOf('{');
			int start = (esc >= 0 && (brace < 0 || esc < brace)) ? esc : brace;
			if (start < 0)
			{
				pending.Clear();
				return null;
			}
			string end = (s[start] == '{') ? "|}" : "\n";
			int stop = s.IndexOf(end, start + 1, StringComparison.Ordinal);
			if (stop < 0)
			{
				pending.Remove(0, start);
				return null;
			}
			pending.Remove(0, stop + end.Length);
			return s.Substring(start + 1, stop - start - 1);
		}

		// WS: status frame of type 1. XS;I,cccc,ddd + sensor, mode, speed, ribbon, rotation and the
		// status flag: when the flag is 1, a frame of type 2 with the issue count.
		static byte[] Answer(string command)
		{
			if (command == "WS")
				return Frame('1', "0000");
			if (command.StartsWith("XS;I,") && command.Length >= 19 && command[18] == '1')
				return Frame('2', command.Substring(5, 4));
			return null;
		}

		static byte[] Frame(char type, string count)
		{
			return Encoding.ASCII.GetBytes("\x01\x02" + Status + type + count + "\x03\x04\r\n");
		}
	}
}
