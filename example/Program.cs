using System;
using ZALDEFEN.BCP.Windows.Components;

namespace BCPExample
{
	/// <summary>
	/// BCPControl の使用例: BCPExample.exe ポート設定 機種 lfmファイル [iniファイル] [データファイル]
	/// </summary>
	static class Program
	{
		[STAThread]
		static int Main(string[] args)
		{
			// The exit code is 2 for bad arguments, 1 if any call failed, and 0 if all succeeded.
			if (args.Length < 3)
			{
				Console.WriteLine("usage: BCPExample.exe <port setting> <printer type> <lfm file> [ini file] [data file]");
				return 2;
			}
			long result;
			string status = "";
			// Using &= keeps running and reporting every step after a failure, and ok stays false
			// once any step fails.
			bool ok = true;
			// using disposes the control even when a call throws.
			using (BCPControl bcp = new BCPControl { PortSetting = args[0], Language = 1 })
			{
				ok &= Report(bcp, "OpenPort", bcp.OpenPort(out result), result, null);
				ok &= Report(bcp, "LoadLfmFile", bcp.LoadLfmFile(args[2], args[1], (args.Length > 3) ? args[3] : null, out result), result, null);
				ok &= Report(bcp, "SetObjectData 1", bcp.SetObjectData(1, "BCPControl example", out result), result, null);
				ok &= Report(bcp, "SetObjectDataEx CODE", bcp.SetObjectDataEx("CODE", "490123456789", out result), result, null);
				// status is passed by ref and reused by the later calls.
				ok &= Report(bcp, "Issue", bcp.Issue(1, 0, ref status, out result), result, status);
				ok &= Report(bcp, "GetStatus", bcp.GetStatus(ref status, out result), result, status);
				if (args.Length > 4)
				{
					int printed;
					ok &= Report(bcp, "AllIssue", bcp.AllIssue(args[4], 0, out printed, ref status, out result), result, status);
					Console.WriteLine("printed: " + printed);
				}
				ok &= Report(bcp, "ClosePort", bcp.ClosePort(out result), result, null);
			}
			return ok ? 0 : 1;
		}

		static bool Report(BCPControl bcp, string call, bool ok, long result, string status)
		{
			// The result code is printed in hexadecimal.
			Console.WriteLine("{0}: {1} (Result {2:X}{3})", call, ok ? "success" : "failure", result,
				string.IsNullOrEmpty(status) ? "" : ", status " + status);
			if (!ok)
			{
				string message = "";
				bcp.CheckIssueRetMsg(status, result, ref message);
				Console.WriteLine("  " + message);
			}
			return ok;
		}
	}
}
