/*
 * Sets a child localised label to the star-level filter received by message. One to five stars
 * each map to their own string id, and any other value shows allStartLv. Nothing changes if Awake
 * found no label.
 */
using UnityEngine;

public class UIStarTxt : MonoBehaviour {
    private StringIDLabel m_txt;
    void Awake() {
        m_txt = GetComponentInChildren<StringIDLabel>();
    }
	void OnGUIStar(Common.UIStar star)
    {
        if (m_txt == null)
            return;
        string stringID = "allStartLv";
        switch (star)
        {
            case Common.UIStar.OneStar:
                stringID = "startLv_1";
                break;
            case Common.UIStar.TwoStar:
                stringID = "startLv_2";
                break;
            case Common.UIStar.TherrStar:
                stringID = "startLv_3";
                break;
            case Common.UIStar.FourStar:
                stringID = "startLv_4";
                break;
            case Common.UIStar.FiveStar:
                stringID = "startLv_5";
                break;
        }

        m_txt.stringID = stringID;
    }
}
