/*
 * Shows a card award's name, first attack and HP values, star count, frame, cost and art, all
 * looked up by ID in the card database. Clicking opens the card detail view for that ID.
 */
using UnityEngine;

public class CardAward : MonoBehaviour
{
    public UISprite m_uisprCardBackground;
    public UITexture m_uitexCardTex;    
    public UILabel m_labelAttack;
    public UILabel m_labelHP;
    public UILabel m_labName;
    public StarNumManager m_StarNumManager;
    public UILabel m_objCost;

    private string m_n32ID;

    private ResourceSystem.Loader m_pobjLoader;

    /// <summary>
    /// The ID is stored before the lookup. An unknown ID therefore leaves the labels unchanged, but
    /// clicks still open details for it.
    /// </summary>
    public void Init(string id)
    {
        CardInfo cardInfo = Singleton<CardDataBase>.Instance.GetCardForID(id);
        this.m_n32ID = id;
        if (cardInfo == null)
            return;

        m_labName.text = cardInfo.CardName;
        m_labelAttack.text = cardInfo.AttackArray[0].ToString();
        m_labelHP.text = cardInfo.HpArray[0].ToString();
        m_StarNumManager.setStarNum(cardInfo.Star);       
        m_uisprCardBackground.spriteName = CardDataBase.GetCardFrameMiddle(cardInfo.Race,false);
        m_objCost.text = cardInfo.Cost.ToString();

        // Loaded asynchronously; a missing asset logs a warning with the path.
        ResourceSystem.Load(Common.GetCardImgPath(cardInfo.CardId), ref m_pobjLoader, delegate(Object texture)
        {
            m_uitexCardTex.mainTexture = texture as Texture;
            if (texture == null)
            { 
                Debug.LogWarning("lost res---: " + Common.GetCardImgPath(cardInfo.CardId));
            }
        });

    }

    /// <summary>
    /// On resume, reloads the card art through the stored loader.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        DebugLog.Log("OnApplicationPause = " + pause);
        if (pause)
            return;

        if (null != m_pobjLoader)
        {
            m_pobjLoader.Reload();
        }
    }

    private void OnClickCard()
    {
        TiptopCardDetails.CreateBaseCardID(m_n32ID, null, null, OnCallback, false);
    }

    private void OnCallback(string id,int btnid)
    {
       
    }
}
