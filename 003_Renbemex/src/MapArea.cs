/*
 * Highlights one territory on the legion map. Start finds the child UITexture, saves its material,
 * and makes a hidden duplicate one unit nearer in z. Selecting swaps in an outline-shader
 * material, moves the object 2 units toward negative z and shows the duplicate. Deselecting undoes
 * all three. LegionsBattle calls OnClickArea on press and broadcasts OnMapAreaUnSelect on release.
 */
using UnityEngine;

public class MapArea : MonoBehaviour
{
    /// <summary>
    /// This is the key color that LegionsBattle looks for in its pick texture to find this area.
    /// </summary>
    public Color m_PiexlColor = Color.white;
    /// <summary>
    /// LegionsBattle.Awake overwrites this with its own outline color.
    /// </summary>
    public Color m_OutLineColor = Color.yellow;
    private const string m_strSelectShader = "Custom/Unlit - OutEdge";
    private const string m_strGrayedShader = "Custom/Unlit - ColorGrayed";
    private UITexture m_picture;
    private GameObject m_pictureCopy;

    private Material m_PicOldMat;
    private Material m_PicSelectMat;
    private Material m_PicGrayedMat;
    private bool m_bIsSelect;
    private float m_f32RestZ;
    private float m_f32EdgeSize = 0.01f;
    private Vector2 m_size = Vector2.one;
    void Start()
    {
        m_picture = gameObject.GetComponentInChildren<UITexture>();
        if (m_picture != null)
        {
            Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(m_picture.transform);
            m_size.x = bounds.size.x;
            m_size.y = bounds.size.y;
            m_PicOldMat = m_picture.material;

            GameObject obj = GameObject.Instantiate(m_picture.gameObject) as GameObject;
            obj.transform.parent = m_picture.transform.parent;
            obj.transform.localPosition = m_picture.transform.localPosition + new Vector3(0, 0, -1f);
            obj.transform.localScale = m_picture.transform.localScale;
            m_pictureCopy = obj;
            m_pictureCopy.SetActive(false);
        }
        // The resting z is saved so selection can move the object and restore it exactly.
        m_f32RestZ = transform.localPosition.z;
    }

    void OnClick()
    {
    }

    void OnMapAreaUnSelect(bool sel)
    {
        SetSelect(false);
    }


    /// <summary>
    /// It always highlights the area. It returns true only for a picture with a centered pivot
    /// whose absolute bounds contain the world point; other pivots give false.
    /// </summary>
    public bool OnClickArea(Vector3 worldpos)
    {
        SetSelect(true);

        if (m_picture != null && m_picture.mainTexture != null)
        {
            
            Bounds bounds = NGUIMath.CalculateAbsoluteWidgetBounds(m_picture.transform);
            m_size.x = bounds.size.x;
            m_size.y = bounds.size.y;

            if(m_picture.pivot == UIWidget.Pivot.Center)
            {
                if (worldpos.x < bounds.min.x || worldpos.x > bounds.max.x || worldpos.y < bounds.min.y || worldpos.y > bounds.max.y)
                    return false;
                return true;
            }
            
        }
        return false;
    }



    private void SetSelect(bool sel)
    {
        // Repeating the same state does nothing, so the z shift and material setup are not applied
        // twice.
        if (sel == m_bIsSelect)
            return;
        m_bIsSelect = sel;

        if (sel)
        {
            // The outline material is created once and reused. Its texture, line color and edge
            // width are set again on each selection.
            if (m_PicSelectMat == null)
            {
                Shader shader = Shader.Find(m_strSelectShader);
                m_PicSelectMat = new Material(shader);
            }

            m_PicSelectMat.mainTexture = m_picture.mainTexture;
            m_PicSelectMat.SetVector("_LineColor", m_OutLineColor);
            m_PicSelectMat.SetFloat("_OffValue",m_f32EdgeSize);
            
            
            m_picture.material = m_PicSelectMat;

            Vector3 loPos = transform.localPosition;
            // The offset is taken from the saved rest z, not the current z, so it never builds up.
            loPos.z = m_f32RestZ -2f;
            transform.localPosition = loPos;
            m_pictureCopy.SetActive(true);

        }
        else
        {
            m_picture.material = m_PicOldMat;
            Vector3 loPos = transform.localPosition;
            loPos.z = m_f32RestZ;
            transform.localPosition = loPos;
            m_pictureCopy.SetActive(false);
        }

    }

    /// <summary>
    /// The grayed material is also created lazily once. Turning gray off restores the material
    /// saved in Start.
    /// </summary>
    private void SetColorGrayed(bool grayed)
    {
        if (grayed)
        {
            if (m_PicGrayedMat == null)
            {
                Shader shader = Shader.Find(m_strGrayedShader);
                m_PicGrayedMat = new Material(shader);
            }
            m_picture.material = m_PicGrayedMat;
        }
        else
        {
            m_picture.material = m_PicOldMat;
        }
    }
}
