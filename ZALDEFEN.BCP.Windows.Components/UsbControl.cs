using System;
using System.Runtime.InteropServices;

namespace ZALDEFEN.BCP.Windows.Components {
	/// <summary>
	/// Wraps one USB printer device, opened by its device name through Win32 for overlapped
	/// reads and writes; an operation that is still pending is waited for to its end.
	/// Open must succeed before Send or Receive.
	/// </summary>
	internal class UsbControl {

		public bool fOpen;
		int hDevice;
		IntPtr polDevice;

		/// ＜summary＞
		/// USBﾃﾞﾊﾞｲｽｵｰﾌﾟﾝ
		/// ＜/summary＞
		public bool Open(string DeviceName) {
			hDevice = Win32.CreateFile(DeviceName,
				Win32.FileDesiredAccess.GENERIC_READ | Win32.FileDesiredAccess.GENERIC_WRITE,
				0, 0, Win32.FileCreationDisposition.OPEN_EXISTING,
				Win32.FileFlagsAndAttributes.FILE_FLAG_OVERLAPPED | Win32.FileFlagsAndAttributes.FILE_ATTRIBUTE_NORMAL, 0);
			if (hDevice == -1) {
				return false;
			}
			// 送受信で共用する OVERLAPPED(0 で初期化、イベント無し)
			polDevice = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Win32.OVERLAPPED)));
			Marshal.StructureToPtr(new Win32.OVERLAPPED(), polDevice, false);
			fOpen = true;
			return true;
		}
		/// ＜summary＞
		/// ﾃﾞﾊﾞｲｽｸﾛｰｽﾞ
		/// ＜/summary＞
		public bool Close() {
			if (fOpen) {
				// fOpen is cleared only when Close succeeds.
				if (!Win32.CloseHandle(hDevice)) {
					return false;
				}
				Marshal.FreeHGlobal(polDevice);
				fOpen = false;
			}
			return true;
		}
		/// ＜summary＞
		/// データ送信
		/// SendData:送信データ(Byte配列)
		/// iTimeout:未使用(SerialControl と同じ)
		/// ＜/summary＞
		public bool Send(Byte[] SendData, int iOffset, int iLength, int iTimeout = 0) {
			if (!fOpen) return false;

			IntPtr buf = Marshal.AllocHGlobal(iLength);
			try {
				uint dwCount = 0;
				Marshal.Copy(SendData, iOffset, buf, iLength);
				if (!Win32.WriteFile(hDevice, buf, (uint)iLength, ref dwCount, polDevice) && !WaitPending(ref dwCount)) {
					return false;
				}
				return dwCount == iLength;
			} finally {
				Marshal.FreeHGlobal(buf);
			}
		}

		/// ＜summary＞
		/// データ受信(SerialControl.Receive と同じ決まり)
		/// iTimeout:受信完了待ち時間
		/// ＜/summary＞
		public byte[] Receive(int iTimeout, int RecSize = 4096, bool fAllDataRec = false) {
			if (!fOpen) return null;

			byte[] r = new byte[RecSize];
			IntPtr buf = Marshal.AllocHGlobal(RecSize);
			try {
				int iOffset = 0;
				long startTicks = System.DateTime.Now.Ticks;

				// Without fAllDataRec any bytes end the wait; with it exactly RecSize are gathered.
				// When time runs out first, null is returned.
				while ((System.DateTime.Now.Ticks - startTicks) / TimeSpan.TicksPerMillisecond < iTimeout) {
					uint dwCount = 0;
					if (!Win32.ReadFile(hDevice, buf, (uint)(RecSize - iOffset), ref dwCount, polDevice) && !WaitPending(ref dwCount)) {
						return null;
					}
					Marshal.Copy(buf, r, iOffset, (int)dwCount);
					iOffset += (int)dwCount;
					if (iOffset > 0 && (!fAllDataRec || iOffset >= RecSize)) {
						Array.Resize(ref r, iOffset);
						return r;
					}
					System.Threading.Thread.Sleep(10);
				}
				return null;
			} finally {
				Marshal.FreeHGlobal(buf);
			}
		}

		/// ＜summary＞
		/// 失敗した ReadFile/WriteFile が保留中なら完了を待つ
		/// ＜/summary＞
		bool WaitPending(ref uint dwCount) {
			return Marshal.GetLastWin32Error() == Win32.ERROR_IO_PENDING
				&& Win32.GetOverlappedResult(hDevice, polDevice, ref dwCount, true);
		}
	}
}
