/*
 * Fills the player profile panel from UserData.Instance.Info through write-only properties, each
 * writing straight into one label. updateUserInfo refreshes name, experience, stats, server name
 * and the head image. updateAck finds the default card group and shows its 1-based number, attack
 * and energy. The head image loads through one loader handle that is reloaded when the application
 * resumes.
 */
using UnityEngine;

public class UICardUserInfo : MonoBehaviour {

	public UILabel m_uilabHeroName;
	public UILabel m_uilabExpNum;
	public UISprite m_uisprExpRed;
    public UILabel m_uilabHP;
    public UILabel m_uilabCost;
    public UILabel m_uilabGroupID;
    public UILabel m_uilabAck;
    public UILabel m_uilabEnergy;
    public StringIDLabel m_stringIDServerName;
    public UILabel m_uilabServerName;
    public UILabel m_uilabLevel;
    public UITexture m_uitexHeadImg;

    private ResourceSystem.Loader m_pobjLoader;
	// Use this for initialization
	void Awake () {
        // Sets the string ID of the caption label next to the server name.
        m_stringIDServerName.stringID = "所在服务器";
	}

	public void updateUserInfo(){
		UserInfo userInfo = UserData.Instance.Info;
		HeroName = userInfo.NickName;
		// Experience still needed to reach the next level.
		ExpNum = userInfo.NextExp - userInfo.Exp;
		// Progress within the current level, e.g. PrevExp 100, Exp 150, NextExp 200 gives 50/100 =
		// 0.5 fill. The float casts stop integer division from rounding every partial value down
		// to 0.
		ExpVal = (float)(userInfo.Exp-userInfo.PrevExp)/(float)(userInfo.NextExp-userInfo.PrevExp);
        Hp = userInfo.HP;
        Cost = userInfo.LeaderShip;
        Energy = userInfo.Energy;
        Level = userInfo.Level;
        ServerName = UserPassportData.ServerName;

        // The sex argument is 0 for male and 1 otherwise, and is passed as text into the head
        // image path.
        HeadTexID(userInfo.Avatar, userInfo.isMale ? 0 : 1);
    }

    /// <summary>
    /// If no group ID matches the default group, the group number, attack and energy labels keep
    /// their previous values.
    /// </summary>
    public void updateAck()
    {
        UserInfo userInfo = UserData.Instance.Info;
        string[] ids = UserData.Instance.CardGroup.GetUserCardGroupIDs();
        for (int i = 0; i < ids.Length;++i )
        {
            if (ids[i] == userInfo.DefaultGroup)
            {
                GroupID = i+1;
                Attack = UserData.Instance.CardGroup.GetAttack(ids[i]);
                Energy = UserData.Instance.CardGroup.GetEnergy(ids[i]);
                break;
            }
        }
        ServerName = UserPassportData.ServerName;
    }

	public string HeroName
	{
		set { m_uilabHeroName.text = value; }
	}
	public int ExpNum
	{
		set {  m_uilabExpNum.text = value.ToString(); }
	}
	public float ExpVal
	{
		set { m_uisprExpRed.fillAmount=value; }
	}
    public int Hp
    {
        set { m_uilabHP.text = value.ToString(); }
    }
    public int Cost
    {
        set { m_uilabCost.text = value.ToString(); }
    }
    public int GroupID
    {
        set { m_uilabGroupID.text = value.ToString(); }
    }
    public int Attack
    {
        set { m_uilabAck.text = value.ToString(); }
    }
    public int Energy
    {
        set { m_uilabEnergy.text = value.ToString(); }
    }
    public int Level
    {
        set { m_uilabLevel.text = value.ToString(); }
    }
    public string ServerName
    {
        set { m_uilabServerName.text = value; }
    }

    /// <summary>
    /// Each call reuses the same loader handle; the texture is set when the asset arrives.
    /// </summary>
    public void HeadTexID(string id, int sex)
    {
        ResourceSystem.Load(Common.GetCardHeadPath(id, sex.ToString()), ref m_pobjLoader, delegate(Object asset)
        {
            m_uitexHeadImg.mainTexture = asset as Texture;
        });
    }
    /// <summary>
    /// A resume (pause false) reloads the last head image request, if one was made.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        DebugLog.Log("OnApplicationPause = " + pause);
        if (pause)
            return;
        if (m_pobjLoader != null)
        {
            m_pobjLoader.Reload();
        }
    }
}
