/*
 * Places and fills one stage button on the map. Init stores the MapUI once. SetUnlock activates
 * and positions the button from the stage data, picks a type icon, writes the name label and adds
 * one star sprite per earned star. A click asks MapUI to load the stored stage ID.
 */
using UnityEngine;

public class ButtonStage : MonoBehaviour
{
    public StringIDLabel m_pobjName;
    public GridAutoCenter m_pobjGrid;
    public GameObject m_pobjStarPrefab;
    public UISprite m_pobjIconType;
    public UISprite m_pobjIconCounter;

    MapUI m_pobjMap;
    bool m_bInited = false;
    string m_strStageID;

    public void Init(MapUI pMap)
    {
        if (m_bInited) return;
        m_bInited = true;
        m_pobjMap = pMap;
    }

    public void SetUnlock(MapDataBase.StageData data, int starCount)
    {
        m_strStageID = data.ID;

        gameObject.SetActive(true);
        Vector3 position = transform.localPosition;
        // Shifts stage coordinates by 480 and 320 and flips y, so X 480, Y 320 maps to (0, 0) and
        // X 0, Y 0 maps to (-480, 320).
        position.x = data.X - 480;
        position.y = 320 - data.Y;
        transform.localPosition = position;
        
        UserStage stage = UserData.Instance.Stages.GetStage(data.ID);
        if (stage == null || !stage.hasCounter)
        {
            m_pobjIconCounter.gameObject.SetActive(false);
        }
        string iconName = string.Empty;
        switch (data.Type)
        {
            case MapDataBase.StageType.KingMonster:
                iconName = "icon_crown_disable";
                break;

            case MapDataBase.StageType.Hard:
                iconName = "icon_crown";
                break;

            case MapDataBase.StageType.Thief:
                iconName = "icon_treasure";
                break;
        }

        // Any stage type other than the three listed leaves the name empty, which hides the type
        // icon.
        if (string.IsNullOrEmpty(iconName))
        {
            m_pobjIconType.gameObject.SetActive(false);
        }
        else
        {
            m_pobjIconType.spriteName = iconName;
            m_pobjIconType.MakePixelPerfect();
        }
        
        // Rank is zero-based, so rank 0 of map 3 reads as 3-1 under the stage name.
        m_pobjName.text = data.Name + "\n" + data.MapID + "-" + (data.Rank + 1);

        for (int i = 0; i < starCount; i++)
        {
            GameObject star = Instantiate(m_pobjStarPrefab) as GameObject;
            star.transform.parent = m_pobjGrid.transform;
            star.transform.localPosition = Vector3.zero;
            star.GetComponent<UISprite>().MakePixelPerfect();
            star.name = "Star";
        }

        m_pobjGrid.RefreshPosition();
    }

    void OnClick()
    {
        m_pobjMap.LoadStage(m_strStageID);
    }

}
