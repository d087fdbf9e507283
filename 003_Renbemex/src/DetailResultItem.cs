/*
 * Fills one tournament result row from a JSON record with a "win" side, a "lose" side and a
 * "Video" replay string. Each side shows a name, head picture and group sprite, or a placeholder
 * when that side's object is empty. The row background follows the loser's group when both sides
 * exist. The detail buttons open the card group for the stored uid. The play button appears on day
 * "3" and starts the replay.
 */
using UnityEngine;

public class DetailResultItem : MonoBehaviour
{
    public UITexture m_texLeft;
    public UITexture m_texRight;
    public UILabel m_labelLeftName;
    public UILabel m_labelRightName;
    public UISprite m_uiSpriteBackground;
    public UISprite m_uiSpriteGroupLeft;
    public UISprite m_uiSpriteGroupRight;
    public GameObject m_objLeftNone;
    public GameObject m_objRightNone;
    public GameObject m_objLeftPerson;
    public GameObject m_objRightPerson;
    public GameObject m_objPlayButton;

    /// <summary>
    /// Set only when that side of the record is present.
    /// </summary>
    string m_strUidLeft;
    string m_strUidRight;

    LitJson.JsonData m_JsData;

    /// <summary>
    /// Both head pictures load through this one field, which is passed by ref to each Load call in
    /// turn.
    /// </summary>
    ResourceSystem.Loader m_pobjLoader;

    public void Init(LitJson.JsonData data)
    {
        m_JsData = data;

        // A "win" object with no members means no winner, so the left side swaps the person view
        // for the none placeholder.
        if (data["Record"]["win"].Count != 0)
        {
            m_labelLeftName.text = data["Record"]["win"]["NickName"].ToString();
            ResourceSystem.Load(Common.GetCardHeadPath(data["Record"]["win"]["Avatar"].ToString(), data["Record"]["win"]["Sex"].ToString()), ref m_pobjLoader, delegate(UnityEngine.Object texture)
            {
                m_texLeft.mainTexture = texture as Texture;
            });
            m_strUidLeft = data["Record"]["win"]["Uid"].ToString();
            // Group "1" and "2" pick a group sprite; any other value keeps the prefab's sprite.
            if (data["Record"]["win"]["Group"].ToString() == "1")
            {
                m_uiSpriteGroupLeft.spriteName = "shengzhezu_2";
            }
            else if(data["Record"]["win"]["Group"].ToString() == "2")
            {
                m_uiSpriteGroupLeft.spriteName = "baizhezu_2";
            }
        }
        else
        {
            m_objLeftPerson.SetActive(false);
            m_objLeftNone.SetActive(true);
        }

        if (data["Record"]["lose"].Count != 0)
        {
            m_labelRightName.text = data["Record"]["lose"]["NickName"].ToString();
            ResourceSystem.Load(Common.GetCardHeadPath(data["Record"]["lose"]["Avatar"].ToString(), data["Record"]["lose"]["Sex"].ToString()), ref m_pobjLoader, delegate(UnityEngine.Object texture)
            {
                m_texRight.mainTexture = texture as Texture;
            });
            m_strUidRight = data["Record"]["lose"]["Uid"].ToString();
            if (data["Record"]["lose"]["Group"].ToString() == "1")
            {
                m_uiSpriteGroupRight.spriteName = "shengzhezu_2";
            }
            else if (data["Record"]["lose"]["Group"].ToString() == "2")
            {
                m_uiSpriteGroupRight.spriteName = "baizhezu_2";
            }
        }
        else
        {
            m_objRightPerson.SetActive(false);
            m_objRightNone.SetActive(true);
        }

        // With both sides present the background follows the loser's group ("1" gives background3,
        // "2" gives background2). A winner alone, or neither side, gives background1. A loser
        // alone matches no branch and keeps the prefab background.
        if (data["Record"]["win"].Count != 0 && data["Record"]["lose"].Count != 0)
        {
            if (data["Record"]["lose"]["Group"].ToString() == "1")
            {
                m_uiSpriteBackground.spriteName = "background3";
            }
            else if (data["Record"]["lose"]["Group"].ToString() == "2")
            {
                m_uiSpriteBackground.spriteName = "background2";
            }
        }
        else if((data["Record"]["win"].Count != 0 && data["Record"]["lose"].Count == 0) || (data["Record"]["win"].Count == 0 && data["Record"]["lose"].Count == 0))
        {
            m_uiSpriteBackground.spriteName = "background1";
        }

        // On any other day the play button keeps its prefab state.
        if (Singleton<TournamentLogicData>.Instance.day == "3")
        {
            m_objPlayButton.SetActive(true);
        }
        // Sprites from the ui_text atlas are set to their native pixel size; others keep their
        // scale.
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
    /// Only a resume reloads the head picture through the stored loader.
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

    /// <summary>
    /// m_strUidLeft is only set when the record has a winner.
    /// </summary>
    void OnClickDetail_Left()
    {
        UISystem.Instance.CreateLayer("Arena/Tournament/TournamentCardGroupInterface",
            (GameObject obj)=>
            {
                obj.GetComponent<TournamentCardGroupInterface>().Init(m_strUidLeft, Singleton<TournamentLogicData>.Instance.type, true);
            });
    }

    void OnClickDetail_Right()
    {
        UISystem.Instance.CreateLayer("Arena/Tournament/TournamentCardGroupInterface",
            (GameObject obj)=>
            {
                obj.GetComponent<TournamentCardGroupInterface>().Init(m_strUidRight, Singleton<TournamentLogicData>.Instance.type, true);
            });
    }

    void OnClickPlay()
    {
        UISystem.Instance.CreateLayer("Battle/BattleGround",
            (GameObject layer) =>
            {
                BattleGround pobjBattleground = layer.GetComponent<BattleGround>();
                // The replay plays the record's "Video" string, with OnBattleResult as the result
                // callback.
                pobjBattleground.StartStageRecord(m_JsData["Video"].ToString(), OnBattleResult);
            });
    }

    void OnBattleResult(bool bWin, LitJson.JsonData result)
    {

    }
}
