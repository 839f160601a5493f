/*
 * Declares the kernel32 file, serial-port and overlapped I/O calls and the winspool spooler calls,
 * with the enums and structures they take. Handles are passed as int throughout; CreateFile
 * returns -1 on failure, which UsbControl.Open checks. Every import sets SetLastError, so
 * Marshal.GetLastWin32Error gives the error of the last call, as UsbControl.WaitPending compares
 * it with ERROR_IO_PENDING. Strings are marshalled as Ansi.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALDEFEN.BCP.Windows.Components
{
	/// <summary>
	/// kernel32 / winspool の宣言(ハンドルは int)
	/// </summary>
	internal class Win32
	{
		public const int ERROR_IO_INCOMPLETE = 996;
		/// <summary>
		/// A false return from ReadFile or WriteFile with this error means the overlapped operation
		/// has started and is still running. GetOverlappedResult with bWait true then blocks until
		/// it ends; with bWait false it reports ERROR_IO_INCOMPLETE while the operation is still
		/// running.
		/// </summary>
		public const int ERROR_IO_PENDING = 997;

		/// <summary>
		/// Access bits are combined: GENERIC_READ | GENERIC_WRITE = 0xC0000000.
		/// </summary>
		[Flags]
		public enum FileDesiredAccess : uint
		{
			GENERIC_READ = 0x80000000,
			GENERIC_WRITE = 0x40000000
		}

		public enum FileCreationDisposition : uint
		{
			CREATE_ALWAYS = 2,
			OPEN_EXISTING = 3,
			OPEN_ALWAYS = 4
		}

		[Flags]
		public enum FileFlagsAndAttributes : uint
		{
			FILE_ATTRIBUTE_NORMAL = 0x00000080,
			/// <summary>
			/// With FILE_FLAG_OVERLAPPED, ReadFile and WriteFile on the handle take an OVERLAPPED
			/// pointer and may return before they are done.
			/// </summary>
			FILE_FLAG_OVERLAPPED = 0x40000000
		}

		public enum FileMoveMethod : uint
		{
			/// <summary>
			/// SetFilePointer with FILE_END moves relative to the end of the file.
			/// </summary>
			FILE_END = 2
		}

		[Flags]
		public enum CommEventMask : uint
		{
			/// <summary>
			/// These bits are combined for SetCommMask and WaitCommEvent: EV_TXEMPTY | EV_ERR =
			/// 0x0084.
			/// </summary>
			EV_RXFLAG = 0x0002,
			EV_TXEMPTY = 0x0004,
			EV_CTS = 0x0008,
			EV_DSR = 0x0010,
			EV_ERR = 0x0080
		}

		[Flags]
		public enum CommPurgeFlags : uint
		{
			/// <summary>
			/// The ABORT bits end pending overlapped reads or writes, and the CLEAR bits discard
			/// buffered data; all four together make 0x000F.
			/// </summary>
			PURGE_TXABORT = 0x0001,
			PURGE_RXABORT = 0x0002,
			PURGE_TXCLEAR = 0x0004,
			PURGE_RXCLEAR = 0x0008
		}

		/// <summary>
		/// ComStruct はイベントハンドルを先頭から 16 バイト目に書く(hEvent は IntPtr 幅)
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct OVERLAPPED
		{
			/// <summary>
			/// Field order must match the native structure, because UsbControl passes a pointer to
			/// unmanaged memory holding it. Unmanaged memory is used because the system writes to
			/// the structure until the operation ends, and managed memory could move.
			/// </summary>
			public uint Internal;
			public uint InternalHigh;
			public uint Offset;
			public uint OffsetHigh;
			public IntPtr hEvent;
		}

		[StructLayout(LayoutKind.Sequential)]
		public class DCB
		{
			/// <summary>
			/// flags packs the native DCB bit fields into one uint, since C# has no bit fields.
			/// </summary>
			public uint DCBlength;
			public uint BaudRate;
			public uint flags;
			public ushort wReserved;
			public ushort XonLim;
			public ushort XoffLim;
			public byte ByteSize;
			public byte Parity;
			public byte StopBits;
			public byte XonChar;
			public byte XoffChar;
			public byte ErrorChar;
			public byte EofChar;
			public byte EvtChar;
			public ushort wReserved1;
		}

		[StructLayout(LayoutKind.Sequential)]
		public class COMSTAT
		{
			/// <summary>
			/// ClearCommError fills this in place ([In, Out]): cbInQue and cbOutQue are the byte
			/// counts waiting in the input and output queues.
			/// </summary>
			public uint flags;
			public uint cbInQue;
			public uint cbOutQue;
		}

		[StructLayout(LayoutKind.Sequential)]
		public class COMMTIMEOUTS
		{
			/// <summary>
			/// Times are in milliseconds. A total timeout is the multiplier times the byte count
			/// plus the constant: 10 and 100 for 50 bytes give 600 ms.
			/// </summary>
			public uint ReadIntervalTimeout;
			public uint ReadTotalTimeoutMultiplier;
			public uint ReadTotalTimeoutConstant;
			public uint WriteTotalTimeoutMultiplier;
			public uint WriteTotalTimeoutConstant;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public struct DOC_INFO_1
		{
			/// <summary>
			/// Passed by ref to StartDocPrinter with Level 1; the strings are marshalled as Ansi.
			/// </summary>
			public string pDocName;
			public string pOutputFile;
			public string pDatatype;
		}

		// kernel32
		[DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
		public static extern int CreateFile(string lpFileName, FileDesiredAccess dwDesiredAccess, uint dwShareMode,
			int lpSecurityAttributes, FileCreationDisposition dwCreationDisposition,
			FileFlagsAndAttributes dwFlagsAndAttributes, int hTemplateFile);

		/// <summary>
		/// On an overlapped handle the count may still be 0 when the call returns pending; the
		/// final count comes from GetOverlappedResult.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool ReadFile(int hFile, IntPtr lpBuffer, uint nNumberOfBytesToRead,
			ref uint lpNumberOfBytesRead, IntPtr lpOverlapped);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool WriteFile(int hFile, IntPtr lpBuffer, uint nNumberOfBytesToWrite,
			ref uint lpNumberOfBytesWritten, IntPtr lpOverlapped);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool CloseHandle(int hObject);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern uint SetFilePointer(int hFile, int lDistanceToMove, int lpDistanceToMoveHigh,
			FileMoveMethod dwMoveMethod);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool SetCommMask(int hFile, CommEventMask dwEvtMask);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool GetCommMask(int hFile, ref uint lpEvtMask);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool WaitCommEvent(int hFile, IntPtr lpEvtMask, IntPtr lpOverlapped);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool GetOverlappedResult(int hFile, IntPtr lpOverlapped,
			ref uint lpNumberOfBytesTransferred, bool bWait);

		/// <summary>
		/// The event handle comes back as int, and 0 means failure.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
		public static extern int CreateEvent(int lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool ResetEvent(int hEvent);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool PurgeComm(int hFile, CommPurgeFlags dwFlags);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool ClearCommError(int hFile, uint lpErrors, [In, Out] COMSTAT lpStat);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool GetCommModemStatus(int hFile, ref uint lpModemStat);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool SetupComm(int hFile, uint dwInQueue, uint dwOutQueue);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool SetCommTimeouts(int hFile, COMMTIMEOUTS lpCommTimeouts);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool GetCommState(int hFile, [In, Out] DCB lpDCB);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool SetCommState(int hFile, DCB lpDCB);

		/// <summary>
		/// Parses a mode string such as "baud=9600 parity=N data=8 stop=1" into the DCB, which
		/// SetCommState then applies to the port.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
		public static extern bool BuildCommDCB(string lpDef, [In, Out] DCB lpDCB);

		// winspool
		[DllImport("winspool.drv", CharSet = CharSet.Ansi, SetLastError = true)]
		public static extern bool OpenPrinter(string pPrinterName, ref int phPrinter, IntPtr pDefault);

		/// <summary>
		/// StartDocPrinter works on a handle from OpenPrinter; WritePrinter then writes bytes into
		/// that document.
		/// </summary>
		[DllImport("winspool.drv", CharSet = CharSet.Ansi, SetLastError = true)]
		public static extern bool StartDocPrinter(int hPrinter, int Level, ref DOC_INFO_1 pDocInfo);

		[DllImport("winspool.drv", SetLastError = true)]
		public static extern bool StartPagePrinter(int hPrinter);

		/// <summary>
		/// cbBuf bytes are taken from unmanaged memory at pBuf; pcWritten gives how many the
		/// spooler accepted, which can be fewer than cbBuf.
		/// </summary>
		[DllImport("winspool.drv", SetLastError = true)]
		public static extern bool WritePrinter(int hPrinter, IntPtr pBuf, int cbBuf, ref int pcWritten);

		[DllImport("winspool.drv", SetLastError = true)]
		public static extern bool EndDocPrinter(int hPrinter);

		[DllImport("winspool.drv", SetLastError = true)]
		public static extern bool ClosePrinter(int hPrinter);

		/// <summary>
		/// AbortPrinter deletes the open document instead of ending it as EndDocPrinter does.
		/// </summary>
		[DllImport("winspool.drv", SetLastError = true)]
		public static extern bool AbortPrinter(int hPrinter);
	}
}
