/*
 * Fills one friend row from a JSON array of that friend's entries. The name and head picture come
 * from the first element, and the group status and bonus come from the last, so a one-element
 * array serves both. The bonus icon follows the tournament type ("1" or "2"), and any other type
 * keeps the prefab sprite. Clicking the row opens a detail layer whose DynamisCreate list is given
 * this same array.
 */
using UnityEngine;

public class FriendInfoItem : MonoBehaviour 
{
    public UITexture m_texHead;
    public UILabel m_labelName;
    public StringIDLabel m_strLabelStatus;
    public UILabel m_labelBonus;
    public UISprite m_uiSpriteBonus;

    LitJson.JsonData m_JsData;

    /// <summary>
    /// Filled by ResourceSystem.Load through ref and kept for reloading on resume.
    /// </summary>
    ResourceSystem.Loader m_pobjLoader;

    public void Init(LitJson.JsonData data)
    {
        if (Singleton<TournamentLogicData>.Instance.type == "1")
        {
            m_uiSpriteBonus.spriteName = "icon_coin_2";
        }
        else if (Singleton<TournamentLogicData>.Instance.type == "2")
        {
            m_uiSpriteBonus.spriteName = "icon_dimond_2";
        }

        m_JsData = data;
        m_labelName.text = data[0]["NickName"].ToString();
        ResourceSystem.Load(Common.GetCardHeadPath(data[0]["Avatar"].ToString(), data[0]["Sex"].ToString()), ref m_pobjLoader, delegate(UnityEngine.Object texture)
        {
            m_texHead.mainTexture = texture as Texture;
        });
        // Groups "1", "2" and "3" each pick a status string id. Any other value keeps the id the
        // label already had.
        if (data[data.Count - 1]["Group"].ToString() == "1")
        {
            m_strLabelStatus.stringID = "winner_group";
        }
        else if(data[data.Count - 1]["Group"].ToString() == "2")
        {
            m_strLabelStatus.stringID = "loser_group";
        }
        else if (data[data.Count - 1]["Group"].ToString() == "3")
        {
            m_strLabelStatus.stringID = "obsolete_group";
        }
        m_labelBonus.text = data[data.Count - 1]["Bonus"].ToString();
        // Sprites from the ui_text atlas are set to their native pixel size.
        UISprite[] pobjSprites = gameObject.transform.GetComponentsInChildren<UISprite>();
        foreach (UISprite sprite in pobjSprites)
        {
            if (sprite.atlas.name == "ui_text")
            {
                sprite.MakePixelPerfect();
            }
        }
    }

    /// <summary>
    /// Only a resume reloads the head picture; a row that never loaded has no loader.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        DebugLog.Log("OnApplicationPause = " + pause);

        if (pause == true)
        {
            return;
        }

        if (m_pobjLoader != null)
        {
            m_pobjLoader.Reload();
        }
    }

    void OnClickDetail()
    {
        UISystem.Instance.CreateLayer("Arena/Tournament/FriendDetailGamesInterface",
            (GameObject obj) =>
            {
                obj.GetComponent<DynamisCreate>().Init(m_JsData);
            });
    }    
}
