/*
 * One row of the boss award lists: it loads a head texture and sets the labels and the icons for
 * rank category and award kind. SetHonorAward takes the award kind as an int code, while
 * SetAwardType takes the enum and also switches between the loaded head texture and a fixed sprite
 * icon. The loader is kept so the head texture reloads when the app resumes.
 */
using System;
using UnityEngine;

public class HonorAwardElement :MonoBehaviour
{

    #region enum
    public enum AwardType
    {
        Card,
        Rune,
        Magic,
        Coins
    }

    public enum RankType
    {
        RankAwards,
        WinAward,
        HonorAwards
    }
    #endregion
    public UISprite m_sprHeaderPic;
    public UITexture m_texHeaderPic;
    public UILabel m_labelCoin;
    public UISprite m_spriteRankType;
    public UILabel m_labelRankNum;
    public UISprite m_spriteAwardType;
    public UILabel m_labelAwardNum;
    ResourceSystem.Loader m_pobjLoader;

    /// <summary>
    /// Sizes every child sprite to its native pixel size once, when the row is created.
    /// </summary>
    void Awake()
    {
        //列表中适用Scrollview后最后一个启动面板会保持启动状态！故将Panel删除！
        UISprite[] sprites = transform.GetComponentsInChildren<UISprite>();
        for (int i = 0; i < sprites.Length; i++)
        {
            sprites[i].MakePixelPerfect();
        }
        UIPanel panel = transform.GetComponent<UIPanel>();
        if (panel != null)
            UnityEngine.Object.Destroy(panel);
    } 

    /// <summary>
    /// Type codes 1 to 4 each pick an award sprite, and any other value keeps the sprite for code
    /// 1; rank and coin are shown as plain numbers.
    /// </summary>
    public void SetHonorAward(string id, string sex, int rank, int type, int coin)
    {
        ResourceSystem.Load(Common.GetCardHeadPath(id, sex), ref m_pobjLoader, (UnityEngine.Object asset) =>
        {
            m_texHeaderPic.mainTexture = asset as Texture;
        });

        m_labelRankNum.text = rank.ToString();
        m_labelCoin.text = coin.ToString();

        string sName = "kapai";
        switch (type)
        {
            case 1:
                sName = "kapai";
                break;
            case 2:
                sName = "fuwen";
                break;
            case 3:
                sName = "jingzuan";
                break;
            case 4:
                sName = "jinbi";
                break;
        }
        m_spriteAwardType.spriteName = sName;
        m_spriteAwardType.MakePixelPerfect();
    }
    /// <summary>
    /// Loads only the head image through the same loader; labels and icons are left as they are.
    /// </summary>
    public void SetTexHead(string id,string sex)
    {
        ResourceSystem.Load(Common.GetCardHeadPath(id, sex), ref m_pobjLoader, (UnityEngine.Object asset) =>
        {
            m_texHeaderPic.mainTexture = asset as Texture;
        });
    }

    /// <summary>
    /// Pausing does nothing; on resume, a head image loaded earlier is reloaded.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        DebugLog.Log("OnApplicationPause = " + pause);
        if (pause)
            return;
        if (m_pobjLoader != null)
        {
            m_pobjLoader.Reload();
        }
    }
    /// <summary>
    /// Each RankType picks its category sprite; the default equals the RankAwards sprite.
    /// </summary>
    public void SetRankType(RankType type)
    {
        string sName = "moshenzhangpaiminjiangli";
        switch (type)
        {
            case RankType.RankAwards:
                sName = "moshenzhangpaiminjiangli";
                break;
            case RankType.WinAward:
                sName = "jibaimoshenjiangli";
                break;
            case RankType.HonorAwards:
                sName = "moshenzhangongxunjiangli";
                break;
        }
        m_spriteRankType.spriteName = sName;
        m_spriteRankType.MakePixelPerfect();
    }

    public void SetRankNum(string num)
    {
        m_labelRankNum.text = num;
    }

    /// <summary>
    /// Card and Rune show the loaded head texture and hide the sprite head, while Magic and Coins
    /// do the reverse and set a fixed icon; the sprite head is resized even when hidden.
    /// </summary>
    public void SetAwardType(AwardType type)
    {
        string sName = "kapai";
        switch (type)
        {
            case AwardType.Card:
                sName = "kapai";
                m_sprHeaderPic.gameObject.SetActive(false);
                m_texHeaderPic.gameObject.SetActive(true);
                break;
            case AwardType.Rune:
                sName = "fuwen";
                m_sprHeaderPic.gameObject.SetActive(false);
                m_texHeaderPic.gameObject.SetActive(true);
                break;
            case AwardType.Magic:
                sName = "mohuanquan_2";
                m_sprHeaderPic.gameObject.SetActive(true);
                m_sprHeaderPic.spriteName = "icon_piece_1";
                m_texHeaderPic.gameObject.SetActive(false);
                break;
            case AwardType.Coins:
                sName = "jinbi";
                m_sprHeaderPic.gameObject.SetActive(true);
                m_sprHeaderPic.spriteName = "icon_coin_2";
                m_texHeaderPic.gameObject.SetActive(false);
                break;
        }
        m_spriteAwardType.spriteName = sName;
        m_spriteAwardType.MakePixelPerfect();
        m_sprHeaderPic.MakePixelPerfect();
    }

    public void SetAwardNum(string num)
    {
        m_labelAwardNum.text = num;
    }
}
