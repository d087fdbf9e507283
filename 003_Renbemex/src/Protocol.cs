using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// The chat server's messages. Each is a 4-byte size (the bytes after the size), a 4-byte type
/// (MsgID), the rest of its struct in the declared layout, then its strings, each a 4-byte length
/// and UTF-8 bytes; numbers in the device's byte order. The handler registered for a type gets the
/// whole message.
/// </summary>
public static class Protocol
{
	public delegate bool MsgHandler(byte[] buffer);

	public enum MsgID
	{
		RMI_Return = 1,
		RMI_Login,
		RMI_LoginAck,
		RMI_Heart,
		RMI_HeartAck,
		RMI_EnterChannel,
		RMI_EnterChannelSucess,
		RMI_EnterChannelFailure,
		RMI_SendToChannel,
		RMI_ServerToChannel,
		RMI_SendToTarget,
		RMI_ServerToTarget,
		RMI_Ban,
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct Head
	{
		public int size;
		public int type;

		public Head(int size, MsgID type)
		{
			this.size = size;
			this.type = (int)type;
		}
	}

	/// <summary>A message's head alone; RMI_Return and RMI_LoginAck carry a code after it.</summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct NullMsg
	{
		public Head head;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct Heart
	{
		public Head head;

		public Heart(int size)
		{
			head = new Head(size, MsgID.RMI_Heart);
		}
	}

	/// <summary>Followed by the user's id, nickname and the chat key.</summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct Login
	{
		public Head head;

		public Login(int size)
		{
			head = new Head(size, MsgID.RMI_Login);
		}
	}

	/// <summary>Followed by the channel's name.</summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct EnterChannel
	{
		public Head head;

		public EnterChannel(int size)
		{
			head = new Head(size, MsgID.RMI_EnterChannel);
		}
	}

	/// <summary>Followed by the channel's name.</summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct EnterChannelSucess
	{
		public Head head;
	}

	/// <summary>Followed by the channel's name.</summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct EnterChannelFailure
	{
		public Head head;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct FriendsListLive
	{
		public Head head;
		public int m_n32FriendsCnt;
	}

	/// <summary>Followed by the seconds of the ban, as text.</summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct Ban
	{
		public Head head;
	}

	/// <summary>Followed by the target user's id and the content.</summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct SendToTarget
	{
		public Head head;
		public int m_n32MessageType;

		public SendToTarget(int size)
		{
			head = new Head(size, MsgID.RMI_SendToTarget);
			m_n32MessageType = 0;
		}
	}

	/// <summary>Followed by the channel's name and the content.</summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct SendToChannel
	{
		public Head head;
		public int m_n32MessageType;

		public SendToChannel(int size)
		{
			head = new Head(size, MsgID.RMI_SendToChannel);
			m_n32MessageType = 0;
		}
	}

	/// <summary>A line to the user: its type, then the sender's id and name, the target's name and the content.</summary>
	public struct ServerToTarget
	{
		public Head head;
		public int m_n32MessageType;
		public string src_id;
		public string src_name;
		public string dst_name;
		public string content;

		public static ServerToTarget Parse(byte[] buffer)
		{
			ServerToTarget msg = new ServerToTarget();
			msg.head = (Head)BytesToStruct(buffer, typeof(Head));
			msg.m_n32MessageType = (int)BytesToStruct(buffer, 8, typeof(int));
			string[] strings = ReadStrings(buffer, 12, 4);
			msg.src_id = strings[0];
			msg.src_name = strings[1];
			msg.dst_name = strings[2];
			msg.content = strings[3];
			return msg;
		}
	}

	/// <summary>A line to a channel, laid out as ServerToTarget; the target is the channel's name.</summary>
	public struct ServerToChannel
	{
		public Head head;
		public int m_n32MessageType;
		public string src_id;
		public string src_name;
		public string dst_name;
		public string content;

		public static ServerToChannel Parse(byte[] buffer)
		{
			ServerToChannel msg = new ServerToChannel();
			msg.head = (Head)BytesToStruct(buffer, typeof(Head));
			msg.m_n32MessageType = (int)BytesToStruct(buffer, 8, typeof(int));
			string[] strings = ReadStrings(buffer, 12, 4);
			msg.src_id = strings[0];
			msg.src_name = strings[1];
			msg.dst_name = strings[2];
			msg.content = strings[3];
			return msg;
		}
	}

	/// <summary>A message being written: its structs and strings, the size filled in by Result.</summary>
	public class Message
	{
		private MemoryStream m_pobjStream = new MemoryStream();

		public void AddObject(object obj)
		{
			byte[] bytes = StructToBytes(obj);
			m_pobjStream.Write(bytes, 0, bytes.Length);
		}

		public void AddString(string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			AddObject(bytes.Length);
			m_pobjStream.Write(bytes, 0, bytes.Length);
		}

		public byte[] Result()
		{
			byte[] bytes = m_pobjStream.ToArray();
			Array.Copy(StructToBytes(bytes.Length - 4), bytes, 4);
			return bytes;
		}

		public int Length()
		{
			return (int)m_pobjStream.Length;
		}

		public void Close()
		{
			m_pobjStream.Close();
		}
	}

	private static Dictionary<int, MsgHandler> s_dictHandlers = new Dictionary<int, MsgHandler>();

	/// <summary>The handler of a message type; a later one takes its place.</summary>
	public static void RegisterMsg(int type, MsgHandler handler)
	{
		s_dictHandlers[type] = handler;
	}

	/// <summary>Hands a whole message to the handler of its type; false when there is none or it fails.</summary>
	public static bool Dispatch(byte[] buffer)
	{
		int type = (int)BytesToStruct(buffer, 4, typeof(int));
		MsgHandler handler;
		if (!s_dictHandlers.TryGetValue(type, out handler))
		{
			DebugLog.LogWarning("No handler for chat message " + type);
			return false;
		}
		return handler(buffer);
	}

	public static object BytesToStruct(byte[] buffer, Type type)
	{
		return BytesToStruct(buffer, 0, type);
	}

	public static object BytesToStruct(byte[] buffer, int offset, Type type)
	{
		int size = Marshal.SizeOf(type);
		IntPtr ptr = Marshal.AllocHGlobal(size);
		try
		{
			Marshal.Copy(buffer, offset, ptr, size);
			return Marshal.PtrToStructure(ptr, type);
		}
		finally
		{
			Marshal.FreeHGlobal(ptr);
		}
	}

	public static byte[] StructToBytes(object obj)
	{
		int size = Marshal.SizeOf(obj);
		byte[] bytes = new byte[size];
		IntPtr ptr = Marshal.AllocHGlobal(size);
		try
		{
			Marshal.StructureToPtr(obj, ptr, false);
			Marshal.Copy(ptr, bytes, 0, size);
		}
		finally
		{
			Marshal.FreeHGlobal(ptr);
		}
		return bytes;
	}

	private static string[] ReadStrings(byte[] buffer, int offset, int count)
	{
		string[] strings = new string[count];
		for (int i = 0; i < count; i++)
		{
			int length = (int)BytesToStruct(buffer, offset, typeof(int));
			strings[i] = Encoding.UTF8.GetString(buffer, offset + 4, length);
			offset += 4 + length;
		}
		return strings;
	}
}
