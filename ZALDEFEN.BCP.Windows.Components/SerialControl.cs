using System;
using System.IO.Ports;
using System.Collections.Generic;

namespace ZALDEFEN.BCP.Windows.Components {
	/// <summary>
	/// Wraps one serial port and keeps received bytes in ReadBuf, which holds at most
	/// ReadBufMaxSize bytes. Open or VertualPortOpen must succeed before Send or Receive.
	/// </summary>
	internal class SerialControl {

		public bool fOpen;
		SerialPort SerialCtrl;
		public bool fError;
		public string ErrorMessage = "";
		// Timeout値
		static public int InfiniteTimeout { get; private set; }

		public List<byte> ReadBuf = new List<byte>();

		// 排他制御用ロックオブジェクト生成
		private object lockObj = new object();
		// 受信バッファーサイズ
		private readonly int ReadBufMaxSize = 4096; // 変更可能

		SerialDataReceivedEventHandler DataReceiver;
		SerialErrorReceivedEventHandler ErrorReceiver;

		public SerialControl() {
		}
		/// ＜summary＞
		/// COMﾎﾟｰﾄ初期化処理
		/// ＜/summary＞
		public bool Open(string PortName, int BaudRate, Parity parity, int DataBits, StopBits stopbit) {
			DataReceiver = new SerialDataReceivedEventHandler(BtPort_DataReceived);				// 受信イベントコールバック
			ErrorReceiver = new SerialErrorReceivedEventHandler(BtPort_ErrorReceived);			// ｴﾗｰ受信イベントｺｰﾙﾊﾞｯｸ

			try {
				// ｼﾘｱﾙﾎﾟｰﾄｺﾝﾄﾛｰﾙｵﾌﾞｼﾞｪｸﾄ初期化
				SerialCtrl = new SerialPort(PortName, BaudRate, parity, DataBits, stopbit);
				SerialCtrl.ReadBufferSize = ReadBufMaxSize;									// 受信ﾊﾞｯﾌｧｻｲｽﾞ
				SerialCtrl.WriteBufferSize = ReadBufMaxSize;								// 送信ﾊﾞｯﾌｧｻｲｽﾞ

				// ｼﾘｱﾙﾎﾟｰﾄｵｰﾌﾟﾝ
				SerialCtrl.Open();
				// ﾊﾟｰｼﾞ        
				SerialCtrl.DiscardInBuffer();
				SerialCtrl.DiscardOutBuffer();

				SerialCtrl.DtrEnable = true;
				SerialCtrl.Handshake = Handshake.RequestToSendXOnXOff;

				// ｼﾘｱﾙﾎﾟｰﾄ受信割込み設定
				SerialCtrl.DataReceived += DataReceiver;
				SerialCtrl.ErrorReceived += ErrorReceiver;

				fOpen = true;
				return true;
			} catch (Exception) {
				// On failure fOpen stays unchanged and a port that did open is closed again.
				if (SerialCtrl != null) SerialCtrl.Dispose();
				return false;
			}
		}
		/// ＜summary＞
		/// 仮想COMﾎﾟｰﾄ初期化処理
		/// ＜/summary＞
		public bool VertualPortOpen(string PortName) {
			DataReceiver = new SerialDataReceivedEventHandler(BtPort_DataReceived);				// 受信イベントコールバック
			ErrorReceiver = new SerialErrorReceivedEventHandler(BtPort_ErrorReceived);			// ｴﾗｰ受信イベントｺｰﾙﾊﾞｯｸ

			try {
				// ｼﾘｱﾙﾎﾟｰﾄｺﾝﾄﾛｰﾙｵﾌﾞｼﾞｪｸﾄ初期化
				int BaudRate = 115200;
				Parity parity = Parity.None;
				int DataBits = 8;
				StopBits stopbit = StopBits.One;

				SerialCtrl = new SerialPort(PortName, BaudRate, parity, DataBits, stopbit);
				// Large 16 MiB driver buffer so a fast virtual port does not overflow while
				// ReadBuf is full.
				SerialCtrl.ReadBufferSize = 1024 * 1024 * 16;								// 受信ﾊﾞｯﾌｧｻｲｽﾞ
				SerialCtrl.WriteBufferSize = 4096;											// 送信ﾊﾞｯﾌｧｻｲｽﾞ

				// ｼﾘｱﾙﾎﾟｰﾄ受信割込み設定
				SerialCtrl.DataReceived += DataReceiver;
				SerialCtrl.ErrorReceived += ErrorReceiver;

				// ｼﾘｱﾙﾎﾟｰﾄｵｰﾌﾟﾝ
				SerialCtrl.Open();
				// ﾊﾟｰｼﾞ        
				SerialCtrl.DiscardInBuffer();
				SerialCtrl.DiscardOutBuffer();

				SerialCtrl.ReadTimeout = 100;
				SerialCtrl.WriteTimeout = -1;

				fOpen = true;
				return true;
			} catch (Exception e) {
				ErrorMessage = e.Message;
				if (SerialCtrl != null) SerialCtrl.Dispose();
				return false;
			}
		}
		/// ＜summary＞
		/// COM EVENT
		/// ＜/summary＞
		void BtPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e) {
			// The next Send or Receive fails once and clears the flag.
			fError = true;
		}
		void BtPort_DataReceived(object sender, SerialDataReceivedEventArgs e) {
			lock (lockObj) {
				// Free space left in ReadBuf. When it is full, bytes stay in the port's own buffer
				// until Receive drains ReadBuf and reads them through this method.
				int xMaxSize = ReadBufMaxSize - ReadBuf.Count;
				if (xMaxSize <= 0) {
					return;
				}
				if (SerialCtrl.BytesToRead <= 0) {
					return;
				}
				// Reads only what fits, e.g. cap 4096 with 4000 queued reads at most 96 bytes.
				int iLen = Math.Min(SerialCtrl.BytesToRead, xMaxSize);
				byte[] r = new byte[iLen];
				SerialCtrl.Read(r, 0, iLen);
				ReadBuf.AddRange(r);
			}
		}
		/// ＜summary＞
		/// COM EVENTの解除
		/// ＜/summary＞
		public void ReleaseReceiverEvent() {
			if (fOpen && SerialCtrl.IsOpen) {
				try {
					// ﾊﾟｰｼﾞ        
					ReleaseBuffer();

					// ｼﾘｱﾙﾎﾟｰﾄ受信割込み解除
					SerialCtrl.DataReceived -= DataReceiver;
					SerialCtrl.ErrorReceived -= ErrorReceiver;
				} catch (Exception) {
					return;
				}
			}
		}
		/// ＜summary＞
		/// COM Buffer release
		/// ＜/summary＞
		public void ReleaseBuffer() {
			if (fOpen) {
				try {
					// ﾊﾟｰｼﾞ        
					SerialCtrl.DiscardInBuffer();
					SerialCtrl.DiscardOutBuffer();
				} catch (Exception) {
					return;
				}
			}
		}
		/// ＜summary＞
		/// ﾎﾟｰﾄｸﾛｰｽﾞ
		/// ＜/summary＞
		public bool Close() {
			try {
				if (fOpen) {
					// ｼﾘｱﾙﾎﾟｰﾄｸﾛｰｽﾞ
					SerialCtrl.Close();
					// fOpen is cleared only when Close succeeds.
					SerialCtrl.Dispose();
					fOpen = false;
				}
				return true;
			} catch (Exception) {
				return false;
			}
		}
		/// ＜summary＞
		/// データ送信
		/// SendData:送信データ(Byte配列)
		/// iTimeout:送信完了待ち時間(0:Wait無し)
		/// ＜/summary＞
		public bool Send(Byte[] SendData, int iOffset, int iLength, int iTimeout = 0) {
			if (!fOpen) return false;
			if (fError) { fError = false; return false; }

			try {
				// 送信
				SerialCtrl.Write(SendData, iOffset, iLength);
				return true;
			} catch (Exception) {
				return false;
			}
		}

		/// ＜summary＞
		/// データ受信
		/// iTimeout:受信完了待ち時間
		/// ＜/summary＞
		public byte[] Receive(int iTimeout, int RecSize = 4096, bool fAllDataRec = false) {
			if (!fOpen) return null;
			if (fError) { fError = false; return null; }

			byte[] r = new byte[RecSize];

			try {
				int iOffset = 0;
				long startTicks = System.DateTime.Now.Ticks;

				// Elapsed milliseconds since the call. With iTimeout of 0 or less the loop never
				// runs and null is returned.
				while ((System.DateTime.Now.Ticks - startTicks) / TimeSpan.TicksPerMillisecond < iTimeout) {
					// Bytes left in the port when ReadBuf was full raise no further event.
					BtPort_DataReceived(SerialCtrl, null);
					// Returns as soon as any bytes arrive, at most RecSize of them.
					if (!fAllDataRec) {
						int iPos = GetRececiveData(ref r, 0, RecSize);
						if (iPos > 0) {
							byte[] o = new byte[iPos];
							Array.Copy(r, 0, o, 0, iPos);
							return o;
						}
					} else {
						// Gathers bytes until exactly RecSize are held. If time runs out first,
						// null is returned and the bytes already taken from ReadBuf are lost.
						iOffset += GetRececiveData(ref r, iOffset, RecSize - iOffset);
						if (iOffset >= RecSize) {
							return r;
						}
					}
					// Polls every 10 ms instead of waiting on an event.
					System.Threading.Thread.Sleep(10);
				}
				return null;
			} catch (Exception) {
				return null;
			}
		}

		/// ＜summary＞
		/// ReadBufから指定byteの読み出し
		/// ＜/summary＞
		int GetRececiveData(ref byte[] Buffer, int iOffset, int MaxByte) {
			// ReadBufから要求サイズのデータを取得
			lock (lockObj) {
				if (ReadBuf.Count > 0) {
					// ReadBufから指定byteの読み出し
					int iPos = MaxByte < ReadBuf.Count ? MaxByte : ReadBuf.Count;
					Array.Copy(ReadBuf.ToArray(), 0, Buffer, iOffset, iPos);
					ReadBuf.RemoveRange(0, iPos);

					return iPos;
				}
			}
			return 0;
		}
	}
}
