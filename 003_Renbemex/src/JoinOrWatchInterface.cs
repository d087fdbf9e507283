/*
 * Shows a popup for a territory under attack, with the map name and each side's guild emblem,
 * frame and name from a server entry. Which buttons it offers depends on whether the player's
 * guild is one of the two sides. Join and watch both open the battle room layer for this
 * territory's Id with a different mode argument, then destroy the popup.
 */
using UnityEngine;
using LitJson;

public class JoinOrWatchInterface : MonoBehaviour
{
    public UILabel m_labelMapName;

    public UISprite m_uiSpriteLeftEmblem;
    public UISprite m_uiSpriteRightEmblem;

    public UISprite m_uiSpriteLeftFrame;
    public UISprite m_uiSpriteRightFrame;
    public UILabel m_labelLeftLegionName;
    public UILabel m_labelRightLegionName;

    public UIButton m_ButtonJoin;
    public UIButton m_ButtonWatch0;
    public UIButton m_ButtonWatch1;
    private JsonData m_JsData;
    public void Init(JsonData data, JsonData my)
    {
        m_JsData = data;
        m_labelMapName.text = Singleton<MapDataBase>.Instance.GetMapData(data["Id"].ToString()).Name;
        // A side whose LegionId is "0" is skipped, so its sprites and label keep whatever the
        // prefab holds.
        if(data["AttackLegion"]["LegionId"].ToString() != "0")
        {
            m_uiSpriteLeftEmblem.spriteName = "badge" + data["AttackLegion"]["Emblem"].ToString();
            m_uiSpriteLeftFrame.spriteName = "legion_frame0" + data["AttackLegion"]["EmblemLevel"].ToString();
            m_labelLeftLegionName.text = data["AttackLegion"]["Name"].ToString();
        }
        if(data["DefendLegion"]["LegionId"].ToString() != "0")
        {
            m_uiSpriteRightEmblem.spriteName = "badge" + data["DefendLegion"]["Emblem"].ToString();
            m_uiSpriteRightFrame.spriteName = "legion_frame0" + data["DefendLegion"]["EmblemLevel"].ToString();
            m_labelRightLegionName.text = data["DefendLegion"]["Name"].ToString();   
        }
        // The player counts as a participant when they have a guild and it matches either the
        // attacking or the defending guild id.
        if(my["LegionId"].ToString() == "0" || my["LegionId"].ToString() != data["AttackLegion"]["LegionId"].ToString() &&my["LegionId"].ToString() != data["DefendLegion"]["LegionId"].ToString())
        {
            // `&&` binds tighter than `||`, so this branch runs for a player with no guild, or
            // whose guild is neither side. Such players get only the first watch button.
            m_ButtonWatch0.gameObject.SetActive(true);

            m_ButtonJoin.gameObject.SetActive(false);
            m_ButtonWatch1.gameObject.SetActive(false);
        }
        else
        {
            m_ButtonWatch0.gameObject.SetActive(false);
            // Participants get the join button plus the second watch button instead.
            m_ButtonJoin.gameObject.SetActive(true);
            m_ButtonWatch1.gameObject.SetActive(true);
        }
    }
    void OnClickCancel()
    {
        Destroy(this.gameObject);
    }
    void OnClickJoin()
    {
            UISystem.Instance.CreateLayer("Arena/LegionsBattle/BattleRoomInterface", delegate(GameObject layer) {
                // The second argument is "1" when joining and "2" when watching; it is the only
                // difference from OnClickWatch.
                layer.GetComponent<BattleRoomInterface>().Init(m_JsData["Id"].ToString(),"1");
            });
        Destroy(this.gameObject);
    }
    void OnClickWatch()
    {
        UISystem.Instance.CreateLayer("Arena/LegionsBattle/BattleRoomInterface", delegate(GameObject layer) {
            layer.GetComponent<BattleRoomInterface>().Init(m_JsData["Id"].ToString(), "2");
        });
        Destroy(this.gameObject);
    }
}
