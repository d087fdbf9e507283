/*
 * Keeps the client's chat connection and message history. Update pumps a TcpClient and sends a
 * heartbeat on a fixed real-time interval while logged in; it disconnects and reconnects when the
 * link, the login or a heartbeat reply is missing. Handlers registered with Protocol in Init turn
 * incoming server messages into Chat records, or into UI broadcasts and user-data changes. AddChat
 * appends those records to a capped list that callers read through Chats, Dirty and
 * GetNewChatIndex. Outgoing lines go through the Send methods, which send nothing while a server
 * ban is active. Instance must be read first, since only that path runs Init.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using UnityEngine;

using LitJson;

public class ChatCenter : MonoBehaviour
{
    /// <summary>
    /// One stored chat line. The handlers below set bBroadCast and bNeedChannelName for each
    /// message kind, and a delay above zero makes OnServerToChannel add the line later instead of
    /// at once.
    /// </summary>
    public class Chat
    {
        static public int s_counter = 0;

        public Chat()
        {

            // Each new Chat takes the next value of the shared static counter, so counters rise in
            // creation order (1, 2, 3...) across all chats, including ones that are dropped or
            // added later; GetNewChatIndex relies on this ordering.
            counter = ++s_counter;
        }

        /// <summary>
        /// Seconds to wait before the line is added to the history; only OnServerToChannel reads
        /// it, and the LegionBattleEnd case sets it to 600.
        /// </summary>
        public float delay;
        public int counter;     //发送数量编号（如冒泡聊天称用此编号来处理间隔）
        public Common.ChatMessageType type;
        public string    channelName;
        public bool      bIsSystem;
        public bool      bBroadCast = true;
        public bool      bNeedChannelName = true;
        public string    srcUID;
        public string    srcName;
        public string    dstName;
        public string    content;
        public System.DateTime time;
        

    }

    //私有成员
    TcpClient  m_objTcpClient = new TcpClient();
    /// <summary>
    /// Set by OnBan and cleared by a timer after the ban length; while true, every Send method
    /// returns without sending.
    /// </summary>
    bool m_bIsBan = false;
    /// <summary>
    /// Ban length in seconds as parsed from the last ban message; it is used only to schedule the
    /// unban.
    /// </summary>
    int m_n32BanTime;

    /// <summary>
    /// A second ChatCenter, such as one in a scene that is loaded again, destroys its whole
    /// GameObject so the persistent instance stays the only one. The first instance is found and
    /// set up lazily by Instance, not here.
    /// </summary>
    void Awake()
    {
        //临时采用这个方法解决多场景切换、类变量影响的问题
        if (_instance != null && _instance != this)
        {
            GameObject.DestroyImmediate(this.gameObject);
            return;
        }
    }

    /// <summary>
    /// True between ConnectChat and Disconnect; only then does Update check the heartbeat and
    /// reconnect.
    /// </summary>
    bool m_bAutoConnect = false;      //重连
    /// <summary>
    /// Set only by a successful login ack and cleared by Disconnect; Update treats a connection
    /// without it as broken and reconnects.
    /// </summary>
    bool m_bLogined = false;          //是否登陆成功

    /// <summary>
    /// Real-time stamp of the last heartbeat check or connect attempt, compared against
    /// Common.m_ChatHeartInterval.
    /// </summary>
    float m_fTimer = 0.0f;

    /// <summary>
    /// Holds one entry per heartbeat sent and not yet acknowledged. Only its count is used: a
    /// non-empty queue at the next interval forces a reconnect.
    /// </summary>
    Queue<float> m_queHeartBeatQueue;

    List<Chat> m_listChats;
    public List<Chat> Chats
    {
        get { return m_listChats; }
    }

    /// <summary>
    /// System lines with no text are dropped. Otherwise the line is appended and Dirty is raised.
    /// The oldest entries are then removed from the front until at most Common.CHAT_MAX_KEEP (100)
    /// remain, so the 101st line pushes out the first.
    /// </summary>
    void AddChat(Chat chat)
    {
        if (chat.bIsSystem && string.IsNullOrEmpty(chat.content))
        {
            return;
        }

        m_listChats.Add(chat);
        Dirty = true;

        while (m_listChats.Count > Common.CHAT_MAX_KEEP)
        {
            m_listChats.RemoveAt(0);
        }
    }

    /// <summary>
    /// Empties the history and lowers Dirty. The Chat counter is not reset, so later chats keep
    /// rising counters.
    /// </summary>
    public void ClearChat()
    {
        m_listChats.Clear();

        Dirty = false;
    }

    /// <summary>
    /// Returns the index of the first stored chat whose counter is greater than the given one,
    /// scanning back from the newest. With counters [5, 6, 7] and counter 6, i moves from 2 to 1,
    /// stops at 6 and returns 2. An empty list, or a list where every counter is greater, returns
    /// 0; a list with none greater returns Count.
    /// </summary>
    public int GetNewChatIndex(int counter)
    {
        int i=m_listChats.Count-1;
        while (i >= 0)
        {
            if (m_listChats[i].counter <= counter)
            {
                break;
            }
            --i;
        }

        return ++i;
    }

    bool m_bNoticeNewChat;
    /// <summary>
    /// Raised by AddChat and lowered by ClearChat; callers may also reset it through the public
    /// setter once they have shown the new lines.
    /// </summary>
    public bool Dirty
    {
        get
        {
            return m_bNoticeNewChat;
        }
        set
        {
            m_bNoticeNewChat = value;
        }
    }

    private static ChatCenter _instance = null;
    /// <summary>
    /// Finds an existing ChatCenter in the scene, or creates a new GameObject with one, then runs
    /// Init, names the object and keeps it across scene loads. This setup happens only on a read
    /// that finds _instance null, so Init runs only on this path.
    /// </summary>
    public static ChatCenter Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(ChatCenter)) as ChatCenter;

                if (_instance == null)
                {
                    GameObject gameObject = new GameObject();
                    _instance = gameObject.AddComponent<ChatCenter>();
                }
                
                //初始化
                _instance.Init();

                _instance.gameObject.name = "ChatCenter";
                DontDestroyOnLoad(_instance.gameObject);
            }
            return _instance;
        }
    }

    /// <summary>
    /// Creates the history list and heartbeat queue used by AddChat, Update and the handlers, and
    /// initializes the TCP client. It then binds each server message ID to its handler, which
    /// Protocol calls when that message arrives.
    /// </summary>
    void Init()
    {
        m_listChats = new List<Chat>();
        m_queHeartBeatQueue = new Queue<float>();

        m_objTcpClient.Init();
        //Register Message Handle
        Protocol.RegisterMsg((int)Protocol.MsgID.RMI_Return, OnReturnCode);
        Protocol.RegisterMsg((int)Protocol.MsgID.RMI_LoginAck, OnLoginAck);
        Protocol.RegisterMsg((int)Protocol.MsgID.RMI_HeartAck, OnHeartAck);
        Protocol.RegisterMsg((int)Protocol.MsgID.RMI_EnterChannelSucess, OnEnterChannelSucess);
        Protocol.RegisterMsg((int)Protocol.MsgID.RMI_EnterChannelFailure, EnterChannelFailure);
        Protocol.RegisterMsg((int)Protocol.MsgID.RMI_ServerToChannel, OnServerToChannel);
        Protocol.RegisterMsg((int)Protocol.MsgID.RMI_ServerToTarget, OnServerToTarget);
        Protocol.RegisterMsg((int)Protocol.MsgID.RMI_Ban, OnBan);
    }

    /// <summary>
    /// Private message: a SendToTarget header, then the target id, then the content after the
    /// sensitive-word filter, each added as a string to one Message that is sent and then closed.
    /// </summary>
    public void SendToTarget(string targetid, string content)
    {
        if (m_bIsBan)
        {
            return;
        }

        Protocol.SendToTarget msgInfo = new Protocol.SendToTarget(0);
        msgInfo.m_n32MessageType = (int)Common.ChatMessageType.ChatMessageType_Channel;

        Protocol.Message message = new Protocol.Message();
        message.AddObject(msgInfo);

        message.AddString(targetid);
        message.AddString(Singleton<LanguageSystem>.Instance.Sensitive.Filter(content));

        m_objTcpClient.Send(message.Result(), message.Length());
        message.Close();
    }

    /// <summary>
    /// Same layout as SendToTarget but with a SendToChannel header and the fixed channel name
    /// chat_world.
    /// </summary>
    public void SendToWorldChannel(string content)
    {
        if (m_bIsBan)
        {
            return;
        }

        Protocol.SendToChannel msgInfo = new Protocol.SendToChannel(0);
        msgInfo.m_n32MessageType = (int)Common.ChatMessageType.ChatMessageType_Channel;

        Protocol.Message message = new Protocol.Message();
        message.AddObject(msgInfo);
        message.AddString("chat_world");
        message.AddString(Singleton<LanguageSystem>.Instance.Sensitive.Filter(content));

        m_objTcpClient.Send(message.Result(), message.Length());
        message.Close();
    }

    /// <summary>
    /// Sends to the player's own legion channel, named Legion_ plus the legion id (id 42 gives
    /// Legion_42). A legion id of 0 means no legion, and nothing is sent.
    /// </summary>
    public void SendToLegion(string content)
    {
        if (m_bIsBan)
        {
            return;
        }

        if (UserData.Instance.Legion.LegionID == 0)
        {
            return;
        }

        Protocol.SendToChannel msgInfo = new Protocol.SendToChannel(0);
        msgInfo.m_n32MessageType = (int)Common.ChatMessageType.ChatMessageType_Channel;

        Protocol.Message message = new Protocol.Message();
        message.AddObject(msgInfo);

        message.AddString("Legion_" + UserData.Instance.Legion.LegionID);
        message.AddString(Singleton<LanguageSystem>.Instance.Sensitive.Filter(content));

        m_objTcpClient.Send(message.Result(), message.Length());
        message.Close();
    }

    /// <summary>
    /// Handles messages addressed to this player. Type 100 is a keyword notice passed to
    /// OnServerNotification, and 101 becomes a private line in the wisper channel. Types 200 and
    /// 201 become system lines in the legion and sys channels, 202 goes to OnLegionBattle, and
    /// other types are only logged. Every stored line has bBroadCast false, and the handler always
    /// returns true.
    /// </summary>
    bool OnServerToTarget(byte[] buffer)
    {
        Protocol.ServerToTarget ack = Protocol.ServerToTarget.Parse(buffer);

        switch (ack.m_n32MessageType)
        {
            case (int)Common.ChatMessageType.ChatMessageType_System:
                OnServerNotification(ack);
                DebugLog.Log(ack.src_name + "(" + ack.src_id + ") to " + ack.dst_name + " : " + ack.content);
                break;
            case (int)Common.ChatMessageType.ChatMessageType_Channel:
                {
                    Chat chat = new Chat();
                    chat.channelName = "wisper";
                    chat.bIsSystem = false;
                    chat.type = (Common.ChatMessageType)ack.m_n32MessageType;
                    chat.srcUID = ack.src_id;
                    chat.srcName = ack.src_name;
                    chat.dstName = ack.dst_name;
                    chat.content = ack.content;
                    chat.time = DateTime.Now;
                    chat.bBroadCast = false;
                    AddChat(chat);
                }
                break;
            case (int)Common.ChatMessageType.ChatMessageType_LegionChannelSystemMsg:
                {
                    Chat chat = new Chat();
                    chat.channelName = "legion";
                    chat.bIsSystem = true;
                    chat.type = (Common.ChatMessageType)ack.m_n32MessageType;
                    chat.srcUID = ack.src_id;
                    chat.srcName = ack.src_name;
                    chat.dstName = ack.dst_name;
                    chat.content = ack.content;
                    chat.time = DateTime.Now;
                    chat.bBroadCast = false;
                    AddChat(chat);
                }
                break;
            case (int)Common.ChatMessageType.ChatMessageType_AllChannelSystemMsg:
                {
                    Chat chat = new Chat();
                    chat.channelName = "sys";
                    chat.bIsSystem = true;
                    chat.type = (Common.ChatMessageType)ack.m_n32MessageType;
                    chat.srcUID = ack.src_id;
                    chat.srcName = ack.src_name;
                    chat.dstName = ack.dst_name;
                    chat.content = ack.content;
                    chat.time = DateTime.Now;
                    chat.bBroadCast = false;
                    AddChat(chat);
                }
                break;
            case (int)Common.ChatMessageType.ChatMessageType_LegionBattleMsg:
                OnLegionBattle(ack);
                break;
            default:
                Debug.Log("-------(): " + ack.m_n32MessageType);
                break;
        }

        return true;
    }
    
    /// <summary>
    /// Maps the channel message type to a channel name and system flag. Boss start, HP and award
    /// notices instead trigger their side effects and store nothing here, and unknown types are
    /// only logged. A non-null chat then gets the sender, target, content and time from the
    /// message.
    /// </summary>
    bool OnServerToChannel(byte[] buffer)
    {
        Protocol.ServerToChannel ack = Protocol.ServerToChannel.Parse(buffer);

        Chat chat = null;
        switch (ack.m_n32MessageType)
        {
            case (int)Common.ChatMessageType.ChatMessageType_System:
                {
                    chat = new Chat();
                    chat.channelName = "sys";
                    chat.bIsSystem = true;
                }
                break;
            case (int)Common.ChatMessageType.ChatMessageType_Channel:
                {
                    chat = new Chat();
                    // A channel message aimed at a Legion_ channel is kept only for the player's
                    // own legion: Legion_42 is dropped when the stored legion id is 7. The break
                    // leaves the switch with chat set to null, so nothing is added.
                    if (ack.dst_name.StartsWith("Legion_"))
                    {
                        string legionIDStr = ack.dst_name.Replace("Legion_", string.Empty);
                        if (UserData.Instance.Legion.LegionID != int.Parse(legionIDStr))
                        {
                            chat = null;
                            break;
                        }
                        chat.channelName = "legion";
                    }
                    else
                    {
                        chat.channelName = "world";
                    }
                    chat.bIsSystem = false;
                }
                break;
            case (int)Common.ChatMessageType.ChatMessageType_BossStartNotice:  //Boss开始提示
                OnWorldBossActive(ack);
                break;
            case (int)Common.ChatMessageType.ChatMessageType_BossComingNotice:  //Boss已到公告
                {
                    chat = new Chat();
                    chat.channelName = "sys";
                    chat.bIsSystem = true;
                }
                break;
            case (int)Common.ChatMessageType.ChatMessageType_BossHpNotice:      //Boss血量通知
                OnWorldBossHP(ack);
                break;
            case (int)Common.ChatMessageType.ChatMessageType_BossAwardNotice:  //Boss奖励
                OnWorldBossAward(ack);
                break;
            case (int)Common.ChatMessageType.ChatMessageType_LegionChannelMsg:
                {
                    chat = new Chat();
                    chat.channelName = "legion";
                    chat.bIsSystem = false;
                    break;
                }
            case (int)Common.ChatMessageType.ChatMessageType_LegionBattleEnd:
                {
                    chat = new Chat();
                    chat.channelName = "sys";
                    chat.bIsSystem = true;
                    chat.delay = 600.0f;        //10分钟后发送，避免玩家遇到贡献分奖励时间超过服务器结算时间。
                    DebugLog.Log("OnServerToChannel-LegionBattleEnd:  " + ack.src_name + "(" + ack.src_id + ") to " + ack.dst_name + " : " + ack.content);
                    break;
                }
            case (int)Common.ChatMessageType.ChatMessageType_CheckInLegionBattleEnding:
                {
                    chat = new Chat();
                    chat.channelName = "sys";
                    chat.bIsSystem = true;
                    DebugLog.Log("OnServerToChannel:  " + ack.src_name + "(" + ack.src_id + ") to " + ack.dst_name + " : " + ack.content);
                    break;
                }
            default:
                DebugLog.Log("OnServerToChannel(default):  " + ack.src_name + "(" + ack.src_id + ") to " + ack.dst_name + " : " + ack.content);
                break;
        }

        if (chat != null)
        {
            chat.type = (Common.ChatMessageType)ack.m_n32MessageType;
            chat.srcUID = ack.src_id;
            chat.srcName = ack.src_name;
            // A sender whose id starts with php and whose name equals that id gets an empty
            // display name.
            if (ack.src_id.StartsWith("php") && ack.src_name == ack.src_id)
            {
                chat.srcName = string.Empty;
            }
            chat.dstName = ack.dst_name;
            chat.content = ack.content;
            chat.time = DateTime.Now;

            // Delayed chats are added after delay seconds through GameClient.NextTick. Their
            // counter was taken at creation, so it is lower than the counters of lines added in
            // the meantime.
            if (chat.delay > 0.0f)
            {
                GameClient.Instance.NextTick(() =>
                {
                    AddChat(chat);
                }, chat.delay);            
            }
            else
            {
                AddChat(chat);
            }
            
        }
        
        return true;
    }

    /// <summary>
    /// After the fixed Protocol.Ban part, the ban message carries a 4-byte length and then that
    /// many UTF-8 bytes of text, which are parsed as the ban length in seconds.
    /// </summary>
    bool OnBan(byte[] buffer)
    {
        int len = Marshal.SizeOf(typeof(Protocol.Ban));
        int strCount = (int)Protocol.BytesToStruct(buffer, len, typeof(int));
        // Skips the 4-byte length so the string is read from the byte right after it.
        len += 4;
        string banTimeStr = Encoding.UTF8.GetString(buffer, len, strCount);
        m_n32BanTime = int.Parse(banTimeStr);
        DebugLog.Log(" ban time " + m_n32BanTime);
        // No line is sent until the ban's seconds have passed.
        m_bIsBan = true;
        // Schedules the flag to return to false after the parsed number of seconds.
        GameClient.Instance.NextTick(() => { m_bIsBan = false; }, m_n32BanTime);
        return true;
    }

    /// <summary>
    /// Pumps the TCP client every frame. While auto-connect is on, once per heartbeat interval (5
    /// seconds of real time) it sends a heartbeat if the link is up, the login succeeded and the
    /// previous heartbeat was answered. If any of those is missing, it disconnects and reconnects.
    /// </summary>
    void Update()
    {
        m_objTcpClient.Update();

        if (m_bAutoConnect)
        {
            if ( (Time.realtimeSinceStartup - m_fTimer) > Common.m_ChatHeartInterval)
            {
                m_fTimer = Time.realtimeSinceStartup;

                if (m_objTcpClient.isConnected() && m_bLogined && m_queHeartBeatQueue.Count == 0)
                {
                    SendHeart();
                    return;
                }

                // Disconnect turns auto-connect off, so ConnectChat must follow to turn it back on
                // and restart the timer.
                Disconnect();
                ConnectChat();
            }
        }
    }

    /// <summary>
    /// Starts chat: turns on the reconnect loop in Update, resets its timer and begins a connection
    /// attempt.
    /// </summary>
    public void ConnectChat()
    {
        m_bAutoConnect = true;
        m_fTimer = Time.realtimeSinceStartup;
        Connect();
    }

    /// <summary>
    /// Clears outstanding heartbeats first, even when already connected, so a new session is not
    /// judged by earlier ones. A connection needs both the chat IP and port from UserPassportData;
    /// the port string is parsed as an int.
    /// </summary>
    void Connect()
    {
        m_queHeartBeatQueue.Clear();
        if (m_objTcpClient.isConnected())
        {
            return;
        }

        if (string.IsNullOrEmpty(UserPassportData.ChatPort) ||
            string.IsNullOrEmpty(UserPassportData.ChatIP))
        {
            DebugLog.LogError("Connect Chat Server Error: No Passport");
            return;
        }
        m_objTcpClient.Connect(UserPassportData.ChatIP, int.Parse(UserPassportData.ChatPort));
    }
    /// <summary>
    /// Also stops the reconnect loop; after this, Update only pumps the client until ConnectChat is
    /// called again.
    /// </summary>
    public void Disconnect()
    {
        m_bAutoConnect = false;
        m_bLogined = false;
        m_objTcpClient.Disconnect();
        
    }

    /// <summary>
    /// Reads the header and, for a return message, the int code right after it. A duplicate login
    /// disconnects without reconnecting and shows a box whose confirm logs out. A not-logged-in
    /// code is only logged; Update reconnects later because m_bLogined is still false. An offline
    /// target adds a local private notice with localized text and no sender. Other codes are
    /// ignored.
    /// </summary>
    bool OnReturnCode(byte[] buffer)
    {
        Protocol.NullMsg ack = (Protocol.NullMsg)Protocol.BytesToStruct(buffer, typeof(Protocol.NullMsg));
        int headLen = Marshal.SizeOf(typeof(Protocol.NullMsg));
        switch(ack.head.type)
        {
            case (int)Protocol.MsgID.RMI_Return:
                {
                    int ackCode = (int)Protocol.BytesToStruct(buffer, headLen, typeof(int));
                    switch (ackCode)
                    {
                        case (int)Common.ChatErrorType.ChatErrorType_Login_Again:
                            DebugLog.Log("*****error*****error*****player will live game*****error*****error*****");
                            Disconnect();
                            UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate(GameObject layer)
                            {
                                layer.GetComponent<Alpha_MsgBox>().Init("chat_dup_login", "dialog_sclose");
                                layer.GetComponent<Alpha_MsgBox>().SetCallback(OnErrorConfirm);
                            });

                            break;
                        case (int)Common.ChatErrorType.ChatErrorType_NO_Login:
                            DebugLog.Log("player doesn't login, will reconnect Chat Server");
                            break;
                        case (int)Common.ChatErrorType.ChatErrorType_Target_OffLine:
                             {
                                 Chat chat = new Chat();
                                 chat.channelName = "wisper";
                                 chat.type = Common.ChatMessageType.ChatMessageType_Channel;
                                 chat.bIsSystem = false;
                                 chat.bBroadCast = false;
                                 chat.bNeedChannelName = false;
                                 chat.content = Singleton<LanguageSystem>.Instance.IDTable.GetUIString("Chat_pri_fail");
                                 chat.time = DateTime.Now;
                                 AddChat(chat);
                             }
                            break;
                    }

                }
                break;
        }
        
        return true;
    }
    /// <summary>
    /// The int after the header is the login result. Any other code returns false and leaves
    /// m_bLogined false, so the next Update interval reconnects. On success it starts the heartbeat
    /// cycle and joins the legion channel. It also adds a localized welcome line, but only while
    /// the history is empty.
    /// </summary>
    bool OnLoginAck(byte[] buffer)
    {
        int headLen = Marshal.SizeOf(typeof(Protocol.NullMsg));
        int ackCode = (int)Protocol.BytesToStruct(buffer, headLen, typeof(int));
        if (ackCode != (int)Common.ChatLoginCode.ChatLoginCode_Sucess)
        {
            return false;
        }
        m_bLogined = true;

        SendHeart();
        EnterChannel();

        if (Chats.Count == 0)
        {
            Chat chat = new Chat();
            chat.bIsSystem = true;
            chat.channelName = "sys";
            chat.bBroadCast = false;
            chat.content = Singleton<LanguageSystem>.Instance.IDTable.GetUIString("chat_welcome");
            AddChat(chat);
        }

        return true;
    }

    /// <summary>
    /// Joins the channel Legion_&lt;id&gt; so that legion lines arrive; a player with legion id 0
    /// joins nothing.
    /// </summary>
    void EnterChannel()
    {
        if (UserData.Instance.Legion.LegionID == 0)
        {
            return;
        }
        Protocol.EnterChannel enterChannel= new Protocol.EnterChannel(0);
        string channelName = "Legion_" + UserData.Instance.Legion.LegionID;

        Protocol.Message message = new Protocol.Message();
        message.AddObject(enterChannel);

        message.AddString(channelName);

        m_objTcpClient.Send(message.Result(), message.Length());

        message.Close();
    }

    /// <summary>
    /// Each ack removes one outstanding heartbeat; an ack with none outstanding only logs a
    /// warning.
    /// </summary>
    bool OnHeartAck(byte[] buffer)
    {
        if (m_queHeartBeatQueue.Count == 0)
        {
            DebugLog.LogWarning("Error: HeartBeat ack not respond to a req");
            return true;
        }
        m_queHeartBeatQueue.Dequeue();

        return true;
    }

    bool OnGetLiveFriendList(byte[] buffer)
    {
        Protocol.FriendsListLive ack = (Protocol.FriendsListLive)Protocol.BytesToStruct(buffer, typeof(Protocol.FriendsListLive));
        DebugLog.Log("Live Friends " + ack.head.size +
                            " " + ack.m_n32FriendsCnt);

        return true;
    }

    /// <summary>
    /// The channel name follows the fixed struct and a 4-byte field. head.size counts the bytes
    /// after the size field itself, so the name's length is head.size plus the size field's width,
    /// minus the struct and the 4 bytes. With a 12-byte struct, a 4-byte size field and head.size
    /// 20, the message is 24 bytes and the name is the 8 bytes from offset 16.
    /// </summary>
    bool OnEnterChannelSucess(byte[] buffer)
    {
        Protocol.EnterChannelSucess ack = (Protocol.EnterChannelSucess)Protocol.BytesToStruct(buffer, typeof(Protocol.EnterChannelSucess));
        int headLen = Marshal.SizeOf(typeof(Protocol.EnterChannelSucess));
        string channelName = System.Text.Encoding.UTF8.GetString(buffer, headLen + 4, ack.head.size + 
            Marshal.SizeOf(ack.head.size.GetType()) - headLen - 4);

        DebugLog.Log("Enter Channel " + channelName + " Sucess");
        return true;
    }


    /// <summary>
    /// Reads the channel name with the same offset and length rule as OnEnterChannelSucess and only
    /// logs it.
    /// </summary>
    bool EnterChannelFailure(byte[] buffer)
    {
        Protocol.EnterChannelFailure ack = (Protocol.EnterChannelFailure)Protocol.BytesToStruct(buffer, typeof(Protocol.EnterChannelFailure));
        int headLen = Marshal.SizeOf(typeof(Protocol.EnterChannelFailure));
        string channelName = System.Text.Encoding.UTF8.GetString(buffer, headLen + 4, ack.head.size +
                Marshal.SizeOf(ack.head.size.GetType()) - headLen - 4);
        DebugLog.Log("Enter Channel " + channelName + " Failure");
        return true;
    }

    /// <summary>
    /// Queues the send time before sending, so the reply handled in OnHeartAck has an entry to
    /// remove. head.size is the struct size minus the size field, the same rule the enter-channel
    /// handlers use when reading.
    /// </summary>
    void SendHeart()
    {
        m_queHeartBeatQueue.Enqueue(Time.realtimeSinceStartup);


        Protocol.Heart msgHeart = new Protocol.Heart(0);

        msgHeart.head.size = Marshal.SizeOf(typeof(Protocol.Heart)) - Marshal.SizeOf(msgHeart.head.size.GetType());

        byte[] buffer = Protocol.StructToBytes(msgHeart);
        m_objTcpClient.Send(buffer, Marshal.SizeOf(typeof(Protocol.Heart)));
    }

    #region TcpClient Operate

    /// <summary>
    /// Acts on the keyword carried as content. joinlegion and outlegion reload the legion over
    /// HTTP, box and friend raise counters in UserData, pay reloads user info, and boss and thieve
    /// notify the UI. exitlegion and unknown keywords do nothing.
    /// </summary>
    void OnServerNotification(Protocol.ServerToTarget ack)
    {
        switch(ack.content)
        {
            case "boss":   //世界Boss战结束
                {
                    UISystem.Instance.BroadcastMessage("OnFightEnd");
                }
                break;
            case "joinlegion":
                HttpClient.Instance.Request("legion.php?do=GetUserLegion", null, OnAckUserLegion);
                break;
            case "exitlegion":
                break;
            case "outlegion":
                HttpClient.Instance.Request("legion.php?do=GetUserLegion", null, OnAckUserLegion);
                break;
            case "box":
                ++UserData.Instance.Info.SalaryCount;
                break;
            case "thieve":
                UISystem.Instance.Root.BroadcastMessage("CreateThievesNotice");
                break;
            case "friend":
                ++UserData.Instance.Info.FriendApplyNum;
                break;
            case "pay":
                UserData.Instance.RequestUserInfo();
                break;
        }
    }

    void PopLegionHint()
    {
    }

    /// <summary>
    /// Ignores network and server failures. Otherwise it replaces the stored legion and tells the
    /// UI whether the player now has one (id 0 means none). It then shows a box with the legion
    /// name as the first format parameter.
    /// </summary>
    void OnAckUserLegion(Response res)
    {
        if (res.NetError ||
            !res.Success)
        {
            return;
        }

        UserData.Instance.Legion = new UserLegion(res.Data);
        string[] param = new string[1];
        if (UserData.Instance.Legion.LegionID == 0)
        {
            param[0] = UserData.Instance.Legion.LegionName;
            UISystem.Instance.BroadcastMessage("Chat_RejectLegion");
        }
        else
        {
            param[0] = UserData.Instance.Legion.LegionName;
            UISystem.Instance.BroadcastMessage("Chat_EnterLegion");
        }

        UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate(GameObject layer)
        {
            Alpha_MsgBox msg = layer.GetComponent<Alpha_MsgBox>();
            msg.setFormatInfo(param);
            if (UserData.Instance.Legion.LegionID == 0)
            {
                msg.Init("chat_exitlegion", "dialog_sclose");
            }
            else
            {
                msg.Init("chat_joinlegion", "dialog_sclose");
            }
        });
    }

    /// <summary>
    /// Logs the message and passes its content to the UI as the argument of
    /// OnLegionBattlePersonChange.
    /// </summary>
    void OnLegionBattle(Protocol.ServerToTarget ack)
    {
        DebugLog.Log("OnServerToTarget:  " + ack.src_name + "(" + ack.src_id + ") to " + ack.dst_name + " : " + ack.content);
        UISystem.Instance.BroadcastMessage("OnLegionBattlePersonChange", ack.content);
    }

    /// <summary>
    /// Only marks the world boss as active in user data; no chat line is stored.
    /// </summary>
    void OnWorldBossActive(Protocol.ServerToChannel ack)
    {
        UserData.Instance.Info.Boss = true;
    }

    /// <summary>
    /// Passes the content to the UI unchanged; no chat line is stored.
    /// </summary>
    void OnWorldBossHP(Protocol.ServerToChannel ack)
    {
        UISystem.Instance.BroadcastMessage("OnBossHPChange", ack.content);
    }

    /// <summary>
    /// Builds a system line without a channel label. Its text is built from the award JSON in
    /// content, and the sender name follows the same php rule as OnServerToChannel.
    /// </summary>
    void OnWorldBossAward(Protocol.ServerToChannel ack)
    {
        Chat chat = new Chat();
        chat.bNeedChannelName = false;
        chat.channelName = "sys";
        chat.bIsSystem = true;
        chat.type = (Common.ChatMessageType)ack.m_n32MessageType;
        chat.srcUID = ack.src_id;
        chat.srcName = ack.src_name;
        if (ack.src_id.StartsWith("php") && ack.src_name == ack.src_id)
        {
            chat.srcName = string.Empty;
        }

        chat.dstName = ack.dst_name;
        chat.content = GetBossAwardMsg(ack.content);

        chat.time = DateTime.Now;
        AddChat(chat);
    }

    /// <summary>
    /// Starts from the localized bossAwardBegin text and adds one line per RankAwards entry. The
    /// award type picks a template, and card and rune awards replace the value with a link showing
    /// the item name. The template is filled with $0 as a link to the player, $1 as the value and
    /// $2 as the Honor field.
    /// </summary>
    string GetBossAwardMsg(string content)
    {
        string award = Singleton<LanguageSystem>.Instance.IDTable.GetUIString("bossAwardBegin");

        JsonData awardObj = JsonMapper.ToObject(content);
        JsonData rankList = awardObj["RankAwards"];
        for (int i = 0; i < rankList.Count; ++i)
        {
            award += "\n";
            int type = int.Parse(rankList[i]["AwardType"].ToString());
            string id = string.Empty;
            string awardValue = rankList[i]["AwardValue"].ToString();
            switch (type)
            {
                case (int)RankAwardType.COINS:
                    id = "bossAwardCoinLine";
                    break;
                case (int)RankAwardType.MONEY:
                    id = "bossAwardMoneyLine";
                    break;
                case (int)RankAwardType.NOTE:
                    id = "bossAwardNoteLine";
                    break;
                case (int)RankAwardType.CUSTOM_CARD:
                    id = "bossAwardLine";
                    string cardID = rankList[i]["AwardValue"].ToString();
                    CardInfo card = Singleton<CardDataBase>.Instance.GetCardForID(cardID);
                    awardValue = "<a href=\"event:card_" + card.CardId + "\"><u>[" + card.CardName + "]</u></a>";
                    break;
                case (int)RankAwardType.CUSTOM_RUNE:
                    id = "bossAwardLine";
                    string runeId = rankList[i]["AwardValue"].ToString();
                    RuneInfo rune = Singleton<RuneDataBase>.Instance.GetRuneForID(runeId);
                    awardValue = "<a href=\"event:card_" + rune.RuneId + "\"><u>[" + rune.RuneName + "]</u></a>";
                    break;
            }
            // A type outside the switch leaves id empty, so that entry adds only the newline.
            if (!string.IsNullOrEmpty(id))
            {
                string[] fillStr = new string[3];
                string nickName = rankList[i]["NickName"].ToString();
                string uid = rankList[i]["Uid"].ToString();
                fillStr[0] = "<a href=\"event:user_" + uid + "\"><u>" + nickName + "</u></a>";
                fillStr[1] = awardValue;
                fillStr[2] = rankList[i]["Honor"].ToString();
                string fill = Singleton<LanguageSystem>.Instance.IDTable.GetUIString(id);
                award += Common.FillString(fill, fillStr);
            }
        }

        // LastAwards is an optional single object, not an array. Its line uses bossAwardEnd, with
        // $1 set to the localized Award_<type> label followed by the value.
        if (awardObj.Contains("LastAwards"))
        {
            award += "\n"; 
            rankList = awardObj["LastAwards"];
            int type = int.Parse(rankList["AwardType"].ToString());
            string id = "bossAwardEnd";
            string typeStr = Singleton<LanguageSystem>.Instance.IDTable.GetUIString("Award_" + type.ToString());
            string awardValue = rankList["AwardValue"].ToString();
            string[] fillStr = new string[2];
            string nickName = rankList["NickName"].ToString();
            string uid = rankList["Uid"].ToString();
            fillStr[0] = "<a href=\"event:user_" + uid + "\"><u>" + nickName + "</u></a>";
            fillStr[1] = typeStr + awardValue;
            string fill = Singleton<LanguageSystem>.Instance.IDTable.GetUIString(id);
            award += Common.FillString(fill, fillStr);
        }

        return award;
    }

    #endregion

    /// <summary>
    /// Called when the duplicate-login box is confirmed; it logs out whatever ret holds.
    /// </summary>
    private void OnErrorConfirm(int ret)
    {
        GameClient.Instance.Logout();
    }

}
