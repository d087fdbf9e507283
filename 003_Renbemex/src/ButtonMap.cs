/*
 * Drives one map button, which starts locked. SetUnLock stores the MapUI, swaps the sprites and
 * shows the counter-attack marker from the user's map data; UnLock does the same and first adds a
 * glow effect. Once unlocked, a click sends the map ID to MapUI.LoadMap. Selection lowers and
 * recolors the button, and clicking or selecting removes the glow.
 */
using UnityEngine;

public class ButtonMap : MonoBehaviour
{
    public string ID
    {
        get { return m_strMapID; }
        set
        {
            m_strMapID = value;
            m_pobjID.text = value;
        }
    }
    [HideInInspector]
    public MapUI m_pobjMap;
    bool m_bLocked = true;
    string m_strMapID;
    public UISprite m_pobjBackground;
    public UISprite m_pobjLock;
    public UILabel m_pobjID;
    public UIButton m_pobjButton;
    public UISprite m_pobjCounterAttack;

    public Color m_colorSelected;
    public Color m_colorUnSelected;
    public float m_fHeightAdjust;
    bool m_bSelected = false;

    Effect m_pobjButtonEffect;

    public void SetUnLock(MapUI pMap)
    {
        m_pobjMap = pMap;
        m_bLocked = false;
        m_pobjBackground.spriteName = "button_map";
        m_pobjLock.gameObject.SetActive(false);

        if (UserData.Instance.Stages.GetMap(ID).hasCounter)
        {
            m_pobjCounterAttack.gameObject.SetActive(true);
        }
        else
        {
            m_pobjCounterAttack.gameObject.SetActive(false);
        }

        // Reapplies the stored selection; m_bSelected is unchanged, so a selected button is not
        // lowered a second time.
        OnSelected(m_bSelected);
    }

    public void UnLock(MapUI pMap)
    {
        CreateEffect();
        SetUnLock(pMap);
    }

    void OnClick()
    {
        DestroyEffect();
        // The glow is removed even when the click is ignored because the button is locked or has
        // no MapUI.
        if (m_bLocked || m_pobjMap == null) return;
        m_pobjMap.LoadMap(m_strMapID);
    }

    public void OnSelected(bool selected)
    {
        if (selected)
        {
            DestroyEffect();

            Vector3 position = m_pobjButton.transform.localPosition;
            // Lowers the button only on the change from unselected to selected. With
            // m_fHeightAdjust 10 and y 0, the first selection gives -10, and a repeated selection
            // keeps -10.
            position.y -= m_fHeightAdjust * (m_bSelected ? 0 : 1);
            m_pobjButton.transform.localPosition = position;

            m_pobjButton.defaultColor = m_colorSelected;
        }
        else
        {
            // Deselecting resets the position to zero rather than adding the height back.
            m_pobjButton.transform.localPosition = Vector3.zero;
            m_pobjButton.defaultColor = m_colorUnSelected;
        }

        m_bSelected = selected;
        m_pobjButton.UpdateColor(true, true);
    }

    void CreateEffect()
    {
        if (m_pobjButtonEffect != null)
            return;
        // The field is set only inside this callback, so DestroyEffect does nothing until the
        // effect has been created.
        Effect.Create("fx_ui_buttonactive", delegate(Effect effect)
        {
            m_pobjButtonEffect = effect;
            m_pobjButtonEffect.transform.parent = transform;
            m_pobjButtonEffect.transform.localPosition = Vector3.zero;
            m_pobjButtonEffect.transform.localScale = Vector3.one;
        });
    }

    void DestroyEffect()
    {
        if (null == m_pobjButtonEffect)
            return;
        Destroy(m_pobjButtonEffect.gameObject);
        m_pobjButtonEffect = null;
    }
}
