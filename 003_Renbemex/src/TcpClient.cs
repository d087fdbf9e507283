using System;
using System.Net.Sockets;

/// <summary>
/// The connection to the chat server: it connects and logs the user in, sends whole messages and,
/// each frame, hands every whole message received to the handler Protocol holds for its type.
/// </summary>
public class TcpClient
{
	private Socket m_pobjSocket = null;

	private byte[] m_pobjReceived;

	private int m_n32Received;

	public void Init()
	{
		m_pobjReceived = new byte[4096];
		m_n32Received = 0;
	}

	/// <summary>Connects and sends the login, which the server answers with RMI_LoginAck.</summary>
	public void Connect(string ip, int port)
	{
		Disconnect();
		try
		{
			m_pobjSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			m_pobjSocket.NoDelay = true;
			m_pobjSocket.Connect(ip, port);
		}
		catch (SocketException e)
		{
			DebugLog.LogWarning("Connect Chat Server Error: " + e.Message);
			Disconnect();
			return;
		}

		Protocol.Message message = new Protocol.Message();
		message.AddObject(new Protocol.Login(0));
		message.AddString(UserData.Instance.Info.UID);
		message.AddString(UserData.Instance.Info.NickName);
		message.AddString(Common.m_ChatKey);
		Send(message.Result(), message.Length());
		message.Close();
	}

	public bool isConnected()
	{
		return m_pobjSocket != null && m_pobjSocket.Connected;
	}

	public void Send(byte[] buffer, int length)
	{
		if (!isConnected())
		{
			return;
		}
		try
		{
			m_pobjSocket.Send(buffer, 0, length, SocketFlags.None);
		}
		catch (SocketException e)
		{
			DebugLog.LogWarning("Chat Server lost: " + e.Message);
			Disconnect();
		}
	}

	/// <summary>Reads what has arrived and hands on each whole message; a part stays for the next frame.</summary>
	public void Update()
	{
		if (!isConnected())
		{
			return;
		}
		Socket socket = m_pobjSocket;
		bool closed = false;
		try
		{
			while (!closed && socket.Poll(0, SelectMode.SelectRead))
			{
				if (m_n32Received == m_pobjReceived.Length)
				{
					Array.Resize(ref m_pobjReceived, m_pobjReceived.Length * 2);
				}
				int n32Read = socket.Receive(m_pobjReceived, m_n32Received, m_pobjReceived.Length - m_n32Received, SocketFlags.None);
				closed = n32Read == 0;
				m_n32Received += n32Read;
			}
		}
		catch (SocketException e)
		{
			DebugLog.LogWarning("Chat Server lost: " + e.Message);
			closed = true;
		}

		while (socket == m_pobjSocket && m_n32Received >= 4)
		{
			int length = (int)Protocol.BytesToStruct(m_pobjReceived, typeof(int)) + 4;
			if (m_n32Received < length)
			{
				break;
			}
			byte[] message = new byte[length];
			Array.Copy(m_pobjReceived, message, length);
			m_n32Received -= length;
			Array.Copy(m_pobjReceived, length, m_pobjReceived, 0, m_n32Received);
			Protocol.Dispatch(message);
		}
		if (closed && socket == m_pobjSocket)
		{
			Disconnect();
		}
	}

	public void Disconnect()
	{
		if (m_pobjSocket != null)
		{
			m_pobjSocket.Close();
			m_pobjSocket = null;
		}
		m_n32Received = 0;
	}
}
