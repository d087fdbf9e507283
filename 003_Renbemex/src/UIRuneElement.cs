/*
 * Shows one rune in a list, with its name, stars, level, property icon, texture and a selected
 * mark, and toggles whether it is equipped when clicked. setRune looks up the player's rune record
 * and the rune definition, fills the widgets and loads the icon through a loader. That loader
 * handle is kept so the texture can be reloaded after the app resumes. Clicks ask the owner
 * through m_OnGUIClickRuneEquip whether the toggle is allowed and then notify ancestors by
 * message. The OnGUIUpRuneEquip and OnGUIDownRuneEquip messages set the mark from outside.
 */
using UnityEngine;

public class UIRuneElement : MonoBehaviour {
    public UILabel m_labName;
    public StarNumManager m_StarNumManager;
    public UITexture m_uitexRuneTex;
    public UILabel m_labelLevel;
    public UISprite m_uisprIsSelect;
    public UISprite m_property;

    private string m_n32ID;
    private int m_n32Index;
    private bool m_bIsSelect;

    /// <summary>
    /// Receives the rune id and the requested new state. Returning true lets the click flip the
    /// selection.
    /// </summary>
    public delegate bool OnGUIClickRuneEquip(string id, bool isEquip);
    public OnGUIClickRuneEquip m_OnGUIClickRuneEquip;

    public delegate void OnGUISeeDetails(bool bShow);
    public OnGUISeeDetails m_OnGUISeeDetails;
	public CardLoop.CardLoopIWrapper m_CardLoopIWrapper;

    private ResourceSystem.Loader m_pobjLoader;

    public string ID {
        get {
            return m_n32ID;
        }
    }

    public void setRune(string id, int level, bool isSelect)
    {
        UserRuneInfo info = null;
        // The general rune collection is preferred. The card group's record is used only when that
        // collection is null, not when it merely lacks the id.
        if (UserData.Instance.Runes != null)
        {
            info = UserData.Instance.Runes.GetUserRuneInfo(id);
        }
        else if (UserData.Instance.CardGroup != null)
        {
            info = UserData.Instance.CardGroup.GetUserRuneInfo(id);
        }

        if (info == null)
        {
            DebugLog.LogError("usercardInfo == null---: " + id);
        }

        // Without info the entry is blanked as for a rune with no data.
        RuneInfo rune = info == null ? null : Singleton<RuneDataBase>.Instance.GetRuneForID(info.RuneId);
        // The id is stored even when no data is found, so later clicks and equip messages still
        // match this entry.
        m_n32ID = id;
        if (rune == null)
        {
            m_property.spriteName = string.Empty;
            m_labName.text = string.Empty;
            m_labelLevel.text = "0";
            m_StarNumManager.setStarNum(0);
            m_uisprIsSelect.gameObject.SetActive(isSelect);
            m_bIsSelect = isSelect;
            m_uitexRuneTex.mainTexture = null;
            return;
        }

        m_property.spriteName = "rune" + rune.Property;
        m_labName.text = rune.RuneName;
        m_labelLevel.text = level.ToString();
        m_StarNumManager.setStarNum(rune.Star);
        m_uisprIsSelect.gameObject.SetActive(isSelect);
        m_bIsSelect = isSelect;	

		// The wrapper is copied from a CardLoop parent when there is one; otherwise it keeps its
		// previous value.
		CardLoop parentLoop = transform.parent.GetComponent<CardLoop>();
		if (parentLoop != null)
		{
			m_CardLoopIWrapper = parentLoop.m_CardLoopIWrapper;
		}
		ResourceSystem.Load(Common.GetRuneIconPath(rune.RuneId), ref m_pobjLoader, true, delegate(Object asset) {
			m_uitexRuneTex.mainTexture = asset as Texture;
		});
    }
    /// <summary>
    /// After the app resumes, the last icon load is re-run through its loader. Pausing itself does
    /// nothing.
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
    // 不用动态更换Property属性。

    void setProperty(string property) {
        switch(property) {
            case "1":
                m_property.spriteName = "rune2";
                break;
            case "2":
                m_property.spriteName = "rune3";
                break;
            case "3":
                m_property.spriteName = "rune4";
                break;
            case "4":
                m_property.spriteName = "rune5";
                break;
        }
    }
    /// <summary>
    /// The owner is asked about the opposite of the current state. Only on approval is the mark
    /// flipped and an EquipStruct sent upward. OnClickCard goes upward on every click, approved or
    /// not.
    /// </summary>
    void OnClick() {
        if (m_OnGUIClickRuneEquip != null
              && m_OnGUIClickRuneEquip.Invoke(ID, !m_bIsSelect)) {

            m_bIsSelect = !m_bIsSelect;
            m_uisprIsSelect.gameObject.SetActive(m_bIsSelect);

            CardLoop.EquipStruct equip = new CardLoop.EquipStruct();
            equip.id = m_n32ID;
            equip.equip = m_bIsSelect;
            SendMessageUpwards("OnEquipElement", equip, SendMessageOptions.DontRequireReceiver);
        }

        SendMessageUpwards("OnClickCard", transform, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// A press calls the details callback with false.
    /// </summary>
    void OnPress(bool pressed) {
        if (pressed && m_OnGUISeeDetails != null) {
            m_OnGUISeeDetails(false);
        }
    }

    /// <summary>
    /// Only the entry whose id matches changes its mark, and the owner is not asked.
    /// </summary>
    void OnGUIUpRuneEquip(string id) {
        if (id.Equals(m_n32ID)) {
            m_bIsSelect = true;
            m_uisprIsSelect.gameObject.SetActive(m_bIsSelect);
        }
    }

    void OnGUIDownRuneEquip(string id) {
        if (id.Equals(m_n32ID)) {
            m_bIsSelect = false;
            m_uisprIsSelect.gameObject.SetActive(m_bIsSelect);
        }
    }
}
