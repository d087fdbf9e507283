/*
 * Represents one rune slot that is locked, empty, or showing an equipped rune's icon. setLock
 * resets the slot to empty and shows or hides the lock sprite. setRuneID unlocks the slot if
 * needed, records the id and loads the icon found through the rune records. Clicking a filled slot
 * opens a rune detail popup whose button 0 asks ancestors, by message, to unequip this rune.
 */
using UnityEngine;

public class UIRunePlaceElement : MonoBehaviour {

    private string m_n32ID;
    private bool m_bEquipRune;
    /// <summary>
    /// The slot index is assigned by the owning panel and stays -1 until then.
    /// </summary>
    private int m_n32Pos = -1;
    private bool m_bIsLock = true;

    private UISprite m_uisprLock;
    private UITexture m_uitexRuneTex;
    private ResourceSystem.Loader m_pobjLoader;

    public string RuneID {
        get { return m_n32ID; }
    }

    public int Pos {
        get {
            return m_n32Pos;
        }
        set {
            m_n32Pos = value;
        }
    }

    public bool IsEquipRune {
        get { return m_bEquipRune; }
    }

    public bool IsLock {
        get { return m_bIsLock; }
    }

    /// <summary>
    /// GetComponentInChildren returns the first match in the hierarchy, so the first UISprite and
    /// UITexture found serve as the lock image and the icon. Slots start locked and without an
    /// icon.
    /// </summary>
    void Awake() {
        m_uisprLock = transform.GetComponentInChildren<UISprite>();
        m_uitexRuneTex = transform.GetComponentInChildren<UITexture>();

        m_uisprLock.gameObject.SetActive(true);
        m_uitexRuneTex.gameObject.SetActive(false);
    }

    /// <summary>
    /// Both locking and unlocking clear the rune, so calling this on an equipped slot empties it.
    /// </summary>
    public void setLock(bool bLock) {
        m_bIsLock = bLock;
        m_uisprLock.gameObject.SetActive(m_bIsLock);
        m_uitexRuneTex.gameObject.SetActive(false);
        m_bEquipRune = false;
        m_n32ID = null;
    }

    /// <summary>
    /// Passing null or empty clears the slot but keeps it unlocked. A locked slot is unlocked first
    /// in either case.
    /// </summary>
    public void setRuneID(string id) {
        if (m_bIsLock) {
            setLock(false);
        }

        if (string.IsNullOrEmpty(id)) {
            m_uitexRuneTex.gameObject.SetActive(false);
            m_bEquipRune = false;
            m_n32ID = null;
            return;
        }

        m_bEquipRune = true;
        m_n32ID = id;
        UserRuneInfo info = null;

        // The card group is searched first and the general collection second, the reverse of
        // UIRuneElement.setRune. With no record, the id is still kept but no icon is loaded and
        // the texture stays hidden.
        if (UserData.Instance.CardGroup != null) {
            info = UserData.Instance.CardGroup.GetUserRuneInfo(m_n32ID);
        }

        if (info == null && UserData.Instance.Runes != null) {
            info = UserData.Instance.Runes.GetUserRuneInfo(m_n32ID);
        }

        if (info == null) {
            DebugLog.LogError("userruneInfo == null---: " + m_n32ID);
        }

        if (info == null) {
            DebugLog.LogError("userruneInfo == null---: " + m_n32ID);
        }

        if (info != null) {
            ResourceSystem.Load(
                Common.GetRuneIconPath(info.RuneId), ref m_pobjLoader,
                delegate(Object asset) {
                    // The icon object is shown only once the asset has been delivered.
                    m_uitexRuneTex.mainTexture = asset as Texture;
                    m_uitexRuneTex.gameObject.SetActive(true);
                });
        }
    }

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
    /// Empty slots ignore clicks. Here the lookup prefers the general collection.
    /// </summary>
    void OnClick() {
        if (!string.IsNullOrEmpty(m_n32ID)) {
            UserRuneInfo info = null;
            if (UserData.Instance.Runes != null) {
                info = UserData.Instance.Runes.GetUserRuneInfo(m_n32ID.ToString());
            } else if (UserData.Instance.CardGroup != null) {
                info = UserData.Instance.CardGroup.GetUserRuneInfo(m_n32ID.ToString());
            }

            if (info != null) {
                TiptopCardDetails.CreateRuneID(m_n32ID, "round_xiexia", "round_queding",
                delegate(string id, int btnid) {
                    // Only button id 0 sends OnGUIUnEquipRune with this slot's id.
                    if (btnid == 0) {
                        SendMessageUpwards("OnGUIUnEquipRune", m_n32ID, SendMessageOptions.DontRequireReceiver);
                    }
                });
            }
        }

    }
}
