// Stand-in for ZALDEFEN.CM.Net.SocketCommunication, the maker's TCP client library, which no
// registry serves. A plain TCP client over System.Net.Sockets with the members ComStruct calls.
using System;
using System.IO;
using System.Net.Sockets;

namespace ZALDEFEN.CM.Net
{
	public class SocketCommunication : IDisposable
	{
		private Socket m_Socket;

		/// <summary>
		/// Connects to host:port; false when nothing listens there or the host is unknown.
		/// </summary>
		public bool Open(string host, int port)
		{
			Close();
			try
			{
				m_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				m_Socket.NoDelay = true;
				m_Socket.Connect(host, port);
				return true;
			}
			catch (Exception)
			{
				Close();
				return false;
			}
		}

		/// <summary>
		/// Sends all bytes; throws when the link is gone.
		/// </summary>
		public void Send(byte[] data)
		{
			if (m_Socket == null)
				throw new IOException("not connected");
			int sent = 0;
			while (sent < data.Length)
				sent += m_Socket.Send(data, sent, data.Length - sent, SocketFlags.None);
		}

		/// <summary>
		/// Reads at most size bytes into buffer, waiting up to timeout ms: the count read, 0 when
		/// nothing arrived in time; throws when the peer has closed the link.
		/// </summary>
		public int ReceiveTimer(byte[] buffer, int size, int timeout)
		{
			if (m_Socket == null)
				throw new IOException("not connected");
			if (!m_Socket.Poll(timeout * 1000, SelectMode.SelectRead))
				return 0;
			int n = m_Socket.Receive(buffer, 0, Math.Min(size, buffer.Length), SocketFlags.None);
			if (n == 0)
				throw new IOException("connection closed by peer");
			return n;
		}

		public void Close()
		{
			if (m_Socket == null)
				return;
			try { m_Socket.Shutdown(SocketShutdown.Both); } catch (Exception) { }
			m_Socket.Close();
			m_Socket = null;
		}

		public void Dispose()
		{
			Close();
		}
	}
}
