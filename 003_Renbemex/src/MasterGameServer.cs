/*
 * Read-only view of one game-server entry from a master-server reply. It keeps the JsonData it is
 * given, and each property returns the field with the same key as a string, read afresh on every
 * access.
 */
using LitJson;

public class MasterGameServer
{
    private JsonData m_pobjData = null;

    public MasterGameServer(JsonData data)
    {
        m_pobjData = data;
    }

    public string GS_ID
    {
        get { return m_pobjData["GS_ID"].ToString(); }
    }

    public string GS_STATUS
    {
        get { return m_pobjData["GS_STATUS"].ToString(); }
    }

    public string GS_CHAT_IP
    {
        get { return m_pobjData["GS_CHAT_IP"].ToString(); }
    }

    public string GS_CHAT_PORT
    {
        get { return m_pobjData["GS_CHAT_PORT"].ToString(); }
    }

    public string GS_NAME
    {
        get { return m_pobjData["GS_NAME"].ToString(); }
    }

    public string GS_IP
    {
        get { return m_pobjData["GS_IP"].ToString(); }
    }

}
