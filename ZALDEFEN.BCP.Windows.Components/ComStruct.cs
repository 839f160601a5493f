/*
 * Drives one device link chosen by DeviceNumber: a serial port with overlapped I/O, a spooler
 * printer job, a file, a TCP socket, a USB device or a Bluetooth serial port. Callers fill send
 * blocks with SetTransData or GetTransBlock, FlushSendBuffer queues them in pTransBlock, and a
 * worker thread started by the Connect method writes and removes them, lowering TransBlockCount.
 * The serial, socket, USB and Bluetooth workers also append received bytes to RecBuffer, where
 * CheckReceiveStatus cuts out status frames and queues them in m_ObList for the WaitReceiveStatus
 * and CheckRecStatus methods. Three lock objects guard these structures, and CloseDevice signals
 * the threads and waits briefly before closing the handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Threading;
using System.Drawing.Printing;
using System.Text.RegularExpressions;
using ZALDEFEN.CM.Net;

namespace ZALDEFEN.BCP.Windows.Components
{
	/// <summary>
	/// Owns six unmanaged blocks allocated in the constructor and one open link at a time.
	/// DeviceNumber, and iIssMode for scan mode, must be set before InitializeDevice. Dispose stops
	/// the worker threads and frees the memory.
	/// </summary>
	internal class ComStruct : IDisposable
	{
		/// <summary>
		/// Raised every 10 ms by the scan-mode receive watchers while m_ObList is non-empty. The
		/// watchers never remove the head item, so it keeps firing until a handler or a
		/// CheckRecStatus call takes the item off.
		/// </summary>
		public event BcpUnSyncMessageEventHandler BcpUnSyncMessage;
		/// <summary>
		/// Both events start signalled. mreSocketUnSync is reset and set by the scan-mode socket,
		/// USB and Bluetooth workers, and mreSocketSync by the synchronous socket worker: each
		/// resets its event at start and sets it in a finally block at exit, which lets ThreadJoin
		/// wait up to 100 ms for that exit.
		/// </summary>
		private ManualResetEvent mreSocketUnSync = new ManualResetEvent(true);
		private ManualResetEvent mreSocketSync = new ManualResetEvent(true);

		/// <summary>
		/// Upper bound in bytes for one send block. GetTransBlock rejects a larger request and
		/// opens a new block when the current one cannot take the request, and SetTransData splits
		/// data into pieces of this size.
		/// </summary>
		public int COMMANDSIZE = 2048;
		/// <summary>
		/// Selects the link in InitializeDevice and CloseDevice: 0 serial port, 1 printer driver, 2
		/// file, 3 TCP socket, 4 USB, 5 Bluetooth. After Clear it is -1 (none), and any value
		/// outside 0 to 5 fails InitializeDevice with ERR_OPENPORT.
		/// </summary>
		public int DeviceNumber = -1;
		public int iIssMode;
		/// <summary>
		/// Queue of filled send blocks. Index 0 is the block being written, and it leaves the queue
		/// only after its bytes are out. TransBlockCount is raised with each Add and lowered with
		/// each removal, and the wait methods read it to see sending progress.
		/// </summary>
		public System.Collections.ArrayList pTransBlock = new ArrayList();
		public bool TransFlag;
		public int TransBlockCount;
		/// <summary>
		/// Block being filled by GetTransBlock and not yet queued. It is null before the first
		/// request, after FlushSendBuffer and after TransClear.
		/// </summary>
		public TRANSBLOCK pCurrentBlock;
		/// <summary>
		/// Received bytes, one char per byte, kept until CheckReceiveStatus or
		/// GetAndRemoveReceiveBuffer cuts them out. RecDataLength counts bytes added and removed
		/// and sets how much the next read may ask for out of 4096.
		/// </summary>
		public string RecBuffer = "";
		public int RecDataLength;
		/// <summary>
		/// Link state shared with the worker threads: 0 fine, -1 I/O failure or no running worker,
		/// -2 send timeout or failed write, -4 wait timeout with blocks still queued, -7 link lines
		/// or device found inactive. Each WaitReceiveStatus call sets it back to 0 first.
		/// </summary>
		public int iStatus;
		/// <summary>
		/// Unmanaged 4-byte slot that WaitCommEvent fills with the events that ended the wait.
		/// SetComEvent and ComPollingReceiveProc read it after the wait completes.
		/// </summary>
		public IntPtr dwEventMask = IntPtr.Zero;
		/// <summary>
		/// Bit flags for the serial loop. Bit 1 means a WaitCommEvent is pending and bit 2 means an
		/// overlapped write is outstanding. Bits 4 and 8 are set from the modem status when
		/// RtsEnabled is 1: bit 4 stops writes and counts towards the send timeout, and bit 8 only
		/// holds writes back.
		/// </summary>
		public uint EventStatus;
		/// <summary>
		/// Progress counter for send and event timeouts. It is advanced by 10 per serial loop pass,
		/// or by 100 in WaitSendComplete, and zeroed on several paths, such as a write going
		/// pending or a timeout being reported.
		/// </summary>
		public uint SendTimeOutCount;
		/// <summary>
		/// The managed OVERLAPPED fields serve only for Marshal.SizeOf. Win32 gets the unmanaged
		/// copies behind polEvent, polRead and polWrite, which keep one address while overlapped
		/// I/O is pending and carry their event handles at byte offset 16.
		/// </summary>
		public Win32.OVERLAPPED olEvent;
		public IntPtr polEvent = IntPtr.Zero;
		public Win32.OVERLAPPED olRead;
		public IntPtr polRead = IntPtr.Zero;
		public Win32.OVERLAPPED olWrite;
		public IntPtr polWrite = IntPtr.Zero;
		public uint dwTimeOut = 0;
		/// <summary>
		/// When true, WriteCommData starts no writes. It is set through SetSleepThread.
		/// </summary>
		public bool ThreadSleep = false;
		/// <summary>
		/// Handle of the serial port, file or printer, stored as an int. 0 means none, and
		/// CloseDevice sets it back to 0 only when closing succeeds.
		/// </summary>
		public int hCom = 0;
		/// <summary>
		/// Queue of RecObject items (status frames and timeout or no-response markers), guarded by
		/// RecDataLock. Items are always read at index 0.
		/// </summary>
		protected ArrayList m_ObList = new ArrayList();
		protected System.Threading.Thread m_pThread = null;
		/// <summary>
		/// Run flags polled by the worker loops. ThreadStatus is for the main worker; the others
		/// are for the helper threads that each main worker starts and stops itself.
		/// </summary>
		protected bool ThreadStatus = true;
		protected bool ComReceiveWatchProc1_ThreadStatus = true;
		protected bool SocketReceiveWatchProc1_ThreadStatus = true;
		protected bool ComPollingReceiveProc_ThreadStatus = true;
		/// <summary>
		/// 5000-byte unmanaged buffers for the overlapped serial WriteFile and ReadFile. Reads ask
		/// for at most 4096 bytes, and blocks stay within COMMANDSIZE, which is 2048 by default.
		/// </summary>
		protected IntPtr bufSend = IntPtr.Zero;
		protected IntPtr bufRecv = IntPtr.Zero;
		/// <summary>
		/// Serialises calls on the socket, USB and Bluetooth objects between the worker thread and
		/// CloseDevice. The Connect methods also hold it while the device is opened.
		/// </summary>
		protected System.Threading.Mutex mtxSocket = new System.Threading.Mutex();
		/// <summary>
		/// A value of 1 turns on modem-line handling for the serial link: CTS and DSR events in the
		/// comm mask, line checks that set EventStatus bits 4 and 8, and different DCB flag bits.
		/// </summary>
		public int RtsEnabled = 1;
		/// <summary>
		/// Only values 11 to 14 switch on the 5-byte error frame parsing in CheckReceiveStatus.
		/// </summary>
		public int iPrinter;
		/// <summary>
		/// Set to BT_WAIT_COUNT after each Bluetooth send attempt and lowered by one per idle 10 ms
		/// pass in scan mode. CloseDevice first sleeps BTWaitCounter × 10 ms, so with the default
		/// 100 a close right after a send waits about one second.
		/// </summary>
		private int BTWaitCounter;
		public int BT_WAIT_COUNT = 100;

		/// <summary>
		/// Set after any successful write. When a printer driver job is closed with this still
		/// false, the job is aborted instead of just ended.
		/// </summary>
		protected bool bWritten = false;
		protected PrintDocument PriDoc = null;
		protected SocketCommunication sck = null;
		/// <summary>
		/// Set on the first socket, USB or Bluetooth failure so that only one timeout or
		/// no-response message is queued. While it is set, CheckDeviceActive reports -7 and the
		/// socket workers stop all I/O. Each socket, USB and Bluetooth Connect clears it.
		/// </summary>
		protected bool sckErrorReported = false;
		protected UsbControl usbDevice = null;
		protected SerialControl SerialDevice = null;
		private static string strUrlMatching = @"^(?<proto>\w+)://(?<host>[^:/]*):?(?<port>\d+)?";
		/// <summary>
		/// Port used when the port group is empty, since Convert.ToInt32 of an empty string throws
		/// FormatException.
		/// </summary>
		private static int nDefaultPort = 5555;
		protected bool flgDisposed = false;

		/// <summary>
		/// The unmanaged blocks are not zeroed here; the serial Connect methods clear the three
		/// overlapped blocks before use.
		/// </summary>
		public ComStruct()
		{
			polEvent = Marshal.AllocHGlobal(Marshal.SizeOf(olEvent));
			polRead = Marshal.AllocHGlobal(Marshal.SizeOf(olRead));
			polWrite = Marshal.AllocHGlobal(Marshal.SizeOf(olWrite));
			bufSend = Marshal.AllocHGlobal(5000);
			bufRecv = Marshal.AllocHGlobal(5000);
			// Four bytes hold the one DWORD event mask that WaitCommEvent writes.
			dwEventMask = Marshal.AllocHGlobal(4);
			// RecDataLock already exists at this point because field initialisers run before the
			// constructor body, even though the lock fields are declared at the end of the class.
			ListClear();
		}

		/// <summary>
		/// Dispose memory allocation內で指定したアロケータを使って割り当てられたメモリブロックを解放します
		/// </summary>
		public void Dispose()
		{
			// flgDisposed makes repeated calls do nothing, including the finalizer's call after an
			// explicit Dispose.
			if (!flgDisposed){
				flgDisposed = true;
				// The link and its threads are stopped before the buffers are freed, since the
				// workers use bufSend, bufRecv and the overlapped blocks. Clear writes into
				// dwEventMask, so it must also run before that block is freed.
				CloseDevice();
				Clear();

				Marshal.FreeHGlobal(dwEventMask);
				Marshal.FreeHGlobal(bufRecv);
				Marshal.FreeHGlobal(bufSend);
				Marshal.FreeHGlobal(polWrite);
				Marshal.FreeHGlobal(polRead);
				Marshal.FreeHGlobal(polEvent);
			}
		}

		~ComStruct()
		{
			Dispose();
		}

		/// <summary>
		/// Reserves CommandSize bytes at the end of the current block and returns that block; the
		/// caller copies into pBlock from index BlockSize and then adds CommandSize to BlockSize.
		/// Example with COMMANDSIZE 2048: a current BlockSize of 2000 and a request of 100 leave
		/// room of only 48, so the block is queued and a new one starts with a 100-byte pBlock.
		/// Returns null when the request exceeds COMMANDSIZE or no block can be had.
		/// </summary>
		public TRANSBLOCK GetTransBlock(int CommandSize)
		{
			// 指定したデータサイズがキューサイズより大きい場合データ終端
			if (COMMANDSIZE < CommandSize) {
				return null;
			}
			//キューを確保していない場合確保する
			if (null == pCurrentBlock){
				if (GetTransBuffer() == false) {
					return null;
				}
			}
			// キューにデータが入っている場合、データサイズに指定データサイズを加算してキューサイズを超える場合、新規データブロックを開く）
			int cbBlock = pCurrentBlock.BlockSize;
			// Room is measured from BlockSize, the bytes in use, not from the pBlock length, which
			// includes reserved space.
			if (COMMANDSIZE - cbBlock < CommandSize) {
				if (GetTransBuffer() == false) {
					return null;
				}
			}

			// キューの指定データサイズ分を拡張
			try {

				// The array grows to exactly BlockSize + CommandSize; raising BlockSize itself is
				// left to the caller.
				byte[] buf = new byte[ pCurrentBlock.BlockSize + CommandSize];
				if (pCurrentBlock.pBlock != null) {
					// 元のデータをコピーしてキューを拡張
					Array.Copy(pCurrentBlock.pBlock,buf,pCurrentBlock.BlockSize);
				}
				pCurrentBlock.pBlock = buf;
			}catch (Exception) {
				return null;
			}
			return pCurrentBlock;
		}

		/// <summary>
		/// Copies Data into send blocks, COMMANDSIZE bytes at the most in each, as the figures'
		/// data commands need; false when no block can be had.
		/// </summary>
		public bool SetTransData(byte[] Data)
		{
			// Example: 5000 bytes with COMMANDSIZE 2048 go in pieces of 2048, 2048 and 904, each
			// into the current block if it fits or else into a fresh one. Empty Data returns true
			// without making a block.
			for (int done = 0; done < Data.Length; ) {
				int size = Math.Min(COMMANDSIZE, Data.Length - done);
				TRANSBLOCK trans = GetTransBlock(size);
				if (trans == null) {
					return false;
				}
				// Copies into the space GetTransBlock just reserved, after the bytes already in
				// use.
				Array.Copy(Data, done, trans.pBlock, trans.BlockSize, size);
				trans.BlockSize += size;
				done += size;
			}
			return true;
		}

		/// <summary>
		/// Queues the current block, if there is one, at the tail of pTransBlock and makes a new
		/// empty block current. Returns false only when the new block cannot be created.
		/// </summary>
		public bool GetTransBuffer()
		{
			TRANSBLOCK pPrinterBlock;

			try {
				pPrinterBlock = new TRANSBLOCK();
				pPrinterBlock.BlockSize = 0;
			}catch (Exception) {
				return false;
			}
			lock (TransBlockLock) {
				//キューが存在する場合は、キューにキュー配列の最後に追加（非送信データブロック追加）
				if (pCurrentBlock != null) {
					// カレントのデータに何か入ってい
					if (pTransBlock.Count <= 0) {
						// When the queue was empty, the comm mask is set again with EV_TXEMPTY.
						// Changing the mask ends a pending WaitCommEvent, so the serial loop runs
						// SetComEvent and picks up the new block.
						pTransBlock.Add(pCurrentBlock);
						TransBlockCount++;
						if (RtsEnabled == 1) {
							Win32.SetCommMask(hCom, Win32.CommEventMask.EV_RXFLAG|Win32.CommEventMask.EV_TXEMPTY|Win32.CommEventMask.EV_CTS|Win32.CommEventMask.EV_DSR|Win32.CommEventMask.EV_ERR);
						}
						else {
							Win32.SetCommMask(hCom, Win32.CommEventMask.EV_RXFLAG|Win32.CommEventMask.EV_TXEMPTY|Win32.CommEventMask.EV_ERR);
						}
					}
					else {
						pTransBlock.Add(pCurrentBlock);
						TransBlockCount++;
					}
				}
				//作成したキューを設定
				pCurrentBlock = pPrinterBlock;
			}
			return true;
		}

		/// <summary>
		/// Parses the two characters at positions 2 and 3 of lpStat as a decimal number. 0, 2, 5,
		/// 40 and 41 give 0; any other number, or non-digit text, gives -1. Example: "xx05..."
		/// gives 0.
		/// </summary>
		public int CheckStatus(string lpStat, int iErrType)
		{
			int iReturn = 0;

			int nWord;
			try {
				nWord = Convert.ToInt32(lpStat.Substring(2,2));
			}catch	(FormatException) {
				return -1;
			}
			switch (nWord)
			{
				case 0:
				case 2:
				case 5:
				case 40:
				case 41:
                	iReturn = 0;
					break;
				default:
					iReturn = -1;
					break;
			}

			return iReturn;
		}

		/// <summary>
		/// Moves the current block into the send queue, returning true with nothing to do when
		/// there is no current block. For the driver and file links it refuses while iStatus is
		/// nonzero, so after a failed write nothing more is flushed until something resets iStatus,
		/// as each WaitReceiveStatus call does.
		/// </summary>
		public bool FlushSendBuffer()
		{
			if (DeviceNumber == 1 || DeviceNumber == 2) {
				if (iStatus != 0) {
					return false;
				}
			}
			if (pCurrentBlock == null) {
				return true;
			}
			lock (TransBlockLock) {
				// キューが未送信キューに追加されていない場合
				if (pTransBlock.Count <= 0) {
					pTransBlock.Add(pCurrentBlock);
					pCurrentBlock = null;
					TransBlockCount++;
					// Only the serial link re-arms the comm mask, which ends any pending
					// WaitCommEvent so the new block is written without waiting for another event.
					if (DeviceNumber == 0) {
						if (RtsEnabled == 1) {
							Win32.SetCommMask(hCom, Win32.CommEventMask.EV_RXFLAG|Win32.CommEventMask.EV_TXEMPTY|Win32.CommEventMask.EV_CTS|Win32.CommEventMask.EV_DSR|Win32.CommEventMask.EV_ERR);
						}
						else {
							Win32.SetCommMask(hCom, Win32.CommEventMask.EV_RXFLAG|Win32.CommEventMask.EV_TXEMPTY|Win32.CommEventMask.EV_ERR);
						}
					}
				}
				else {
					pTransBlock.Add(pCurrentBlock);
					pCurrentBlock = null;
					TransBlockCount++;
				}
			}
			return true;
		}

		public bool WaitReceiveStatus1()
		{
			return WaitReceiveStatus1(90000);
		}

		/// <summary>
		/// Waits for a reply. First it walks the queued replies: a head whose code is outside the
		/// accepted list, or is unreadable, returns true and stays queued, while accepted codes are
		/// dropped. Then it polls every 100 ms until the reply count changes while non-empty, which
		/// returns true. TimeOutCount is in milliseconds of polling and 0 means no limit. The
		/// default 90000 ends after about 90 s with iStatus -2, or -4 when blocks are still queued.
		/// </summary>
		public bool WaitReceiveStatus1(int TimeOutCount)
		{
			iStatus = 0;
		
			int timerTimeOutCount = 0;
			// With no running worker no replies can arrive, so the wait fails at once with -1.
			if (!CheckThreadStatus()) {
				iStatus = -1;
				return false;
			}
			int ObCountBack = 0;
			int ObCountNow = 0;
			if (0 < m_ObList.Count) {
				ObCountBack = m_ObList.Count;
				ObCountNow = ObCountBack;
				while (ObCountNow != 0) {
					if (CheckRecStatusEx() != 0) {
						return true;
					}

					DellRecData();
					ObCountNow = m_ObList.Count;
				}
				ObCountBack = m_ObList.Count;
				ObCountNow = ObCountBack;
			}
			// The timer starts over whenever TransBlockCount differs from the value taken at the
			// end of the previous pass.
			int NowTransBlockCount = TransBlockCount;
			while (true) {
				if (TimeOutCount != 0) {
					if (NowTransBlockCount != TransBlockCount) {
						timerTimeOutCount = 0;
					}
					NowTransBlockCount = TransBlockCount;
					if (timerTimeOutCount > TimeOutCount) {
						break;
					}
				}
				if (ObCountNow != ObCountBack) {
					break;
				}
				Thread.Sleep( 100 );
				// Links other than driver and file are checked every pass, so a dropped line, a
				// closed device or a reported socket error ends the wait early with iStatus -7, or
				// -1 when the modem status cannot be read.
				if( DeviceNumber != 1 && DeviceNumber != 2 ){
					if( !CheckDeviceActive() ){
						return false;
					}
				}
				// The count is only read while the list is non-empty, so a list emptied by another
				// thread is not seen as a change.
				if (0 < m_ObList.Count) {
					ObCountNow = m_ObList.Count;
				}
				if (TimeOutCount != 0) {
					NowTransBlockCount = TransBlockCount;
					timerTimeOutCount += 100;
				}
			}
			if (timerTimeOutCount > TimeOutCount) {
				iStatus = -2;
				if (NowTransBlockCount > 0) {
					iStatus = -4;
				}
				return false;
			}
			return true;
		}

		public bool WaitReceiveStatus2()
		{
			return WaitReceiveStatus2(90000);
		}

		/// <summary>
		/// Waits until every queued send block has left pTransBlock, polling every 100 ms. The
		/// timer restarts whenever TransBlockCount has changed since the previous pass, and a
		/// nonzero iStatus set by the worker ends the wait with false. Here a TimeOutCount of 0
		/// does not mean no limit: the loop does not run, and the call fails at once with -2.
		/// </summary>
		public bool WaitReceiveStatus2(int TimeOutCount)
		{
			int timerTimeOutCounter;
			int i;

			iStatus = 0;
			timerTimeOutCounter = 0;
			i = TransBlockCount;
			while (( 0 < pTransBlock.Count )
				&& (timerTimeOutCounter < TimeOutCount)) {
				if (i != TransBlockCount) {
					timerTimeOutCounter = 0;
				}
				i = TransBlockCount;
				if (iStatus != 0) {
					return false;
				}
				Thread.Sleep( 100 );
				timerTimeOutCounter = timerTimeOutCounter + 100;
			}
			if (TimeOutCount <= timerTimeOutCounter) {
				iStatus = -2;
				return false;
			}
			return true;
		}

		public bool WaitReceiveStatus3()
		{
			return WaitReceiveStatus3(90000);
		}

		/// <summary>
		/// Works like WaitReceiveStatus1 but waits for a reply whose code is RPTER_SENDING.
		/// CheckRecStatusEx3 gives the code for accepted codes and -1 for other codes or unreadable
		/// text, and either the target or -1 returns true with the item left queued. Every other
		/// accepted code is dropped, one per new arrival in the polling loop.
		/// </summary>
		public bool WaitReceiveStatus3(int TimeOutCount)
		{
			int ObCountBack;
			int ObCountNow;
			int i;
			int timerTimeOutCount=0;

			iStatus = 0;

			if (!CheckThreadStatus()) {
				iStatus = -1;
				return false;
			}
			ObCountBack = 0;
			ObCountNow = 0;
			i = 0;
			if (0 < m_ObList.Count) {
				ObCountBack = m_ObList.Count;
				ObCountNow = ObCountBack;
				while (ObCountNow != 0) {
					i = CheckRecStatusEx3();
					if( i == (int)enumRpterTrblReq.RPTER_SENDING || i == -1) {
						return true;
					}
                    DellRecData();
					ObCountNow = m_ObList.Count;
				}
				ObCountBack = m_ObList.Count;
				ObCountNow = ObCountBack;
			}
			int NowTransBlockCount = TransBlockCount;
			while (true) {
				if (TimeOutCount != 0) {
					if (NowTransBlockCount != TransBlockCount) {
						timerTimeOutCount = 0;
					}
					NowTransBlockCount = TransBlockCount;
					if (timerTimeOutCount > TimeOutCount) {
						break;
					}
				}
				// A new arrival is examined at once. When it is not the target it is removed and
				// the counts are taken again, so the next arrival is seen as another change.
				if (ObCountNow != ObCountBack) {
					i = CheckRecStatusEx3();
					if( i == (int)enumRpterTrblReq.RPTER_SENDING || i == -1) {
						break;
					}
					DellRecData();
					ObCountNow = m_ObList.Count;
					ObCountBack = ObCountNow;
				}
				Thread.Sleep( 100 );
				if( DeviceNumber != 1 && DeviceNumber != 2 ){
					if( !CheckDeviceActive() ){
						return false;
					}
				}
				if (0 < m_ObList.Count) {
					ObCountNow = m_ObList.Count;
				}
				if (TimeOutCount != 0) {
					NowTransBlockCount = TransBlockCount;
					timerTimeOutCount += 100;
				}
			}
			if (timerTimeOutCount > TimeOutCount) {
				iStatus = -2;
				return false;
			}
			return true;
		}

		public bool WaitReceiveStatus4()
		{
			return WaitReceiveStatus4(90000);
		}

		/// <summary>
		/// Same as WaitReceiveStatus3, except that the awaited code is RPTER_TRBLRECOVERYED.
		/// </summary>
		public bool WaitReceiveStatus4(int TimeOutCount)
		{
			int ObCountBack;
			int ObCountNow;
			int i;
			int timerTimeOutCount=0;

			iStatus = 0;

			if (!CheckThreadStatus()) {
				iStatus = -1;
				return false;
			}
			ObCountBack = 0;
			ObCountNow = 0;
			i = 0;
			if (0 < m_ObList.Count) {
				ObCountBack = m_ObList.Count;
				ObCountNow = ObCountBack;
				while (ObCountNow != 0) {
					i = CheckRecStatusEx3();
					if( i == (int)enumRpterTrblReq.RPTER_TRBLRECOVERYED || i == -1) {
						return true;
					}
					DellRecData();
					ObCountNow = m_ObList.Count;
				}
				ObCountBack = m_ObList.Count;
				ObCountNow = ObCountBack;
			}
			int NowTransBlockCount = TransBlockCount;
			while (true) {
				if (TimeOutCount != 0) {
					if (NowTransBlockCount != TransBlockCount) {
						timerTimeOutCount = 0;
					}
					NowTransBlockCount = TransBlockCount;
					if (timerTimeOutCount > TimeOutCount) {
						break;
					}
				}
				if (ObCountNow != ObCountBack) {
					i = CheckRecStatusEx3();
					if( i == (int)enumRpterTrblReq.RPTER_TRBLRECOVERYED || i == -1) {
						break;
					}
					DellRecData();
					ObCountNow = m_ObList.Count;
					ObCountBack = ObCountNow;
				}
				Thread.Sleep( 100 );
				if( DeviceNumber != 1 && DeviceNumber != 2 ){
					if( !CheckDeviceActive() ){
						return false;
					}
				}
				if (0 < m_ObList.Count) {
					ObCountNow = m_ObList.Count;
				}
				if (TimeOutCount != 0) {
					NowTransBlockCount = TransBlockCount;
					timerTimeOutCount += 100;
				}
			}
			if (timerTimeOutCount > TimeOutCount) {
				iStatus = -2;
				return false;
			}
			return true;
		}

		public bool WaitReceiveStatus5()
		{
			return WaitReceiveStatus5(90000);
		}

		/// <summary>
		/// Waits for any reply without reading it: a non-empty list returns true at once, otherwise
		/// it polls every 100 ms until an item arrives. TransBlockCount is compared once per pass
		/// here, so every change in it restarts the timer; a TimeOutCount of 0 means no limit.
		/// </summary>
		public bool WaitReceiveStatus5(int TimeOutCount)
		{
			int ObCountBack;
			int ObCountNow;
			int timerTimeOutCount = 0;

			iStatus = 0;

			if (!CheckThreadStatus()) {
				iStatus = -1;
				return false;
			}
			ObCountBack = 0;
			ObCountNow = 0;
			if (0 < m_ObList.Count) {
				return true;
			}
			// TransBlockCountはtransBlockに格納されているデータ数
			int NowTransBlockCount = TransBlockCount;
			while (true) {
				if (TimeOutCount != 0) {
					// データが減ってきているか
					if (NowTransBlockCount != TransBlockCount) {
						timerTimeOutCount = 0;
					}
					NowTransBlockCount = TransBlockCount;
					if (timerTimeOutCount > TimeOutCount) {
						break;
					}
				}
				if (ObCountNow != ObCountBack) {
					break;
				}
				Thread.Sleep( 100 );
				if (TimeOutCount != 0) {
					timerTimeOutCount += 100;
				}
				if( DeviceNumber != 1 && DeviceNumber != 2 ){
					if( !CheckDeviceActive() ){
						return false;
					}
				}
				if (0 < m_ObList.Count) {
					ObCountNow = m_ObList.Count;
				}
			}
			if (timerTimeOutCount > TimeOutCount) {
				iStatus = -2;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Resets the link state, checks that lpszParam starts with the prefix that DeviceNumber
		/// needs, and opens the link; an iIssMode of ns_ScanIssMode picks the unsynchronised serial
		/// and socket variants. Result gets ERR_PORTSETTING for a malformed parameter, and
		/// ERR_OPENPORT when opening fails or DeviceNumber is unknown.
		/// </summary>
		public bool InitializeDevice( string lpszParam, string UsbDeviceName, out long Result )
		{
			Result = 0;
			iStatus = 0;
			TransFlag = false;
			RecDataLength = 0;
			RecBuffer = "";
			SendTimeOutCount = 0;

		    //Port type check
		    if (string.IsNullOrEmpty(lpszParam)){
		        Result = (long)enumErrorCode.ERR_PORTSETTING;
		        return false;
		    }

		    string portName = "";
            string param = lpszParam;
            switch (DeviceNumber)
            {
                case 0:         //Com port
                {
                    // Example: "COM3:9600,n,8,1". The whole string goes to the Connect method,
                    // which needs the ':' at index 4 or later.
                    if (param.Length < 5) {
                        Result = (long)enumErrorCode.ERR_PORTSETTING;
                        return false;
                    }
                    portName = param.Substring(0,3);
                    if (portName != "COM") {
                        Result = (long)enumErrorCode.ERR_PORTSETTING;
                        return false;
                    }
                    if (iIssMode == (int)enumIssMode.ns_ScanIssMode) {
                        if (!ConnectUnSyncCom(lpszParam)) {
                            Result = (long)enumErrorCode.ERR_OPENPORT;
                            return false;
                        }
                    }
                    else {
                        if (!ConnectSyncCom(lpszParam)) {
                            Result = (long)enumErrorCode.ERR_OPENPORT;
                            return false;
                        }
                    }
                }
                    break;
                case 1:     //Driver
                {
                    if (param.Length < 5) {
                        Result = (long)enumErrorCode.ERR_PORTSETTING;
                        return false;
                    }
                    // "DRV:name" passes the text after the prefix as the printer name, and
                    // "FILE:path" below does the same with the file path.
                    portName = param.Substring(0,4);
                    if (portName != "DRV:") {
                        Result = (long)enumErrorCode.ERR_PORTSETTING;
                        return false;
                    }
                    portName = param.Substring(4, param.Length - 4);
                    if (!ConnectDrv(portName)) {
                        Result = (long)enumErrorCode.ERR_OPENPORT;
                        return false;
                    }
                }
                    break;
                case 2:     //file
                {
                    if (param.Length < 6) {
                        Result = (long)enumErrorCode.ERR_PORTSETTING;
                        return false;
                    }
                    portName = param.Substring(0,5);
                    if (portName != "FILE:") {
                        Result = (long)enumErrorCode.ERR_PORTSETTING;
                        return false;
                    }
                    portName = param.Substring(5, param.Length - 5);
                    if (!ConnectFile(portName)) {
                        Result = (long)enumErrorCode.ERR_OPENPORT;
                        return false;
                    }
                }
                    break;
                case 3://socket
                {
                    if (param.Length < 7) {
                        Result = (long)enumErrorCode.ERR_PORTSETTING;
                        return false;
                    }
                    portName = param.Substring(0,4);
                    if (portName != "TCP:") {
                        Result = (long)enumErrorCode.ERR_PORTSETTING;
                        return false;
                    }
                    if (iIssMode == (int)enumIssMode.ns_ScanIssMode) {
                        if (!ConnectUnSyncSocket(lpszParam)) {
                            Result = (long)enumErrorCode.ERR_OPENPORT;
                            return false;
                        }
                    }
                    else {
                        if (!ConnectSyncSocket(lpszParam)) {
                            Result = (long)enumErrorCode.ERR_OPENPORT;
                            return false;
                        }
                    }
                }
                    break;
                case 4://usb
                {
                    if (param.Length < 4) {
                        Result = (long)enumErrorCode.ERR_PORTSETTING;
                        return false;
                    }
                    portName = param.Substring(0,4);

                    if (portName != "USB:") {
                        Result = (long)enumErrorCode.ERR_PORTSETTING;
                        return false;
                    }
                    // The USB parameter is only checked for its prefix. The device is opened by
                    // UsbDeviceName, and a null name fails with ERR_OPENPORT.
                    usbDevice = new UsbControl();
                    if (UsbDeviceName == null || !ConnectUSBDevice(UsbDeviceName)) {
                        Result = (long)enumErrorCode.ERR_OPENPORT;
                        usbDevice = null;
                        return false;
                    }
                }
                    break;
                case 5://BT
                {
                    if (param.Length < 14) {
                        Result = (long)enumErrorCode.ERR_PORTSETTING;
                        return false;
                    }
                    // Example: "Bluetooth:COM7" opens COM7. A number outside 1 to 99 ends with
                    // ERR_PORTSETTING, and so does text that is not a number, through the catch.
                    portName = param.Substring(0,13);
                    if (portName != "Bluetooth:COM") {
                        Result = (long)enumErrorCode.ERR_PORTSETTING;
                        return false;
                    }
                    try {
                        int ComNumber = int.Parse(param.Substring(13));
                        if (ComNumber < 1 || ComNumber > 99) {
                            Result = (long)enumErrorCode.ERR_PORTSETTING;
                            return false;
                        }
                        SerialDevice = new SerialControl();
                        if (!ConnetBTDevice("COM" + ComNumber)) {
                            Result = (long)enumErrorCode.ERR_OPENPORT;
                            SerialDevice = null;
                            return false;
                        }
                    }catch (Exception) {
                        Result = (long)enumErrorCode.ERR_PORTSETTING;
                        return false;
                    }
                }
                    break;
                default: //Error
                {
                    Result = (long)enumErrorCode.ERR_OPENPORT;
                    return false;
                }
            }
            return true;
		}

		/// <summary>
		/// Resets buffers, queues and state for a new link. DeviceNumber goes to -1 and iIssMode to
		/// ns_IssMode, so both must be set again before InitializeDevice.
		/// </summary>
		public void Clear()
		{
			lock(RecBufferLock) {
				RecBuffer = "";
				RecDataLength = 0;
			}
			DeviceNumber = -1;
			iIssMode = (int)enumIssMode.ns_IssMode;
			lock(TransBlockLock) {
				if (pCurrentBlock != null) {
					pCurrentBlock = null;
				}
				pTransBlock.Clear();
				TransFlag = false;
				TransBlockCount = 0;
			}
			iStatus = 0;
			EventStatus = 0;
			Marshal.WriteInt32(dwEventMask, 0);
			SendTimeOutCount = 0;
			dwTimeOut = 0;
		}

		/// <summary>
		/// Opens the file for writing and starts FileWatchProc1 to write queued blocks. A
		/// BarSet.FileOption of 0 truncates the file; any other value keeps it and moves to the
		/// end, so new data is appended.
		/// </summary>
		private bool ConnectFile(string lpszParam)
		{
			if ((hCom = Win32.CreateFile(lpszParam,
						Win32.FileDesiredAccess.GENERIC_READ | Win32.FileDesiredAccess.GENERIC_WRITE,
						0, 0,
						(BarSet.FileOption == 0) ? Win32.FileCreationDisposition.CREATE_ALWAYS
												:Win32.FileCreationDisposition.OPEN_ALWAYS,
						Win32.FileFlagsAndAttributes.FILE_ATTRIBUTE_NORMAL, 0)) == -1) {
				iStatus = -1;
				return false;
			}
			if (BarSet.FileOption != 0) {
				Win32.SetFilePointer(hCom,0,0,Win32.FileMoveMethod.FILE_END);
			}
			try {
				m_pThread = new System.Threading.Thread(new System.Threading.ThreadStart(FileWatchProc1));
				SetStartStatus();
				m_pThread.Start();
			} catch (Exception ) {
				Win32.CloseHandle(hCom);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Checks the queue every 10 ms and writes everything queued. A failed write sets iStatus
		/// -2, which makes FlushSendBuffer refuse further flushes, and the failed block stays at
		/// the head to be tried on the next pass.
		/// </summary>
		protected void FileWatchProc1()
		{
			while (CheckThreadStatus()) {
				Thread.Sleep(10);
				lock( TransBlockLock ) {
					if (pTransBlock.Count <= 0) {
						continue;
					}
				}
				if (!WriteFileData()) {
					iStatus = -2;
				}
			}
		}

		/// <summary>
		/// Writes queued blocks in order with blocking WriteFile, removing each one only after it
		/// is written. TransBlockLock is held for the whole drain, so callers queuing new blocks
		/// wait until it ends.
		/// </summary>
		public bool WriteFileData()
		{
			TRANSBLOCK pPrinterBlock;
			uint dwCount = 0;

			lock( TransBlockLock ) {
				while (0 < pTransBlock.Count) {
					pPrinterBlock = (TRANSBLOCK)pTransBlock[0];

					// Marshal.SizeOf of a byte is 1, so the copy takes exactly BlockSize bytes.
					IntPtr pDest = Marshal.AllocHGlobal( Marshal.SizeOf( pPrinterBlock.pBlock[0]) * pPrinterBlock.BlockSize);
					Marshal.Copy( pPrinterBlock.pBlock, 0, pDest, pPrinterBlock.BlockSize );

					if (!Win32.WriteFile(hCom,pDest,(uint)pPrinterBlock.BlockSize,ref dwCount,IntPtr.Zero)) {
						Marshal.FreeHGlobal(pDest);
						return false;
					}
					Marshal.FreeHGlobal(pDest);
					pTransBlock.RemoveAt(0);
					TransBlockCount = TransBlockCount - 1;
				}
			}
			return true;
		}

		/// <summary>
		/// Clears ThreadStatus, waits briefly for the worker through ThreadJoin, drops queued sends
		/// and replies, then closes the link by DeviceNumber. Returns false only when closing the
		/// printer or the handle fails, and hCom is then left as it was.
		/// </summary>
		public bool CloseDevice()
		{
		    //Port Type
		    SetEndStatus();
			ThreadJoin();
			ListClear();
			RecBuffer = "";
			TransClear();

			// Bluetooth: a recent send gets up to BTWaitCounter × 10 ms before the port is closed.
			if( DeviceNumber == 5 ){
				if( BTWaitCounter>0 ){
					Thread.Sleep( BTWaitCounter*10 );
				}
			}
			// Clearing the serial mask ends any pending WaitCommEvent. The lists, receive buffer
			// and queue are then cleared a second time.
			if( DeviceNumber == 0 ){
				Win32.SetCommMask( hCom, 0 );
			}
			ListClear();
			RecBuffer = "";
			TransClear();

		    switch (DeviceNumber)
		    {
		        case 1: //Driver
		        {
		            // A job with nothing written is aborted; the job is then ended and the printer
		            // handle closed.
		            if (!bWritten) {
		                Win32.AbortPrinter(hCom);
		            }

		            Win32.EndDocPrinter(hCom);
		            if (hCom != 0) {
		                if (Win32.ClosePrinter(hCom)) {
		                    hCom = 0;
		                }
		                else {
		                    return false;
		                }
		            }
		        }
		            return true;
		        case 3: //Socket
                {
                    try
                    {
                        // The mutex wait is bounded to 100 ms and its result is not checked, so a
                        // worker busy in a device call delays the close by at most that long.
                        // Errors from the close are swallowed.
                        mtxSocket.WaitOne(100, false);
                        if (sck != null) {
                            sck.Close();
                            sck.Dispose();
                            sck = null;
                        }
                        mtxSocket.ReleaseMutex();
                    } catch (Exception) {
                    }
                    return true;
                }
		        case 4: //USB
		            {
		                try {
		                    mtxSocket.WaitOne(100, false);
		                    if (usbDevice != null) {
		                        usbDevice.Close();
		                    }
		                    usbDevice = null;
		                    mtxSocket.ReleaseMutex();
		                } catch (Exception) {
		                }
		                return true;
		            }
		        case 5://BT
		            try {
		                mtxSocket.WaitOne(100, false);
		                if (SerialDevice != null) {
		                    SerialDevice.Close();
		                }
		                SerialDevice = null;
		                mtxSocket.ReleaseMutex();
		                Thread.Sleep(500);
		            }catch (Exception) {
		            }
		            return true;
		        case 0: //Com port
		        {
		            // Serial: aborts and clears both directions, then continues to CloseHandle, as
		            // the file link does.
		            Win32.PurgeComm(hCom, Win32.CommPurgeFlags.PURGE_TXABORT|Win32.CommPurgeFlags.PURGE_RXABORT|
		                Win32.CommPurgeFlags.PURGE_TXCLEAR|Win32.CommPurgeFlags.PURGE_RXCLEAR);
		        }
		            break;
		    }
		            if (hCom != 0) {
						if (Win32.CloseHandle(hCom)) {
							hCom = 0;
						}
						else {
							return false;
						}
					}
			return true;
		}

		/// <summary>
		/// Opens the printer and starts a RAW document and page, undoing the finished steps in
		/// reverse order on each failure. DrvWatchProc1 then writes queued blocks with
		/// WritePrinter.
		/// </summary>
		private bool ConnectDrv(string lpszParam)
		{
			bWritten = false;
			if (false == Win32.OpenPrinter(lpszParam, ref hCom, IntPtr.Zero)) {
				return false;
			}
			Win32.DOC_INFO_1 di = new Win32.DOC_INFO_1();
			di.pDocName = "BCP Print For .NET";
			di.pDatatype = "RAW";
			if (Win32.StartDocPrinter(hCom, 1, ref di) == false) {
				Win32.ClosePrinter(hCom);
				return false;
			}
			if (Win32.StartPagePrinter(hCom) == false) {
				Win32.EndDocPrinter(hCom);
				Win32.ClosePrinter(hCom);
				return false;
			}
			/* WritePrinterスレッド生成 */
			try {
				m_pThread = new System.Threading.Thread(new ThreadStart(DrvWatchProc1));
				SetStartStatus();
				m_pThread.Start();
			} catch (Exception ) {
				Win32.EndDocPrinter(hCom);
				Win32.ClosePrinter(hCom);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Same polling and error handling as FileWatchProc1, using WriteDrvData.
		/// </summary>
		protected void DrvWatchProc1()
		{
			while (CheckThreadStatus()) {
				Thread.Sleep(10);
				lock( TransBlockLock ) {
					if (pTransBlock.Count <= 0) {
						continue;
					}
				}
				if( WriteDrvData() == false ) {
					iStatus = -2;
				}

			}
		}

		/// <summary>
		/// Sends queued blocks with WritePrinter under TransBlockLock, in order, removing each one
		/// only after success. bWritten records that the job has received data.
		/// </summary>
		private bool WriteDrvData()
		{
			TRANSBLOCK pPrinterBlock;
			int dwCount = 0;

			lock( TransBlockLock ) {
				while (0 < pTransBlock.Count) {
					pPrinterBlock = (TRANSBLOCK)pTransBlock[0];

					IntPtr pDest = Marshal.AllocHGlobal( Marshal.SizeOf( pPrinterBlock.pBlock[0]) * pPrinterBlock.BlockSize);
					Marshal.Copy( pPrinterBlock.pBlock, 0, pDest, pPrinterBlock.BlockSize );

					if (!Win32.WritePrinter(hCom,pDest,pPrinterBlock.BlockSize,ref dwCount)) {
						Marshal.FreeHGlobal(pDest);
						return false;
					}
					bWritten = true;
					Marshal.FreeHGlobal(pDest);

					pTransBlock.RemoveAt(0);
					TransBlockCount = TransBlockCount - 1;
				}
			}
			return true;
		}

		/// <summary>
		/// ThreadStatus is one plain flag, read by every main worker loop and by
		/// CheckReceiveStatus; a Connect after CloseDevice sets it again.
		/// </summary>
		protected void SetEndStatus()
		{
			ThreadStatus = false;
		}

		protected void SetStartStatus()
		{
			ThreadStatus = true;
		}

		protected bool CheckThreadStatus()
		{
			return ThreadStatus;
		}

		protected void SetSleep(bool bSleep)
		{
			ThreadSleep = bSleep;
		}

		/// <summary>
		/// Drops every queued reply under RecDataLock.
		/// </summary>
		public void ListClear()
		{
			lock (RecDataLock) {
				m_ObList.Clear();
			}
		}

		/// <summary>
		/// Opens and configures a serial port for synchronous mode. Example "COM3:9600,n,8,1": the
		/// port part becomes \\.\COM3, the Win32 device path that also works for port numbers above
		/// 9, and "9600,n,8,1" goes to BuildCommDCB. Text after a '/' is dropped and sets
		/// iNoXonXoff.
		/// </summary>
		private bool ConnectSyncCom(string lpszParam)
		{
			string szPortTmp, szCmdTmp;
			Win32.COMMTIMEOUTS ct = new Win32.COMMTIMEOUTS();
			uint dwErrors = 0;
			Win32.COMSTAT ComStat = new Win32.COMSTAT();
			uint iNoXonXoff = 0;
			int nPos;

			// A ':' before index 4, or no ':' at all, fails.
			nPos = lpszParam.IndexOf(':');
			if (nPos < 4) {
				return false;
			}
			szPortTmp = lpszParam.Substring(0,nPos);
			szCmdTmp = lpszParam.Substring(nPos +1);
			szPortTmp = String.Format(@"\\.\{0:s}",szPortTmp);

			nPos = szCmdTmp.IndexOf('/');
			if (nPos > 0) {
				iNoXonXoff = 1;
				szCmdTmp = szCmdTmp.Substring(0,nPos);
			}
			if ((hCom = Win32.CreateFile(szPortTmp,
							Win32.FileDesiredAccess.GENERIC_READ | Win32.FileDesiredAccess.GENERIC_WRITE,
							0, 0, Win32.FileCreationDisposition.OPEN_EXISTING,
							Win32.FileFlagsAndAttributes.FILE_FLAG_OVERLAPPED | Win32.FileFlagsAndAttributes.FILE_ATTRIBUTE_NORMAL,
							0)) == -1 ) {
				hCom = 0;
				return false;
			}

			// Clears errors, stops events and purges both directions before configuring, so
			// nothing already buffered is read.
			Win32.ClearCommError(hCom, dwErrors, ComStat);
			Win32.SetCommMask( hCom, 0 );
			Win32.SetupComm( hCom, 2048, 2048 );
			Win32.PurgeComm( hCom, Win32.CommPurgeFlags.PURGE_TXABORT | Win32.CommPurgeFlags.PURGE_RXABORT |
				Win32.CommPurgeFlags.PURGE_TXCLEAR | Win32.CommPurgeFlags.PURGE_RXCLEAR);

			// ReadIntervalTimeout at its maximum with zero totals makes ReadFile return at once
			// with whatever is buffered, so ReadCommData does not wait for more data. Each write
			// may take up to 1000 ms.
			ct.ReadIntervalTimeout = uint.MaxValue;
			ct.ReadTotalTimeoutMultiplier = 0;
			ct.ReadTotalTimeoutConstant = 0;
			ct.WriteTotalTimeoutMultiplier = 0;
			ct.WriteTotalTimeoutConstant = 1000;

			Win32.SetCommTimeouts(hCom, ct);
			// Zeroes all three overlapped blocks using the size of olEvent for each, which holds
			// because all three are the same struct type.
			for (int i = 0; i<Marshal.SizeOf(olEvent) ; i++) {
				Marshal.WriteByte(polEvent,i,0);
				Marshal.WriteByte(polRead,i,0);
				Marshal.WriteByte(polWrite,i,0);
			}

			Win32.DCB dcb = new Win32.DCB();
			dcb.DCBlength = (uint)Marshal.SizeOf( dcb );
			// BuildCommDCB overlays the settings string on the port's current state; a string it
			// cannot parse closes the port.
			Win32.GetCommState(hCom, dcb);

			if (Win32.BuildCommDCB(szCmdTmp, dcb) != true) {
				Win32.CloseHandle(hCom);
				hCom = 0;
				return false;
			}

			// The flags word is then set from fixed masks: 0xA00 is cleared, a base is chosen by
			// the '/' option and RtsEnabled, the 0x3000 field is forced to 0x1000, and the 0x30
			// field is set to 0x20 with RtsEnabled or 0x10 without. The 0x3000 step is the only
			// configuration difference from ConnectUnSyncCom.
			dcb.flags &= ~(uint)0xA00;

			if (iNoXonXoff == 1) {
				if (RtsEnabled == 1) {
					dcb.flags |= 0x0F;
				}
				else {
					dcb.flags |= 0x03;
				}
			} else if (RtsEnabled == 1) {
				dcb.flags |= 0x10F;
			} else {
				dcb.flags |= 0x103;
			}

			dcb.XonLim = dcb.XoffLim = 100;

			dcb.flags &= ~(uint)0x3000;
			dcb.flags |= 0x1000;

			if (RtsEnabled == 1) {
				dcb.flags &= ~(uint)0x30;
				dcb.flags |= 0x20;
			} else {
				dcb.flags &= ~(uint)0x30;
				dcb.flags |= 0x10;
			}

			// Character 10, line feed, is the event character. With EV_RXFLAG in the mask, a
			// WaitCommEvent ends when it arrives, and it is the last byte of the status frames
			// that CheckReceiveStatus accepts.
			dcb.EvtChar = 10;
			if (!Win32.SetCommState(hCom, dcb)) {
				dwErrors = (uint)Marshal.GetLastWin32Error();
				Win32.CloseHandle(hCom);
				hCom = 0;
				return false;
			}

			Win32.ClearCommError(hCom, dwErrors, ComStat);

			// The first mask leaves out EV_TXEMPTY and EV_ERR; they are added when blocks are
			// queued or a write completes.
			if (RtsEnabled == 1) {
				Win32.SetCommMask( hCom, Win32.CommEventMask.EV_CTS | Win32.CommEventMask.EV_DSR|Win32.CommEventMask.EV_RXFLAG);
			} else {
				Win32.SetCommMask( hCom, Win32.CommEventMask.EV_RXFLAG);
			}
			/* com thread */
			try {
				m_pThread = new System.Threading.Thread(new ThreadStart(ComSyncWatchProc1));
				SetStartStatus();
				m_pThread.Start();
			} catch (Exception) {
				Win32.CloseHandle(hCom);
				hCom = 0;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Serial worker for synchronous mode. It starts ComPollingReceiveProc, creates
		/// manual-reset events in the three overlapped blocks and checks the modem lines. Every 10
		/// ms it then finishes writes (CheckSendComplete), checks the wait (CheckComEvent), and
		/// reads, writes and re-arms (SetComEvent). On exit it lets an outstanding write finish,
		/// stops the poller and closes the events.
		/// </summary>
		protected void ComSyncWatchProc1()
		{
			System.Threading.Thread pPollingReceiveThread;

			/* comポーリングチェック開始 */
			try {
				ComPollingReceiveProc_ThreadStatus = true;
				pPollingReceiveThread = new System.Threading.Thread(new ThreadStart(ComPollingReceiveProc));
				pPollingReceiveThread.Start();
			} catch (Exception ) {
				return;
			}
			EventStatus = 0;
			Marshal.WriteInt32(dwEventMask,0);
			Marshal.WriteIntPtr(polWrite,16,new IntPtr(Win32.CreateEvent(0, true, false, null)));
			Marshal.WriteIntPtr(polRead,16,new IntPtr(Win32.CreateEvent(0, true, false, null)));
			Marshal.WriteIntPtr(polEvent,16,new IntPtr(Win32.CreateEvent(0, true, false, null)));
			// A failed modem status read ends the worker before the loop, stopping the poller and
			// closing the events; iStatus is left at -1.
			if (!CheckLineStatus()) {
				ComPollingReceiveProc_ThreadStatus = false;
				pPollingReceiveThread.Join(100);
				Win32.CloseHandle(Marshal.ReadIntPtr(polEvent,16).ToInt32());
				Win32.CloseHandle(Marshal.ReadIntPtr(polRead,16).ToInt32());
				Win32.CloseHandle(Marshal.ReadIntPtr(polWrite,16).ToInt32());
				return;
			}
			// Input is purged twice, 300 ms apart, dropping bytes that arrive right after the port
			// opens.
			Win32.PurgeComm( hCom, Win32.CommPurgeFlags.PURGE_RXABORT | Win32.CommPurgeFlags.PURGE_RXCLEAR );
			Thread.Sleep(300);

			Win32.PurgeComm( hCom, Win32.CommPurgeFlags.PURGE_RXABORT | Win32.CommPurgeFlags.PURGE_RXCLEAR );
			while (CheckThreadStatus()) {
				CheckSendComplete();
				CheckComEvent();
				// After a failed SetComEvent, EventStatus and the mask are cleared and input is
				// purged, so the next pass issues a fresh wait with no outstanding write assumed.
				if (!SetComEvent()) {
					EventStatus = 0;
					Marshal.WriteInt32(dwEventMask,0);
					Win32.PurgeComm( hCom, Win32.CommPurgeFlags.PURGE_RXABORT | Win32.CommPurgeFlags.PURGE_RXCLEAR );
				}
				Thread.Sleep(10);
			}
			WaitSendComplete();
			/* comポーリングチェック停止 */
			ComPollingReceiveProc_ThreadStatus = false;
			pPollingReceiveThread.Join(100);
			Win32.CloseHandle(Marshal.ReadIntPtr(polEvent,16).ToInt32());
			Win32.CloseHandle(Marshal.ReadIntPtr(polRead,16).ToInt32());
			Win32.CloseHandle(Marshal.ReadIntPtr(polWrite,16).ToInt32());
		}

		/// <summary>
		/// Same parsing and setup as ConnectSyncCom without the 0x3000 flag step; it starts
		/// ComUnSyncWatchProc1 for scan mode.
		/// </summary>
		private bool ConnectUnSyncCom(string lpszParam)
		{
			string szPortTmp, szCmdTmp;
			Win32.COMMTIMEOUTS ct = new Win32.COMMTIMEOUTS();
			uint dwErrors = 0;
			Win32.COMSTAT ComStat = new Win32.COMSTAT();
			uint iNoXonXoff = 0;
			int nPos;

		    nPos = lpszParam.IndexOf(':');
			if (nPos < 4) {
				return false;
			}
			szPortTmp = lpszParam.Substring(0,nPos);
			szCmdTmp = lpszParam.Substring(nPos +1);
			szPortTmp = String.Format(@"\\.\{0:s}",szPortTmp);

			nPos = szCmdTmp.IndexOf('/');
			if (nPos > 0) {
				iNoXonXoff = 1;
				szCmdTmp = szCmdTmp.Substring(0,nPos);
			}
			if ((hCom = Win32.CreateFile(szPortTmp,
						Win32.FileDesiredAccess.GENERIC_READ | Win32.FileDesiredAccess.GENERIC_WRITE,
						0, 0, Win32.FileCreationDisposition.OPEN_EXISTING,
						Win32.FileFlagsAndAttributes.FILE_FLAG_OVERLAPPED | Win32.FileFlagsAndAttributes.FILE_ATTRIBUTE_NORMAL,
							0)) == -1 ) {
				hCom = 0;
				return false;
			}

			Win32.ClearCommError(hCom, dwErrors, ComStat);
			Win32.SetCommMask( hCom, 0 );
			Win32.SetupComm( hCom, 2048, 2048 );
			Win32.PurgeComm( hCom, Win32.CommPurgeFlags.PURGE_TXABORT | Win32.CommPurgeFlags.PURGE_RXABORT |
				Win32.CommPurgeFlags.PURGE_TXCLEAR | Win32.CommPurgeFlags.PURGE_RXCLEAR);

			ct.ReadIntervalTimeout = uint.MaxValue;
			ct.ReadTotalTimeoutMultiplier = 0;
			ct.ReadTotalTimeoutConstant = 0;
			ct.WriteTotalTimeoutMultiplier = 0;
			ct.WriteTotalTimeoutConstant = 1000;

			Win32.SetCommTimeouts(hCom, ct);

			for (int i = 0; i<Marshal.SizeOf(olEvent) ; i++) {
				Marshal.WriteByte(polEvent,i,0);
				Marshal.WriteByte(polRead,i,0);
				Marshal.WriteByte(polWrite,i,0);
			}
			Win32.DCB dcb = new Win32.DCB();
			dcb.DCBlength = (uint)Marshal.SizeOf( dcb );
			Win32.GetCommState(hCom, dcb);

			if (Win32.BuildCommDCB(szCmdTmp, dcb) != true) {
				Win32.CloseHandle(hCom);
				hCom = 0;
				return false;
			}

			dcb.flags &= ~(uint)0xA00;

			if (iNoXonXoff == 1) {
				if (RtsEnabled == 1) {
					dcb.flags |= 0x0F;
				}
				else {
					dcb.flags |= 0x03;
				}
			} else if (RtsEnabled == 1) {
				dcb.flags |= 0x10F;
			} else {
				dcb.flags |= 0x103;
			}

			dcb.XonLim = dcb.XoffLim = 100;

			if (RtsEnabled == 1) {
				dcb.flags &= ~(uint)0x30;
				dcb.flags |= 0x20;
			} else {
				dcb.flags &= ~(uint)0x30;
				dcb.flags |= 0x10;
			}

			dcb.EvtChar = 10;
			if (!Win32.SetCommState(hCom, dcb)) {
				dwErrors = (uint)Marshal.GetLastWin32Error();
				Win32.CloseHandle(hCom);
				hCom = 0;
				return false;
			}

			Win32.ClearCommError(hCom, dwErrors, ComStat);

			if (RtsEnabled == 1) {
				Win32.SetCommMask( hCom, Win32.CommEventMask.EV_CTS | Win32.CommEventMask.EV_DSR|Win32.CommEventMask.EV_RXFLAG);
			} else {
				Win32.SetCommMask( hCom, Win32.CommEventMask.EV_RXFLAG);
			}
			/* com thread */
			try {
				m_pThread = new System.Threading.Thread(new ThreadStart(ComUnSyncWatchProc1));
				SetStartStatus();
				m_pThread.Start();
			} catch (Exception) {
				Win32.CloseHandle(hCom);
				hCom = 0;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Scan-mode serial worker. Besides the poller it starts ComReceiveWatchProc1, which raises
		/// BcpUnSyncMessage for queued replies. Its loop turns timeouts and dead lines into queued
		/// messages instead of failing.
		/// </summary>
		protected void ComUnSyncWatchProc1()
		{
			System.Threading.Thread pPollingReceiveThread, pReceiveThread;
			uint EventStatusPoll;
			int sL = 0;
			int breakFlag = 0;
			int breakFlag2 = 1;

			/* com受信用ウォッチスレッド生成 */
			try {
				ComReceiveWatchProc1_ThreadStatus = true;
				pReceiveThread = new System.Threading.Thread(new System.Threading.ThreadStart(ComReceiveWatchProc1));
				pReceiveThread.Start();
			} catch (Exception ) {
				return;
			}

			/* comポーリングチェック開始 */
			try {
				ComPollingReceiveProc_ThreadStatus = true;
				pPollingReceiveThread = new System.Threading.Thread(new ThreadStart(ComPollingReceiveProc));
				pPollingReceiveThread.Start();
			} catch (Exception ) {
				ComReceiveWatchProc1_ThreadStatus = false;
				pReceiveThread.Join();
				return;
			}
			EventStatus = 0;
			Marshal.WriteInt32(dwEventMask,0);
			Marshal.WriteIntPtr(polWrite,16,new IntPtr(Win32.CreateEvent(0, true, false, null)));
			Marshal.WriteIntPtr(polRead,16,new IntPtr(Win32.CreateEvent(0, true, false, null)));
			Marshal.WriteIntPtr(polEvent,16,new IntPtr(Win32.CreateEvent(0, true, false, null)));
			if (!CheckLineStatus()) {
				ComPollingReceiveProc_ThreadStatus = false;
				pPollingReceiveThread.Join();
				ComReceiveWatchProc1_ThreadStatus = false;
				pReceiveThread.Join();
				Win32.CloseHandle(Marshal.ReadIntPtr(polEvent,16).ToInt32());
				Win32.CloseHandle(Marshal.ReadIntPtr(polRead,16).ToInt32());
				Win32.CloseHandle(Marshal.ReadIntPtr(polWrite,16).ToInt32());
				return;
			}

			Win32.PurgeComm( hCom, Win32.CommPurgeFlags.PURGE_RXABORT | Win32.CommPurgeFlags.PURGE_RXCLEAR );
			Thread.Sleep(300);
			Win32.PurgeComm( hCom, Win32.CommPurgeFlags.PURGE_RXABORT | Win32.CommPurgeFlags.PURGE_RXCLEAR );
			while (CheckThreadStatus()) {
				// Tracks bits 4 and 8 from one pass to the next. When both are set on two passes
				// in a row and breakFlag2 is 1, one ERR_RESPONSE message is queued and breakFlag2
				// drops to 0; it returns to 1 only on a pass with both bits clear, so a long
				// outage gives one message. Example: passes 0xc, 0xc post a message, further 0xc
				// passes only sleep, and a 0x0 pass re-arms.
				EventStatusPoll = EventStatus&0xc;
				if(EventStatusPoll != sL)
				   breakFlag = 0;
				else
				   breakFlag = 1;

				if((EventStatusPoll&0xc)==0x00)
				  breakFlag2=1;
				if((EventStatusPoll&0xc)==0xc &&
					(sL&0xc)==0xc &&
					(breakFlag == 1)){
					if(breakFlag2 == 1){
						SetNoActiveObject();
						breakFlag2=0;
						Thread.Sleep(10);
					}
					Thread.Sleep(10);
				}
				sL = (int)EventStatusPoll;

				CheckSendComplete();
				// check for communication errors.
				if (!CheckComEvent()) {
					// check for time out
					if(iStatus==-2) {
						// A send or event timeout becomes an ERR_SEND_TIMEOUT message, and iStatus
						// and the counter go back to 0 so the loop keeps running.
						SetTimeOutObject();
						SendTimeOutCount = 0;
						iStatus = 0;
					}
				}

				if (!SetComEvent()) {
					if(iStatus==-2) {
						SetTimeOutObject();
						SendTimeOutCount = 0;
						iStatus = 0;
					}
					// The modem lines are read again so that bits 4 and 8 reflect the current
					// state.
					CheckLineStatus();
				}
				Thread.Sleep(10);
			}
			WaitSendComplete();
			/* comポーリングチェック停止 */
			ComPollingReceiveProc_ThreadStatus = false;
			// Unlike the synchronous worker, this join has no time limit; the poller checks its
			// flag every 10 ms.
			pPollingReceiveThread.Join();
			/* com受信用ウォッチスレッド停止 */
			ComReceiveWatchProc1_ThreadStatus = false;
			pReceiveThread.Join(100);
			Win32.CloseHandle(Marshal.ReadIntPtr(polEvent,16).ToInt32());
			Win32.CloseHandle(Marshal.ReadIntPtr(polRead,16).ToInt32());
			Win32.CloseHandle(Marshal.ReadIntPtr(polWrite,16).ToInt32());
		}

		/// <summary>
		/// Raises BcpUnSyncMessage every 10 ms while a reply is queued, without removing it.
		/// </summary>
		protected void ComReceiveWatchProc1()
		{
			while (ComReceiveWatchProc1_ThreadStatus) {
				System.Threading.Thread.Sleep(10);
				RecObject pHead;
				pHead = GetHeadRecData();
				if (null != pHead){
					BcpUnSyncMessage();
				}
			}
		}

		/// <summary>
		/// Reads the modem status. With RtsEnabled 1, a clear 0x20 bit sets EventStatus bit 8 and a
		/// clear 0x10 bit sets bit 4, and each is cleared otherwise; with RtsEnabled 0 both are
		/// always cleared. A failed read sets iStatus -1.
		/// </summary>
		public bool CheckLineStatus() {
			uint dwModemStatus = 0;
			if (!Win32.GetCommModemStatus(hCom,ref dwModemStatus)) {
				iStatus = -1;
				return false;
			}

			if (RtsEnabled == 1 && (dwModemStatus & 0x20) == 0) {
				EventStatus |= 8;
			} else {
				EventStatus &= ~(uint)8;
			}
			if (RtsEnabled == 1 && (dwModemStatus & 0x10) == 0) {
				EventStatus |= 4;
			}else {
				EventStatus  &= ~(uint)4;
			}
			return true;
		}

		/// <summary>
		/// Finishes an outstanding overlapped write (EventStatus bit 2) without blocking. While it
		/// is incomplete, 10 is added to SendTimeOutCount; past 600000, at least 600 s of 10 ms
		/// passes, iStatus becomes -2 and in scan mode an ERR_SEND_TIMEOUT message is queued. Once
		/// it is complete, the written bytes come off the head block.
		/// </summary>
		public bool CheckSendComplete()
		{
			uint dwCount = 0;

			if ((EventStatus & 2) == 0) {
				return true;
			}
			if (!Win32.GetOverlappedResult(hCom, polWrite, ref dwCount, false)) {
				if (Marshal.GetLastWin32Error() != Win32.ERROR_IO_INCOMPLETE) {
					iStatus = -1;
					return false;
				}
				/* 送信タイムアウト計算 */
				SendTimeOutCount +=10;
				if (SendTimeOutCount > 60000*10) {
					iStatus = -2;
					if (iIssMode == (int)enumIssMode.ns_ScanIssMode) {
						RecObject pRecObj = new RecObject();
						pRecObj.SetRecDataEx((uint)enumErrorCode.ERR_SEND_TIMEOUT, null, 0);
						AddRecData(pRecObj);
						SendTimeOutCount = 0;
					}
					return false;
				}
				return true;
			}

			lock( TransBlockLock ) {
				// A partial write keeps the unsent tail at the front of the block. Example:
				// BlockSize 1500 with 1000 bytes written leaves BlockSize 500, with bytes
				// 1000–1499 moved to 0–499, and WriteCommData sends them next. A full write
				// removes the block.
				TRANSBLOCK pTrans = (TRANSBLOCK)pTransBlock[0];
				if (pTrans.BlockSize > dwCount)	{
					pTrans.BlockSize -= (int)dwCount;
					byte[] tmp = new byte[pTrans.BlockSize];
					Array.Copy(pTrans.pBlock, dwCount, tmp, 0, pTrans.BlockSize);
					Array.Copy(tmp,0,pTrans.pBlock, 0, pTrans.BlockSize);
				} else {
					pTransBlock.RemoveAt(0);
					TransBlockCount = TransBlockCount - 1;
				}
			}

			// Clearing bit 2 lets WriteCommData start the next write, and EV_TXEMPTY is put back
			// into the mask.
			EventStatus &= ~(uint)2;
			if (RtsEnabled == 1) {
				Win32.SetCommMask(hCom, Win32.CommEventMask.EV_RXFLAG|Win32.CommEventMask.EV_TXEMPTY|Win32.CommEventMask.EV_CTS|Win32.CommEventMask.EV_DSR|Win32.CommEventMask.EV_ERR);
			} else {
				Win32.SetCommMask(hCom, Win32.CommEventMask.EV_RXFLAG|Win32.CommEventMask.EV_TXEMPTY|Win32.CommEventMask.EV_ERR);
			}
			return true;
		}

		/// <summary>
		/// Checks the pending WaitCommEvent (EventStatus bit 1) without blocking. While it is still
		/// pending and blocks are queued, SendTimeOutCount grows by 10 per call, and past 90000
		/// iStatus becomes -2; with nothing queued the counter resets, so an idle line never times
		/// out here. The counter is shared with CheckSendComplete, so with both outstanding it
		/// grows by 20 per pass.
		/// </summary>
		public bool CheckComEvent()
		{
			uint dwCount = 0;

			if ((EventStatus & 1) == 0) {
				return true;
			}
			if (!Win32.GetOverlappedResult(hCom, polEvent, ref dwCount, false)) {
				if (Marshal.GetLastWin32Error() != Win32.ERROR_IO_INCOMPLETE) {
					iStatus = -1;
					return false;
				}
				if (pTransBlock.Count != 0) {
					/* 通信異常チェック */
					SendTimeOutCount +=10;
					if (SendTimeOutCount > 90000) {
						iStatus = -2;
						SendTimeOutCount = 0;
						return false;
					}
				} else {
					SendTimeOutCount = 0;
				}
				return true;
			}
			// The wait has completed; clearing bit 1 lets SetComEvent read dwEventMask and issue
			// the next wait.
			EventStatus &= ~(uint)1;
			return true;
		}

		/// <summary>
		/// Runs only once the previous wait has completed. It handles the events in dwEventMask,
		/// reads available input, writes the next block, then issues a new overlapped
		/// WaitCommEvent. EV_ERR clears the port error and fails with -1.
		/// </summary>
		public bool SetComEvent()
		{
			uint lpdwErrors = 0;
			uint lpdwModemStatus = 0;
			Win32.COMSTAT ComStat = new Win32.COMSTAT();

			if ((EventStatus & 1) != 0) {
				return true;
			}
			if ((Marshal.ReadInt32(dwEventMask) & (int)Win32.CommEventMask.EV_ERR) == (int)Win32.CommEventMask.EV_ERR) {
				Win32.ClearCommError(hCom, lpdwErrors, ComStat);
				iStatus = -1;
				return false;
			}
			// A CTS or DSR change refreshes EventStatus bits 4 and 8, using the same rule as
			// CheckLineStatus.
			if ((Marshal.ReadInt32(dwEventMask) & ((int)Win32.CommEventMask.EV_CTS | (int)Win32.CommEventMask.EV_DSR)) != 0) {
				if (!Win32.GetCommModemStatus(hCom,ref lpdwModemStatus)) {
					iStatus = -1;
					return false;
				}
				if (RtsEnabled == 1 && (lpdwModemStatus & 0x20) == 0) {
					EventStatus |= 8;
				} else {
					EventStatus &= ~(uint)8;
				}
				if (RtsEnabled == 1 && (lpdwModemStatus & 0x10) == 0) {
					EventStatus |= 4;
				}else {
					EventStatus  &= ~(uint)4;
				}
			}
			if(!ReadCommData())
			{
				return false;
			}
			// Once the transmit buffer is empty, EV_TXEMPTY is taken out of the mask until the
			// next write puts it back.
			if ((Marshal.ReadInt32(dwEventMask) & (int)Win32.CommEventMask.EV_TXEMPTY) == (int)Win32.CommEventMask.EV_TXEMPTY) {
				if (RtsEnabled == 1) {
					Win32.SetCommMask(hCom, Win32.CommEventMask.EV_RXFLAG|Win32.CommEventMask.EV_CTS|Win32.CommEventMask.EV_DSR|Win32.CommEventMask.EV_ERR);
				} else {
					Win32.SetCommMask(hCom, Win32.CommEventMask.EV_RXFLAG|Win32.CommEventMask.EV_ERR);
				}
			}
			if(!WriteCommData())
			{
				return false;
			}
			// The manual-reset event is reset before the wait is issued, so a signal left from an
			// earlier operation cannot look like completion. If WaitCommEvent completes at once,
			// bit 1 stays clear and the next pass handles the new mask.
			Win32.ResetEvent(Marshal.ReadIntPtr(polEvent, 16).ToInt32());
			if (!Win32.WaitCommEvent(hCom,dwEventMask,polEvent)) {
				if (Marshal.GetLastWin32Error() != Win32.ERROR_IO_PENDING) {
					iStatus = -1;
					return false;
				}
				EventStatus |= 1;
			}
			return true;
		}

		/// <summary>
		/// Called as a serial worker ends. When a write is outstanding and no error is recorded, it
		/// polls every 100 ms until the head block is fully sent or SendTimeOutCount reaches
		/// 600000. The remaining bytes of a partial write are written again, and a block already at
		/// size 0 is removed; later queued blocks are not sent here.
		/// </summary>
		public void WaitSendComplete()
		{
			uint dwCount = 0;

			if ((EventStatus & 2) == 0) {
				return;
			}
			if (iStatus == -1 || iStatus == -2) {
				return;
			}
			//送信データの書き込み完了か、タイムアウトを待つ
			while (SendTimeOutCount < 60000*10) {
				//送信データの書き込みの完了をチェック
				if (Win32.GetOverlappedResult(hCom, polWrite, ref dwCount, false)) {
					// bPending stays false unless a rewrite is pending again, in which case the
					// loop continues; otherwise bit 2 is cleared and the method returns.
					bool bPending = false;
					//指定したデータすべてが送信されたか
					lock(TransBlockLock) {
						if (0 < pTransBlock.Count) {
							TRANSBLOCK pTrans = (TRANSBLOCK)pTransBlock[0];
							if (0 < pTrans.BlockSize) {
								pTrans.BlockSize -= (int)dwCount;
								Win32.ResetEvent(Marshal.ReadIntPtr(polWrite, 16).ToInt32());
								byte[] tmp = new byte[pTrans.BlockSize];
								Array.Copy(pTrans.pBlock, (int)dwCount, tmp, 0, pTrans.BlockSize);

								Marshal.Copy( tmp, 0, bufSend, tmp.Length );

								if (!Win32.WriteFile(hCom, bufSend, (uint)tmp.Length, ref dwCount, polWrite)
									&& Marshal.GetLastWin32Error() == Win32.ERROR_IO_PENDING) {
									EventStatus |= 2;
									SendTimeOutCount = 0;
									bPending = true;
								}
							} else {
								pTransBlock.RemoveAt(0);
								TransBlockCount = TransBlockCount - 1;
							}
						}
					}
					if (!bPending) {
						EventStatus &= ~(uint)2;
						return;
					}
				} else {
					if (Marshal.GetLastWin32Error() != Win32.ERROR_IO_INCOMPLETE) {
						return;
					}
					// 送信のためのポーリング
					Thread.Sleep(100);
				}

				SendTimeOutCount +=100;
			}
		}

		/// <summary>
		/// Reads what the port holds into RecBuffer and parses it. The size asked for is 4096 minus
		/// RecDataLength: with 1000 bytes unparsed it asks for 3096, and with 4096 it reads
		/// nothing. Given the timeouts set at connect, the read returns with what is buffered, so
		/// the blocking GetOverlappedResult for a pending read does not wait for more data.
		/// </summary>
		public bool ReadCommData()
		{
			uint dwErrors = 0, dwCount = 0;
			Win32.COMSTAT ComStat = new Win32.COMSTAT();

			lock( RecBufferLock ) {
                //受信バッファサイズを決定
				uint dwSize = (uint)Math.Min(4096 - RecDataLength, 4096);
				if (dwSize != 0) {
					Win32.ResetEvent(Marshal.ReadIntPtr(polRead, 16).ToInt32());

					if (!Win32.ReadFile(hCom, bufRecv, dwSize, ref dwCount, polRead))
					{
						if (Marshal.GetLastWin32Error() != Win32.ERROR_IO_PENDING) {
							Win32.ClearCommError(hCom, dwErrors, ComStat);
							iStatus = -1;
							return false;
						}
						Win32.GetOverlappedResult(hCom, polRead, ref dwCount, true);
					}
					// dwCount may be 0, which adds nothing but still runs the parser over what is
					// buffered.
					byte[] tmpBuffer = new byte[(int)dwCount];
					Marshal.Copy( bufRecv, tmpBuffer, 0, (int)dwCount );

					SetReceiveBuffer( tmpBuffer, (int)dwCount );

					//受信バッファを確認
					if (!CheckReceiveStatus()) {
						return false;
					}
				}
			}
			return true;
		}

		//伝文解析
		public bool CheckReceiveStatus()
		{
			// Scans RecBuffer for status frames under RecBufferLock, which callers may already
			// hold since Monitor locks are reentrant, and moves each valid frame into m_ObList.
			// Driver and file links, and an iIssMode of 99, skip parsing. A frame whose end has
			// not arrived yet is not matched and stays in the buffer.
			int i = 0;
			string ret;

            //Device type
		    // Driver and file
		    if (DeviceNumber == 1 || DeviceNumber == 2)
		    {
		        return true;
		    }

		    string szStatus = null;
		    if (iIssMode != 99)
			{
				lock( RecBufferLock ) {
					while (i <= RecDataLength-5 && CheckThreadStatus()) {
						// センサー情報を見つける
						int index = RecBuffer.IndexOf( '\x02', i );
						// Each candidate starts at a 0x02 at or after i. The loop needs at least 5
						// bytes from i and stops when the worker is told to end.
						if (index == -1) {
							break;
						}
						//センサー情報を取り出す
						if( RecBuffer.Length >= (index+12) && index > 0 && RecBuffer[index -1] == 0x01) {
							// A 13-character window starting at the 0x01 before the 0x02 is taken
							// once the buffer holds 12 characters from the 0x02 on.
							ret = RecBuffer.Substring( index-1, Math.Min(RecBuffer.Length - (index-1), 13) );
							if (ret.Length >= 13) {
                                //正しい伝文かどうかを確認する
                                // 長さチェック、文字列に0x01が含まれていないか
								if (ret.IndexOf('\x01',1) != -1) {
									// A window that holds a second 0x01 is not taken as a frame.
									// Nothing is removed and the scan moves on past this 0x02.
									i = index+1;
									continue;
								}
                                //正しい伝文かどうかを確認する
                                // フォーマット、0x03、0x04、0x0D、0x0A、横位置１～２
								if ((ret[4] == '1' || ret[4] == '2')
									&& ret[2] >= '0' && ret[2] <= '9'
									&& ret[3] >= '0' && ret[3] <= '9'
									&& ret[9] == 0x03 && ret[10] == 0x04
									&& ret[11] == '\r'   && ret[12] == '\n') {
                                        //正しい伝文ならば、バッファに伝文を追加して、データバッファから抜き取る
										RecObject pRecObj = new RecObject();
										// Accepted layout: 0x01, 0x02, two digits, '1' or '2',
										// four unchecked characters, 0x03, 0x04, CR, LF. The frame
										// is queued with ERR_NOTREADY and removed; i stays put
										// because the following bytes shift into its place.
										pRecObj.SetRecDataEx((uint)enumErrorCode.ERR_NOTREADY, ret, 13);
										AddRecData(pRecObj);
										RemoveReceiveBuffer( index-1, 13 );
										continue;
								}
							}
						}

						//エラー情報を見つける
						if ( iPrinter > 10 && iPrinter < 15) {
						// Error frames take 5 characters from the 0x02. The character at index+3
						// is formatted as two hex digits and accepted when both digits are decimal
						// or it is 0A to 0F; the character at index+4 must be 1 to 5. Example:
						// byte 0x02 gives "02", ConvertStatus maps it to "06", and the queued text
						// is "0006000000000", 13 characters.
						if (RecBuffer.Length >= (index+5)) {
							ret = string.Format("{0:X2}", Convert.ToInt32(RecBuffer[index+3]));
							if (ret[0] >= '0' && ret[0] <= '9') {
								if ((ret[1] >= '0' && ret[1] <= '9') || (ret[0] == '0' && ret[1] >= 'A' && ret[1] <= 'F' ) ) {
									if (RecBuffer[index +4] >=  1 && RecBuffer[index +4] <= 5) {
										ConvertStatus(ret, ref szStatus, 0);
										szStatus = string.Format("00{0}000000000", szStatus);

									} else{
										szStatus = "";
									}
								} else{
									szStatus = "";
								}
							} else{
								szStatus = "";
							}
							if (szStatus != "") {
								RecObject pRecObj = new RecObject();
								pRecObj.SetRecDataEx((uint)enumErrorCode.ERR_NOTREADY, szStatus, 13);
								AddRecData(pRecObj);
								RemoveReceiveBuffer( index, 5 );
								continue;
							}
						}
						}
						// No frame at this position, so the scan moves on by one.
						i++;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Starts one overlapped write of the head block when none is outstanding; the block stays
		/// queued until CheckSendComplete sees the result. Nothing is written while ThreadSleep is
		/// set or the head block is empty.
		/// </summary>
		public bool WriteCommData()
		{
			uint dwCount = 0;
			uint dwErrors = 0;
			Win32.COMSTAT ComStat = new Win32.COMSTAT();

			//データ送信
			//スリープチェック
			if (GetSleepThread()) {
				return true;
			}
			lock( TransBlockLock ) {
				// トランスブロックがあってイベントステータスが送信中でない場合
				if (0 < pTransBlock.Count && (EventStatus & 2) == 0) {
					TRANSBLOCK pTrans = (TRANSBLOCK)pTransBlock[0];
					if (pTrans.BlockSize == 0) {
						return true;
					}
					if ((EventStatus & 4) != 0) {
						/* 通信異常チェック */
						SendTimeOutCount +=10;
						// With bit 4 set, writing waits, each call counts 10 towards the 90000
						// timeout, and false is returned; the synchronous loop answers by purging
						// input and the scan loop by posting any timeout. With bit 8 set, writing
						// waits without counting.
						if (SendTimeOutCount > 90000) {
							iStatus = -2;
							SendTimeOutCount = 0;
						}
						return false;
					}
					if((EventStatus&8)!= 0) {
						return true;
					}
					// The write event is reset so the next GetOverlappedResult reflects only this
					// write; the block is copied through a temporary array into bufSend.
					Win32.ResetEvent(Marshal.ReadIntPtr(polWrite, 16).ToInt32());
					byte[] tmp = new byte[pTrans.BlockSize];
					Array.Copy(pTrans.pBlock,tmp,pTrans.BlockSize);

					Marshal.Copy( tmp, 0, bufSend, tmp.Length );

					if (!Win32.WriteFile(hCom, bufSend, (uint)tmp.Length, ref dwCount, polWrite)) {
						if (Marshal.GetLastWin32Error() != Win32.ERROR_IO_PENDING) {
							Win32.ClearCommError(hCom, dwErrors, ComStat);
							iStatus = -1;
							return false;
						}
						EventStatus |= 2;
						SendTimeOutCount = 0;
					} else {
						// Done at once: CheckSendComplete still takes the written bytes off the block.
						EventStatus |= 2;
						if (RtsEnabled == 1) {
							Win32.SetCommMask(hCom, Win32.CommEventMask.EV_RXFLAG|Win32.CommEventMask.EV_TXEMPTY|Win32.CommEventMask.EV_CTS|Win32.CommEventMask.EV_DSR|Win32.CommEventMask.EV_ERR);
						} else {
							Win32.SetCommMask(hCom, Win32.CommEventMask.EV_RXFLAG|Win32.CommEventMask.EV_TXEMPTY|Win32.CommEventMask.EV_ERR);
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Appends under RecDataLock. Readers take items from index 0, so replies are handled in
		/// arrival order.
		/// </summary>
		protected void AddRecData(RecObject pObj)
		{
			lock( RecDataLock ) {
				m_ObList.Add(pObj);
			}
		}

		/// <summary>
		/// Removes the oldest item; an empty list is left as it is.
		/// </summary>
		public void DellRecData()
		{
			lock( RecDataLock ) {
				if (m_ObList.Count != 0) {
					m_ObList.RemoveAt( 0 );
				}
			}
		}

		/// <summary>
		/// Peeks at the oldest item without removing it; returns null when the list is empty.
		/// </summary>
		public RecObject GetHeadRecData()
		{
			RecObject pHead = null;
			lock( RecDataLock ) {
				if (m_ObList.Count != 0) {
					pHead = (RecObject)m_ObList[0];
				}
			}

			return pHead;
		}

		/// <summary>
		/// Removes and reads the head reply. Codes in the list return 0, any other code is returned
		/// as is, and text whose first two characters are not a number returns -1. With no reply,
		/// Result becomes ERR_RESPONSE and -1 is returned, the same value as an unreadable reply, so
		/// only Result tells the two apart.
		/// </summary>
		public int CheckRecStatus(ref string PrinterStatus, ref long Result)
		{
			string sBuffer = "";
			int mExist;
			RecObject pHead;

			pHead = GetHeadRecData();
			if (pHead == null) {
				sBuffer = "";
				if (PrinterStatus != null) {
					PrinterStatus = sBuffer;
				}
				Result = (long)enumErrorCode.ERR_RESPONSE;				//センサ情報無し
				return -1;
			}
			// The head is read, then removed by a separate call.
			pHead.GetRecData(ref sBuffer);
			DellRecData();
			pHead = null;

			int nWord;
			try {
				nWord = Convert.ToInt32(sBuffer.Substring(0,2));
			}catch	(FormatException) {
				nWord = -1;
			}
			switch (nWord)
			{
				case 0:		// 00 正常終了
				case 2:		// 02 プリンタエラー
				case 5:		// 05 タイムアウトエラー
				case 27:	// 27 TOP-QF2000CIRだけで使用するエラー
				case 29:	// 29 ユニットのエラー
				case 40:	// 40 動作中
				case 41:	// 41
				case 55:	// 55
				case 60:	// 60 スキャン枚数超過エラー
				case 63:	// 63 モード不正エラー
				case 75:	// 75 FeRAM 容量不足エラー
				case 76:	// 76 FeRAM アクセス失敗
				case 78:	// 78 プリント保留上限枚数超過エラー
					if (PrinterStatus != null) {
						PrinterStatus = sBuffer;
					}
					// Result is ERR_NOTREADY on both branches once a reply has been read; only the
					// return value differs.
					Result = (long)enumErrorCode.ERR_NOTREADY;
					mExist = 0;
					break;
				default:
					if (PrinterStatus != null) {
						PrinterStatus = sBuffer;
					}
					Result = (long)enumErrorCode.ERR_NOTREADY;
					mExist = nWord;
					break;
			}
			return mExist;
		}

		/// <summary>
		/// Reports whether the link still looks alive, setting iStatus -7 when it does not. Serial
		/// with RtsEnabled: both the 0x10 and 0x20 modem bits clear means inactive. Socket: only
		/// the reported-error flag counts. USB and Bluetooth: no device object, a closed device or
		/// a reported error. Other links return true.
		/// </summary>
		public bool CheckDeviceActive() {
			bool ret = true;
			uint dwModemStatus = 0;
	        //Device type
		    lock (TransBlockLock) {
				if( DeviceNumber == 0 ){
					if (!Win32.GetCommModemStatus(hCom, ref dwModemStatus))
					{
						iStatus = -1;
						return false;
					}
                	if((dwModemStatus & 0x10) == 0 &&
						(dwModemStatus & 0x20) == 0 &&
						(RtsEnabled == 1)){
							ret = false;
							iStatus = -7;
					} else {
						ret = true;
					}
				}
				else if( DeviceNumber == 3 ) {
					if (sckErrorReported == true) {
						iStatus = -7;
						return false;
					}
				}
				else if( DeviceNumber == 4 ) {
					if (usbDevice == null || usbDevice.fOpen == false || sckErrorReported == true ){
						iStatus = -7;
						return false;
					} 
				}
				else if( DeviceNumber == 5 ) {
					if ((SerialDevice == null) || (SerialDevice.fOpen == false) || (sckErrorReported == true)) {
						iStatus = -7;
						return false;
					} 
				}
			}
			return ret;
	    }

		/// <summary>
		/// Drops every queued and current block and resets the counters, including RecDataLength;
		/// RecBuffer itself is left to the caller. For the serial link, EventStatus goes to 0 so no
		/// outstanding write or wait is assumed, and PurgeComm aborts the overlapped operations.
		/// </summary>
		public bool TransClear()
		{
			lock( TransBlockLock ) {
				if (pCurrentBlock != null){
					pCurrentBlock = null;
				}
				pTransBlock.Clear();
				pCurrentBlock = null;
				TransBlockCount = 0;
				RecDataLength = 0;
				SendTimeOutCount = 0;
				if( DeviceNumber == 0 ){
					EventStatus = 0;
					Marshal.WriteInt32(dwEventMask,0);
					Win32.PurgeComm( hCom, Win32.CommPurgeFlags.PURGE_TXABORT|Win32.CommPurgeFlags.PURGE_RXABORT|
						Win32.CommPurgeFlags.PURGE_TXCLEAR|Win32.CommPurgeFlags.PURGE_RXCLEAR);
				}
				if( DeviceNumber == 5 ) {
					if( SerialDevice != null ){
						// Bluetooth: the serial object's buffer is released as well.
						SerialDevice.ReleaseBuffer();
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Peeks at the head reply without removing it: -1 when there is none or it is unreadable,
		/// 0 for accepted codes, otherwise the code itself. WaitReceiveStatus1 treats every nonzero
		/// result as the end of its wait.
		/// </summary>
		public int CheckRecStatusEx()
		{
			string sBuffer = "";
			int mExist;
			RecObject pHead;

			pHead = GetHeadRecData();

			if (pHead == null) {
				sBuffer = "";
				return -1;
			}
			pHead.GetRecData(ref sBuffer);
			pHead = null;

			int nWord;
			try {
				nWord = Convert.ToInt32(sBuffer.Substring(0,2));
			}catch	(FormatException) {
				nWord = -1;
			}
			switch (nWord)
			{
				case 0:		// 00 正常終了
				case 2:		// 02 プリンタエラー
				case 5:		// 05 タイムアウトエラー
				case 27:	// 27 TOP-QF2000CIRだけで使用するエラー
				case 29:	// 29 ユニットのエラー
				case 40:	// 40 動作中
				case 41:	// 41
				case 55:	// 55
				case 60:	// 60 スキャン枚数超過エラー
				case 63:	// 63 モード不正エラー
				case 75:	// 75 FeRAM 容量不足エラー
				case 76:	// 76 FeRAM アクセス失敗
				case 78:	// 78 プリント保留上限枚数超過エラー
					mExist = 0;
					break;
				default:
					mExist = nWord;
					break;
			}
			return mExist;
		}

		/// <summary>
		/// Peeks at the head reply: -2 when there is none, the code itself for accepted codes (0
		/// included), and -1 for any other code or unreadable text.
		/// </summary>
		public int CheckRecStatusEx3()
		{
			string sBuffer = "";
			int mExist;
			RecObject pHead;

			pHead = GetHeadRecData();

			if (pHead == null) {
				sBuffer = "";
				return -2;
			}
			pHead.GetRecData(ref sBuffer);
			pHead = null;

			int nWord;
			try {
				nWord = Convert.ToInt32(sBuffer.Substring(0,2));
			}catch	(FormatException) {
				nWord = -1;
			}
			switch (nWord)
			{
				case 0:		// 00 正常終了
				case 2:		// 02 プリンタエラー
				case 5:		// 05 タイムアウトエラー
				case 27:	// 27 TOP-QF2000CIRだけで使用するエラー
				case 29:	// 29 ユニットのエラー
				case 40:	// 40 動作中
				case 41:	// 41
				case 55:	// 55
				case 60:	// 60 スキャン枚数超過エラー
				case 63:	// 63 モード不正エラー
				case 75:	// 75 FeRAM 容量不足エラー
				case 76:	// 76 FeRAM アクセス失敗
				case 78:	// 78 プリント保留上限枚数超過エラー
					mExist = nWord;
					break;
				default:
					mExist = -1;
					break;
			}
			return mExist;
		}

		/// <summary>
		/// Peeks at the head reply and returns its first two characters as a number, with no
		/// filtering; -2 when there is no reply, -1 when the characters are not a number.
		/// </summary>
		public int CheckRecStatusEx4()
		{
			string sBuffer = "";
			RecObject pHead;
			pHead = GetHeadRecData();

			if (pHead == null) {
				sBuffer = "";
				return -2;
			}
			pHead.GetRecData(ref sBuffer);
			pHead = null;

			try {
				return Convert.ToInt32(sBuffer.Substring(0,2));
			}catch	(FormatException) {
				return -1;
			}
		}

		/// <summary>
		/// In scan mode, queues an ERR_SEND_TIMEOUT message for the receive watcher and restarts
		/// the send counter; otherwise it does nothing.
		/// </summary>
		public void SetTimeOutObject() {
			if (iIssMode == (int)enumIssMode.ns_ScanIssMode)
			{
				RecObject pRecObj = new RecObject();
				pRecObj.SetRecDataEx((uint)enumErrorCode.ERR_SEND_TIMEOUT, null, 0);
				AddRecData(pRecObj);
				SendTimeOutCount = 0;
			}
		}

		/// <summary>
		/// Same as SetTimeOutObject, but queues ERR_RESPONSE; it is called when both modem lines
		/// stay down or a device read fails.
		/// </summary>
		public void SetNoActiveObject() {
			if (iIssMode == (int)enumIssMode.ns_ScanIssMode) {
				RecObject pRecObj = new RecObject();
				pRecObj.SetRecDataEx((uint)enumErrorCode.ERR_RESPONSE, null, 0);
				AddRecData(pRecObj);
				SendTimeOutCount = 0;
			}
		}

		/// <summary>
		/// Pausing only sets the flag. Resuming also sets the full mask, including EV_CTS and
		/// EV_DSR whatever RtsEnabled is, and the mask change ends a pending WaitCommEvent so
		/// writing resumes on the next pass.
		/// </summary>
		public void SetSleepThread( bool iFlag ) {
			SetSleep( iFlag );
			if (iFlag == false) {
				Win32.SetCommMask(hCom, Win32.CommEventMask.EV_RXFLAG|Win32.CommEventMask.EV_TXEMPTY|Win32.CommEventMask.EV_CTS|Win32.CommEventMask.EV_DSR|Win32.CommEventMask.EV_ERR);
			}
		}

		public bool GetSleepThread() {
			return ThreadSleep;
		}

		/// <summary>
		/// Opens the USB device under the mutex and does one Receive whose result is dropped, then
		/// starts the worker for the current mode. sckErrorReported is cleared so that a new error
		/// can be reported.
		/// </summary>
		private bool ConnectUSBDevice( string DeviceName ) {
			bool result = false;
			try {
				mtxSocket.WaitOne();
				result = usbDevice.Open( DeviceName );
				usbDevice.Receive( 10, 4096, false );
				mtxSocket.ReleaseMutex();
				sckErrorReported = false;
				if (!result) {
					return false;
				}
				if (iIssMode == (int)enumIssMode.ns_ScanIssMode) {
					m_pThread = new System.Threading.Thread(new ThreadStart(USBUnSyncWatchProc1));
				}
				else {
					m_pThread = new System.Threading.Thread(new ThreadStart(UsbWatchProc1));
				}
				SetStartStatus();
				m_pThread.Start();
			} catch (Exception ) {
				mtxSocket.ReleaseMutex();
				return false;
			}
			return true;
		}

		private bool ConnetBTDevice( string PortName ) {
			try {
				bool result = false;
				mtxSocket.WaitOne();
				// The virtual port open is tried up to two times.
				for( int i=0;i<2;i++){
					result = SerialDevice.VertualPortOpen( PortName );
					if( result == true ){ break; }
				}
				mtxSocket.ReleaseMutex();
				sckErrorReported = false;
				if (!result) {
					return false;
				}
				if (iIssMode == (int)enumIssMode.ns_ScanIssMode) {
					m_pThread = new System.Threading.Thread(new ThreadStart(BTUnSyncWatchProc1));
				}
				else {
					m_pThread = new System.Threading.Thread(new ThreadStart(BTWatchProc1));
				}
				SetStartStatus();
				m_pThread.Start();
			} catch (Exception ) {
				mtxSocket.ReleaseMutex();
				return false;
			}
			return true;
		}

		private bool ConnectSyncSocket( string lpszParam ) {
			int Port = 0;
			string strHost = "";
			string strPort = "";

			Regex regEx = new Regex( strUrlMatching );
			Match regMatch = regEx.Match( lpszParam );
			if (regMatch.Success) {
				strHost = regMatch.Groups["host"].Value;
				strPort = regMatch.Groups["port"].Value;
			} else {
				return false;
			}
			try {
				Port = Convert.ToInt32(strPort);
			} catch (FormatException) {
				Port = nDefaultPort;
			}
			sck = new SocketCommunication();
			try {
				mtxSocket.WaitOne();
				bool result = sck.Open(strHost, Port);
				mtxSocket.ReleaseMutex();
				sckErrorReported = false;
				if (!result) {
					return false;
				}
				/* socket thread */
				m_pThread = new System.Threading.Thread(new ThreadStart(SocketSyncWatchProc1));
				SetStartStatus();
				m_pThread.Start();
			} catch (Exception ) {
				mtxSocket.ReleaseMutex();
				return false;
			}
			return true;
		}

		/// <summary>
		/// Synchronous socket worker: every 10 ms it receives, then sends the head block if one is
		/// queued. Once an error has been reported it does no more I/O and keeps iStatus at -2. The
		/// finally block signals mreSocketSync for ThreadJoin.
		/// </summary>
		protected void SocketSyncWatchProc1()
		{
			try {
				mreSocketSync.Reset();
				while (CheckThreadStatus()) {
					System.Threading.Thread.Sleep(10);
					if (sckErrorReported) {
						iStatus = -2;
					}
					else {
						ReceiveSocketData();
						lock( TransBlockLock ) {
							if (pTransBlock.Count <= 0) {
								continue;
							}
						}
						if (!SendSocketData()) {
							iStatus = -2;
						}
					}
				}
			} finally {
				//終了イベント送信
				mreSocketSync.Set();
			}
		}

		/// <summary>
		/// Scan-mode USB worker: it starts USBReceiveWatchProc1, then receives and sends every 10
		/// ms. The first failed send queues one timeout message, marks the error and restores
		/// iStatus to 0; later failures leave iStatus at -2. Unlike the socket workers, it keeps
		/// doing I/O after the error.
		/// </summary>
		protected void USBUnSyncWatchProc1() {
			System.Threading.Thread ReceiveWatchThread;
			try {
				mreSocketUnSync.Reset();
				/* 受信用ウォッチスレッド生成 */
				try {
					SocketReceiveWatchProc1_ThreadStatus = true;
					ReceiveWatchThread = new System.Threading.Thread(new System.Threading.ThreadStart(USBReceiveWatchProc1));
					ReceiveWatchThread.Start();
				} catch (Exception) {
					return;
				}
				while (CheckThreadStatus()) {
					System.Threading.Thread.Sleep(10);
					ReceiveUSBData();
					lock( TransBlockLock ) {
						if (pTransBlock.Count <= 0) {
							continue;
						}
					}
					if (!SendUSBData()) {
						iStatus = -2;
						if (!sckErrorReported) {
							sckErrorReported = true;
							SetTimeOutObject();
							SendTimeOutCount = 0;
							iStatus = 0;
						}
					}
				}
				/* 受信用ウォッチスレッド停止 */
				SocketReceiveWatchProc1_ThreadStatus = false;
				ReceiveWatchThread.Join(100);
			}finally {
				mreSocketUnSync.Set();  // 終了イベント送信
			}
		}

		/// <summary>
		/// Scan-mode Bluetooth worker. It works like the USB one, and also keeps BTWaitCounter for
		/// CloseDevice and releases the receiver event on exit.
		/// </summary>
		protected void BTUnSyncWatchProc1() {
			System.Threading.Thread ReceiveWatchThread;
			BTWaitCounter = 0;
			try {
				mreSocketUnSync.Reset();
				/* 受信用ウォッチスレッド生成 */
				try {
					SocketReceiveWatchProc1_ThreadStatus = true;
					ReceiveWatchThread = new System.Threading.Thread(new System.Threading.ThreadStart(BTReceiveWatchProc1));
					ReceiveWatchThread.Start();
				} catch (Exception) {
					return;
				}
				while (CheckThreadStatus()) {
					System.Threading.Thread.Sleep(10);
					ReceiveBTData();
					lock( TransBlockLock ) {
						if (pTransBlock.Count <= 0) {
							//受信WAIT中
							if (BTWaitCounter > 0) {
								BTWaitCounter--;
							}
							continue;
						}
					}
					// Every send attempt starts the countdown again from BT_WAIT_COUNT.
					BTWaitCounter = BT_WAIT_COUNT; //送信WAIT設定
					if (!SendBTData()) {
						iStatus = -2;
						if (!sckErrorReported) {
							sckErrorReported = true;
							SetTimeOutObject();
							SendTimeOutCount = 0;
							iStatus = 0;
						}
					}
				}
				/* 受信用ウォッチスレッド停止 */
				SocketReceiveWatchProc1_ThreadStatus = false;
				ReceiveWatchThread.Join(100);
				if( SerialDevice != null ){
					SerialDevice.ReleaseReceiverEvent();
				}
			}finally {
				mreSocketUnSync.Set();  // 終了イベント送信
			}
		}

		/// <summary>
		/// Synchronous USB worker. A failed send only sets iStatus -2, and any exception ends the
		/// thread quietly.
		/// </summary>
		protected void UsbWatchProc1() {
			try {
				while (CheckThreadStatus()) {
					Thread.Sleep(10);
					ReceiveUSBData();
					lock( TransBlockLock ) {
						if (pTransBlock.Count <= 0) {
							continue;
						}
					}
					if (!SendUSBData()) {
						iStatus = -2;
					}
				}
			} catch (Exception ) {
			}
		}

		/// <summary>
		/// Synchronous Bluetooth worker, the same as UsbWatchProc1 plus releasing the receiver
		/// event on a normal exit. BTWaitCounter stays 0 here, so CloseDevice does not wait for it.
		/// </summary>
		protected void BTWatchProc1() {
			BTWaitCounter = 0;
			try {
				while (CheckThreadStatus()) {
					Thread.Sleep(10);
					ReceiveBTData();
					lock( TransBlockLock ) {
						if (pTransBlock.Count <= 0) {
							continue;
						}
					}
					if (!SendBTData()) {
						iStatus = -2;
					}
				}
				if( SerialDevice != null ){
					SerialDevice.ReleaseReceiverEvent();
				}
			} catch (Exception ) {
			}
		}

		/// <summary>
		/// Sends the head block over USB under the mutex and removes it only after success; a
		/// failure leaves it at the head for the next pass. The send runs outside TransBlockLock,
		/// so blocks can be queued meanwhile.
		/// </summary>
		private bool SendUSBData() {
			if (0 < pTransBlock.Count) {
				TRANSBLOCK pPrinterBlock;
				lock (TransBlockLock) {
					pPrinterBlock = (TRANSBLOCK)pTransBlock[0];
				}
				try {
					mtxSocket.WaitOne();
					bool result = usbDevice.Send( pPrinterBlock.pBlock, 0, pPrinterBlock.BlockSize, 1000 );
					mtxSocket.ReleaseMutex();
					if (!result) {
						return false;
					}
					bWritten = true;
				} catch (Exception ) {
					mtxSocket.ReleaseMutex();
					return false;
				}
				/* データ破棄 */
				lock( TransBlockLock ) {
					if (0 < pTransBlock.Count) {
						pTransBlock.RemoveAt(0);
						TransBlockCount--;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Same as SendUSBData, using the Bluetooth serial object.
		/// </summary>
		private bool SendBTData() {
			if (0 < pTransBlock.Count) {
				TRANSBLOCK pPrinterBlock;
				lock (TransBlockLock) {
					pPrinterBlock = (TRANSBLOCK)pTransBlock[0];
				}
				try {
					mtxSocket.WaitOne();
					bool result = SerialDevice.Send( pPrinterBlock.pBlock, 0, pPrinterBlock.BlockSize, 1000 );
					mtxSocket.ReleaseMutex();
					if (!result) {
						return false;
					}
					bWritten = true;
				} catch (Exception ) {
					mtxSocket.ReleaseMutex();
					return false;
				}
				/* データ破棄 */
				lock( TransBlockLock ) {
					if (0 < pTransBlock.Count) {
						pTransBlock.RemoveAt(0);
						TransBlockCount--;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Takes the head block under TransBlockLock, sends it under the mutex and removes it only
		/// after success.
		/// </summary>
		private bool SendSocketData()
		{
			if (0 < pTransBlock.Count) {
				TRANSBLOCK	pPrinterBlock;

				lock( TransBlockLock ) {
					pPrinterBlock = (TRANSBLOCK)pTransBlock[0];
				}
				try {
					mtxSocket.WaitOne();
					// A send exception posts one timeout message. The watch loop then stops all
					// I/O on this socket.
					// Only the BlockSize bytes in use are sent, not the reserved tail of pBlock.
					Array.Resize( ref pPrinterBlock.pBlock, pPrinterBlock.BlockSize );
					sck.Send( pPrinterBlock.pBlock );
					mtxSocket.ReleaseMutex();
					bWritten = true;
				} catch (Exception ) {
					mtxSocket.ReleaseMutex();
					if( !sckErrorReported ){
						sckErrorReported = true;
						SetTimeOutObject();
					}
					return false;
				}
				/* データ破棄 */
				lock( TransBlockLock ) {
					if( 0 < pTransBlock.Count ){
						pTransBlock.RemoveAt( 0 );
						TransBlockCount--;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Reads up to 4096 minus RecDataLength bytes from USB and parses them. Null or empty data
		/// returns false without parsing, and the first exception marks the error and queues one
		/// ERR_RESPONSE message.
		/// </summary>
		private bool ReceiveUSBData() {
			byte[] tmpBuffer;

			int dwSize = Math.Min( 4096 - RecDataLength, 4096 );
			if ( dwSize != 0 )
			{
				/* 受信データ取得 */
				try {
					mtxSocket.WaitOne();
					tmpBuffer = usbDevice.Receive( 10, dwSize, false );
					mtxSocket.ReleaseMutex();
					if ( tmpBuffer == null ) {
						return false;
					}
					if (tmpBuffer.Length == 0) {
						return false;
					}
				} catch (Exception ) {
					mtxSocket.ReleaseMutex();
					if( !sckErrorReported ){
						sckErrorReported = true;
						SetNoActiveObject();
					}
					return false;
				}
				/* 受信バッファセット */
				SetReceiveBuffer( tmpBuffer, tmpBuffer.Length );
				/* 受信状態確認 */
				if (!CheckReceiveStatus()) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Same as ReceiveUSBData, using the Bluetooth serial object.
		/// </summary>
		private bool ReceiveBTData() {
			byte[] tmpBuffer;

			int dwSize = Math.Min( 4096 - RecDataLength, 4096 );
			if ( dwSize != 0 )
			{
				/* 受信データ取得 */
				try {
					mtxSocket.WaitOne();
					tmpBuffer = SerialDevice.Receive( 10, dwSize, false );
					mtxSocket.ReleaseMutex();
					if ( tmpBuffer == null ) {
						return false;
					}
					if (tmpBuffer.Length == 0) {
						return false;
					}
				} catch (Exception ) {
					mtxSocket.ReleaseMutex();
					if( !sckErrorReported ){
						sckErrorReported = true;
						SetNoActiveObject();
					}
					return false;
				}
				/* 受信バッファセット */
				SetReceiveBuffer( tmpBuffer, tmpBuffer.Length );
				/* 受信状態確認 */
				if (!CheckReceiveStatus()) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Socket read into a fresh 5000-byte array, asking for at most 4096 minus RecDataLength
		/// bytes. A result of 0 or less returns false, and only the result bytes are appended.
		/// </summary>
		private bool ReceiveSocketData()
		{
			int result;
			byte[] RecBuf = new byte[5000];

			uint dwSize = (uint)Math.Min(4096 - RecDataLength,4096 );
			if( dwSize != 0 ) {
				try {
					mtxSocket.WaitOne();
					result = sck.ReceiveTimer( RecBuf, (int)dwSize, 0 );
					mtxSocket.ReleaseMutex();
					if( result <= 0 ) {
						return false;
					}
				} catch (Exception ) {
					mtxSocket.ReleaseMutex();
					if( !sckErrorReported ){
						sckErrorReported = true;
						SetNoActiveObject();
					}
					return false;
				}
				SetReceiveBuffer( RecBuf, result );
				if (CheckReceiveStatus() == false) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Same as ConnectSyncSocket, but starts SocketUnSyncWatchProc1 for scan mode.
		/// </summary>
		private bool ConnectUnSyncSocket( string lpszParam ) {
			int Port = 0;
			string strHost = "";
			string strPort = "";

			Regex regEx = new Regex( strUrlMatching );
			Match regMatch = regEx.Match( lpszParam );
			if (regMatch.Success) {
				strHost = regMatch.Groups["host"].Value;
				strPort = regMatch.Groups["port"].Value;
			} else {
				return false;
			}
			try {
				Port = Convert.ToInt32(strPort);
			} catch (FormatException) {
				Port = nDefaultPort;
			}
			sck = new SocketCommunication();
			try {
				mtxSocket.WaitOne();
				bool result = sck.Open(strHost, Port);
				mtxSocket.ReleaseMutex();
				sckErrorReported = false;
				if (!result) {
					return false;
				}
				/* socket thread */
				m_pThread = new System.Threading.Thread(new ThreadStart(SocketUnSyncWatchProc1));
				SetStartStatus();
				m_pThread.Start();
			} catch (Exception ) {
				mtxSocket.ReleaseMutex();
				return false;
			}
			return true;
		}

		/// <summary>
		/// Scan-mode socket worker: it works like SocketSyncWatchProc1, adds
		/// SocketReceiveWatchProc1 for BcpUnSyncMessage, and signals mreSocketUnSync on exit.
		/// </summary>
		protected void SocketUnSyncWatchProc1() {
			System.Threading.Thread  pReceiveThread;
			try {
				mreSocketUnSync.Reset();
				/* 受信用ウォッチスレッド生成 */
				try {
					SocketReceiveWatchProc1_ThreadStatus = true;
					pReceiveThread = new System.Threading.Thread(new System.Threading.ThreadStart(SocketReceiveWatchProc1));
					pReceiveThread.Start();
				} catch (Exception ) {
					return;
				}
				while (CheckThreadStatus()) {
					System.Threading.Thread.Sleep(10);
					if (sckErrorReported) {
						iStatus = -2;
					}
					else {
						ReceiveSocketData();
						lock( TransBlockLock ) {
							if (pTransBlock.Count <= 0) {
								continue;
							}
						}
						if (!SendSocketData()) {
							iStatus = -2;
						}
					}
				}
				/* 受信用ウォッチスレッド停止 */
				SocketReceiveWatchProc1_ThreadStatus = false;
				pReceiveThread.Join(100);
			} finally {
				mreSocketUnSync.Set();
				//終了イベント送信
			}
		}

		/// <summary>
		/// The USB, Bluetooth and socket receive watchers share
		/// SocketReceiveWatchProc1_ThreadStatus; each raises BcpUnSyncMessage every 10 ms while a
		/// reply is queued.
		/// </summary>
		protected void USBReceiveWatchProc1() {
			while (SocketReceiveWatchProc1_ThreadStatus) {
				System.Threading.Thread.Sleep(10);
				RecObject pHead = GetHeadRecData();
				if (null != pHead) {
					BcpUnSyncMessage();
				}
			}
		}

		protected void BTReceiveWatchProc1() {
			while (SocketReceiveWatchProc1_ThreadStatus) {
				System.Threading.Thread.Sleep(10);
				RecObject pHead = GetHeadRecData();
				if (null != pHead) {
					BcpUnSyncMessage();
				}
			}
		}

		protected void SocketReceiveWatchProc1() {
			while (SocketReceiveWatchProc1_ThreadStatus) {
				System.Threading.Thread.Sleep(10);
				RecObject pHead = GetHeadRecData();
				if (null != pHead) {
					BcpUnSyncMessage(); //伝文到着コールバック
				}
			}
		}

		// メカ→BCP変換
		private bool ConvertStatus(string Code, ref string Ret, int Mode)
		{
			// Maps a two-character code between two code sets: Mode 0 converts the device codes
			// that CheckReceiveStatus reads, and Mode 1 converts back. The listed pairs are
			// inverses; for example, "0A" maps to "36" and back. Unlisted codes pass through
			// unchanged, and a Mode other than 0 or 1 returns false with Ret equal to Code.
			Ret = Code;
			if( Mode < 0 || Mode > 1 ) return false;
			//メカ→BCP変換
			if( Mode == 0 ){
				switch( Code ){
					case "00": Ret = "00"; break;		//正常終了
					case "01": Ret = "01"; break;		//残紙あり
					case "02": Ret = "06"; break;		//プリンタエラー
					case "03": Ret = "11"; break;		//スタッカジャム
					case "04": Ret = "13"; break;		//扉/蓋 開放
					case "05": Ret = "15"; break;		//ペーパーエンド
					case "06": Ret = "17"; break;		//インク不足
					case "07": Ret = "18"; break;		//ペーパー切れ
					case "08": Ret = "50"; break;		//カードジャム
					case "09": Ret = "51"; break;		//リボンジャム
					case "0A": Ret = "36"; break;		//挿入口ジャム
					case "0B": Ret = "02"; break;		//ライタージャム
					case "0C": Ret = "07"; break;		//ライタークリーニング用リボン切れ
					case "0D": Ret = "09"; break;		//ライタークリーニング済みリボン回収箱一杯
					case "0E": Ret = "54"; break;		//リボン、ペーパー切れエラー
					case "10": Ret = "40"; break;		//動作中
					case "14": Ret = "04"; break;		//電源ON/コマンド入力可
					default  : Ret = Code; break;
				}
				return true;
			}
			//BCP→メカ変換
			if( Mode == 1 ) {
				switch( Code ) {
					case "00": Ret = "00"; break;		//正常終了
					case "01": Ret = "01"; break;		//残紙あり
					case "02": Ret = "0B"; break;		//ライタージャム
					case "04": Ret = "14"; break;		//電源ON/コマンド入力可
					case "06": Ret = "02"; break;		//プリンタエラー
					case "07": Ret = "0C"; break;		//ライタークリーニング用リボン切れ
					case "09": Ret = "0D"; break;		//ライタークリーニング済みリボン回収箱一杯
					case "40": Ret = "10"; break;		//動作中
					case "11": Ret = "03"; break;		//スタッカジャム
					case "13": Ret = "04"; break;		//扉/蓋 開放
					case "15": Ret = "05"; break;		//ペーパーエンド
					case "17": Ret = "06"; break;		//インク不足
					case "18": Ret = "07"; break;		//ペーパー切れ
					case "36": Ret = "0A"; break;		//挿入口ジャム
					case "50": Ret = "08"; break;		//カードジャム
					case "51": Ret = "09"; break;		//リボンジャム
					case "54": Ret = "0E"; break;		//リボン、ペーパー切れエラー
					default  : Ret = Code; break;
				}
			}
			return true;
		}

		/// <summary>
		/// Every 10 ms, while a WaitCommEvent is pending and the last event mask has none of the
		/// 0x280 bits, sets the comm mask to its current value. That ends the pending wait, so the
		/// serial loop runs SetComEvent and reads input even when no line feed has arrived.
		/// </summary>
		protected void ComPollingReceiveProc() {
			uint nMask=0;
			while (ComPollingReceiveProc_ThreadStatus) {
				Thread.Sleep(10);
				if ((EventStatus & 1) == 0) {
					continue;
				}
				if ((Marshal.ReadInt32(dwEventMask) & 0x280) != 0) {
					continue;
				}
				if (!Win32.GetCommMask(hCom, ref nMask)) {
					continue;
				}
				Win32.SetCommMask(hCom, (Win32.CommEventMask)nMask);
			}
		}

		/// <summary>
		/// Uses the same accepted list as CheckRecStatus plus 38, 45, 46 and 47, read from the
		/// first two characters: 0 for those codes, -1 for any other number or non-digit text.
		/// </summary>
		public int CheckWatchStatus(string lpStat)
		{
			int iReturn = 0;

			int nWord;
			try {
				nWord = Convert.ToInt32(lpStat.Substring(0,2));
			}catch	(FormatException) {
				return -1;
			}
			switch (nWord)
			{
				case 0:		// 00 正常終了
				case 2:		// 02 プリンタエラー
				case 5:		// 05 タイムアウトエラー
				case 27:	// 27 TOP-QF2000CIRだけで使用するエラー
				case 29:	// 29 ユニットのエラー
				case 38:	// 38
				case 40:	// 40 動作中
				case 41:	// 41
				case 45:	// 45
				case 46:	// 46
				case 47:	// 47
				case 55:	// 55
				case 60:	// 60 スキャン枚数超過エラー
				case 63:	// 63 モード不正エラー
				case 75:	// 75 FeRAM 容量不足エラー
				case 76:	// 76 FeRAM アクセス失敗
				case 78:	// 78 プリント保留上限枚数超過エラー
					iReturn = 0;
					break;
				default:
					iReturn = -1;
					break;
			}
			return iReturn;
		}

		/// <summary>
		/// Waits up to 100 ms for each worker end event and up to 3 s for m_pThread, then stops the
		/// socket, USB and Bluetooth receive watchers. The serial helper threads are stopped by
		/// their own worker.
		/// </summary>
		public void ThreadJoin()
		{
			//非同期通信の終了待ち
			mreSocketUnSync.WaitOne(100, false);
			//同期通信の終了待ち
			mreSocketSync.WaitOne(100, false);
			//通信スレッドの終了待ち
			if( m_pThread != null ){ m_pThread.Join( 3000 ); }
			//通信受信スレッドの終了指令
			SocketReceiveWatchProc1_ThreadStatus = false;
		}

		//受信バッファにデータを格納
		private void SetReceiveBuffer( byte[] Buffer, int Length ) {
			// Each byte becomes the char with the same code, 0 to 255, so string indexes equal
			// byte offsets and checks such as 0x01 and 0x02 compare bytes.
			string RecBuffer2 = "";
			for (int i=0; i<Length; i++) {
				RecBuffer2 = RecBuffer2 + Convert.ToChar(Buffer[i]).ToString();
			}
			lock( RecBufferLock ) {
				RecBuffer = RecBuffer + RecBuffer2;
				RecDataLength += Length;
			}
		}

		//受信バッファから指定データを削除
		private void RemoveReceiveBuffer( int StartIndex, int Length )  {
			lock( RecBufferLock ) {
				RecBuffer = RecBuffer.Remove( StartIndex, Length );
				// RecDataLength is clamped at 0.
				RecDataLength -= Math.Min(RecDataLength, Length);
			}
		}
		//受信バッファから指定データを取得して削除
		public string GetAndRemoveReceiveBuffer( int StartIndex, int Length )  {
			string tmp;
			lock( RecBufferLock ) {
				if (RecBuffer.Length <= StartIndex){
					return "";
				}
				// Example: with a 10-character buffer, StartIndex 8 and Length 5 return and remove
				// 2 characters; a StartIndex at or past the end returns an empty string.
				int DataLength = Math.Min(RecBuffer.Length - StartIndex, Length);
				tmp = RecBuffer.Substring(StartIndex, DataLength);
				RecBuffer = RecBuffer.Remove( StartIndex, DataLength );
				RecDataLength -= Math.Min(RecDataLength, DataLength);
				return tmp;
			}
		}
		//受信バッファ文字数を取得
		public int GetReceiveDataLength()
		{
			// Returns the string length, not RecDataLength; the two can differ after TransClear
			// zeroes the counter.
			lock( RecBufferLock ) {
				return RecBuffer.Length;
			}
		}
		// ロック用オブジェクト
		public object RecBufferLock = new Object();
		/// <summary>
		/// RecBufferLock guards RecBuffer and RecDataLength, RecDataLock guards m_ObList, and
		/// TransBlockLock guards the send queue and current block. The two public locks can also be
		/// taken from outside the class.
		/// </summary>
		protected object RecDataLock = new Object();
		public object TransBlockLock = new Object();
	}
}
