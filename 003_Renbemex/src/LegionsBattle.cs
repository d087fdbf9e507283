/*
 * Drives the legion map screen. It asks the server for territory info, hands each "info" entry to
 * the territory component at the same index, and closes the rest. It also fills the
 * upcoming-battle labels. A press samples the color of m_tex2D under the pointer to find the
 * matching MapArea and highlights it. On release without a drag, that territory's data component
 * gets the click. Dragging pans the map and the magnify button toggles its scale. Both go through
 * correctPos, which clamps scale and position and sets m_lockDrag.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class LegionsBattle : MonoBehaviour
{
    public UILabel[] m_labelBattle;
    public LegionBattleInterface_MapData[] m_objMapData;

    public Transform m_targetTran;
    public UISprite m_ScalebtnSpr;
    private bool m_isMagnify = false;

    /// <summary>
    /// This is the scale currently applied to m_targetTran. correctPos divides bounds by it to get
    /// the map's unscaled size.
    /// </summary>
    private float m_sizeScale = 1f;
    // 地图最大放大比例
    public float m_f32MaxSizeScale = 2;
    // 拖动灵敏度
    public float m_f32DragValue = 1f;

    private UICamera m_Camera;
    public Texture2D m_tex2D;

    private Vector2 m_BaseTexSize = Vector2.zero;
    //地图拖动锁定
    public bool m_lockDrag = true;
    public Color m_OutLineColor = Color.blue;

    /// <summary>
    /// Set by OnDrag and cleared on release, so a press that moved does not count as a click.
    /// </summary>
    private bool m_bDrag = false;

    //记录选中的地图
    private MapArea m_objSelectMap;

    JsonData m_JsData;
    public string FindMapName(string id)
    {
        return Singleton<MapDataBase>.Instance.GetMapData(id).Name;
    }
    /// <summary>
    /// Maps territory Id to its map name, for the upcoming-battle labels.
    /// </summary>
    private Dictionary<string, string> m_dicMapInfo = new Dictionary<string, string>();
    /// <summary>
    /// Every entry of m_objMapData is expected to carry a MapArea. Each one gets this screen's
    /// outline color.
    /// </summary>
    void Awake()
    {
        if (m_Camera == null)
        {
            Camera cam = NGUITools.FindCameraForLayer(gameObject.layer);
            m_Camera = cam.GetComponent<UICamera>();
        }
        for (int i = 0; i < m_objMapData.Length; i++)
        {
            MapArea area = m_objMapData[i].gameObject.GetComponent<MapArea>();
            area.m_OutLineColor = m_OutLineColor;
        }
    }
    public void OnRefresh()
    {
        HttpClient.Instance.Request("legionattack.php?do=info", null, OnAckLegionAttackInfo);
        UISystem.Instance.ShowLoading(this.gameObject);
    }
    /// <summary>
    /// Sends the same request as OnRefresh, but shows no loading indicator itself.
    /// </summary>
    void OnLoad(UISystem.LoadOperation op)
    {
        op.bInLoading = true;
        HttpClient.Instance.Request("legionattack.php?do=info", null, OnAckLegionAttackInfo);
    }

    void OnAckLegionAttackInfo(Response res)
    {
        UISystem.Instance.OnLoadOK(this.gameObject);
        if (!res.Success || res.NetError)
        {
            UISystem.Instance.Backward(this.gameObject);
            return;
        }
        // The cache is emptied once it holds 10 names. Below that, entries are overwritten by Id.
        if (m_dicMapInfo.Count == 10)
        {
            m_dicMapInfo.Clear();
        }
        m_JsData = res.Data;
        if(res.Data.Contains("info") && res.Data["info"].IsArray)
        {
            for(int i=0;i<res.Data["info"].Count;i++)
            {
                m_dicMapInfo[res.Data["info"][i]["Id"].ToString()] = Singleton<MapDataBase>.Instance.GetMapData(res.Data["info"][i]["Id"].ToString()).Name;
                // The i-th "info" entry always goes to the i-th territory, together with the
                // shared "uinfo" player info.
                m_objMapData[i].Init(res.Data["info"][i], res.Data["uinfo"]);
            }
        }

        // Territories without a server entry are closed, all of them when "info" is missing.
        for(int i=res.Data.Contains("info") && res.Data["info"].IsArray ? res.Data["info"].Count : 0;i<m_objMapData.Length;i++)
        {
            m_objMapData[i].SetOpenFlag(false);
        }

        // All labels are cleared first, so text from an earlier refresh does not remain when
        // "next" is shorter or missing.
        for(int i=0;i<m_labelBattle.Length;i++)
        {
            m_labelBattle[i].text = string.Empty;
        }

        if(res.Data.Contains("next") && res.Data["next"].IsArray)
        {
            for(int i=0;i<res.Data["next"].Count;i++)
            {
                // The text is the map name, two spaces, then the time. The Id must already be in
                // m_dicMapInfo, filled from "info" above or by an earlier reply.
                m_labelBattle[i].text = m_dicMapInfo[res.Data["next"][i]["Id"].ToString()] + "  " + res.Data["next"][i]["Time"].ToString();
            }
        }
    }
    void OnPress(bool isPressed)
    {
        if (isPressed)
        {
            // Only a primary button press that starts this frame picks a territory.
            if (Input.GetMouseButtonDown(0))
            {
                if (m_tex2D)
                {
                    Camera cam = m_Camera.cachedCamera;

                    Vector3 localScale = m_targetTran.localScale;

                    //focus the target by z value
                    Vector3 target = new Vector3(Input.mousePosition.x, Input.mousePosition.y, Vector3.Distance(m_targetTran.position, cam.transform.position));

                    Vector3 ray = cam.ScreenToWorldPoint(target);

                    Vector3 localPos = m_targetTran.InverseTransformPoint(ray);

                    Bounds NguiBounds = NGUIMath.CalculateRelativeWidgetBounds(transform, m_targetTran);

                    Vector2 baseParamBoundsPos = new Vector2();
                    // Center minus min is half the map's size in this object's space. Adding the
                    // scaled local hit point gives the offset from the map's lower-left corner.
                    baseParamBoundsPos.x = NguiBounds.center.x - NguiBounds.min.x;
                    baseParamBoundsPos.y = NguiBounds.center.y - NguiBounds.min.y;

                    Vector2 texOffset = new Vector2();
                    texOffset.x = localPos.x * localScale.x;
                    // Both axes use the x scale, which matches setScale setting x and y equal.
                    texOffset.y = localPos.y * localScale.x;

                    Vector2 texpos = new Vector2();
                    // For example, bounds 1000×600 give a half-size of (500, 300). A local hit of
                    // (100, -60) at scale 1 gives texpos (600/1000, 240/600) = (0.6, 0.4).
                    texpos.x = (baseParamBoundsPos + texOffset).x / NguiBounds.size.x;
                    texpos.y = (baseParamBoundsPos + texOffset).y / NguiBounds.size.y;

                    if (texpos.x < 0 || texpos.x > 1 || texpos.y < 0 || texpos.y > 1)
                    {
                        Debug.Log("------------");
                    }
                    else
                    {
                        // GetPixel needs a readable texture. A pure black pixel matches no
                        // territory.
                        Color c = m_tex2D.GetPixel((int)(texpos.x * m_tex2D.width), (int)(texpos.y * m_tex2D.height));
                        if (c.r == c.g && c.g == c.b && c.r == 0)
                        {

                        }
                        else
                        {
                            // Every area whose key color matches is highlighted and the last match
                            // is remembered. Only open territories get the MapArea highlight.
                            for (int i = 0; i < m_objMapData.Length; i++)
                            {
                                MapArea area = m_objMapData[i].gameObject.GetComponent<MapArea>();
                                if (area != null && comparisonColor(area.m_PiexlColor, c))
                                {
                                    m_objSelectMap = area;
                                    if(m_objMapData[i].gameObject.GetComponent<LegionBattleInterface_MapData>().GetOpenFlag())
                                    {
                                        area.OnClickArea(ray);
                                    }
                                    
                                }
                            }
                        }
                    }
                }

            }
        }
        else
        {
            // On release every area is deselected; the remembered area gets its click only if the
            // press did not turn into a drag, and is forgotten either way.
            gameObject.BroadcastMessage("OnMapAreaUnSelect", false, SendMessageOptions.DontRequireReceiver);
            if (!m_bDrag)
            {
                if (m_objSelectMap != null )
                {
                    if(m_objSelectMap != null )
                    {
                        LegionBattleInterface_MapData objData = m_objSelectMap.gameObject.GetComponent<LegionBattleInterface_MapData>();
                        objData.OnClickArea();
                        m_objSelectMap = null;
                    }
                    
                }
            }
            m_objSelectMap = null;
            m_bDrag = false;
        }
    }
    void OnDrag(Vector2 delta)
    {
        // The offset's z carries the current scale, so correctPos keeps the scale and corrects
        // only the pan. m_bDrag is set even when dragging is locked.
        if (!m_lockDrag)
        {
            Vector3 off = correctPos(new Vector3((delta.x * m_f32DragValue), (delta.y * m_f32DragValue), m_sizeScale));

            Vector3 ptcur = m_targetTran.localPosition;
            ptcur.x += off.x;
            ptcur.y += off.y;
            m_targetTran.localPosition = ptcur;
        }
        m_bDrag = true;
    }
    public bool IsOccupited(string legionId)
    {

        // This is a linear scan of the last reply's "info" entries, so it needs
        // OnAckLegionAttackInfo to have run.
        for(int i=0;i<m_JsData["info"].Count;i++)
        {
            if(legionId == m_JsData["info"][i]["LegionId"].ToString())
            {
                return true;
            }
        }
        return false;
    }
    void OnBackButton()
    {
        UISystem.Instance.Backward(this.gameObject);
    }
    void OnMagnifyButton()
    {
        if (m_isMagnify == true)
        {
            // Asking for 0 ends at the smallest scale correctPos allows, the one where the map
            // just fills the screen height.
            setScale(0);
            m_ScalebtnSpr.spriteName = "round_fangda";
        }
        else
        {
            setScale(m_f32MaxSizeScale);
            m_ScalebtnSpr.spriteName = "round_suoxiao";
        }
        m_isMagnify = !m_isMagnify;
    }
    void OnContractionButton()
    {
    }

    // 设置地图放大倍数
    public void setScale(float scale)
    {
        //能收缩到最小状态
        if (m_targetTran == null)
            return;
        float realscale = scale;
        // Zero is swapped for a tiny value, which correctPos then raises to its minimum fitting
        // scale.
        if (realscale == 0)
            realscale = 0.0001f;
        Vector3 localpos = new Vector3(0, 0, realscale);
        Vector3 position = correctPos(localpos);

        // Only the clamped scale from correctPos is used. Its x and y results are dropped and the
        // map is re-centered.
        m_targetTran.localPosition = Vector3.zero;
        m_sizeScale = position.z;
        m_targetTran.localScale = new Vector3(position.z, position.z, 1);
    }

    //判断地图是否在视角之内
    public Vector3 correctPos(Vector3 off)
    {
        Vector3 result = off;
        Bounds bound = NGUIMath.CalculateRelativeWidgetBounds(transform, m_targetTran);
        m_lockDrag = false;

        float localScale = off.z;
        UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
        // Window width comes from the UI root's height times the camera aspect and ortho size. For
        // example, 640 × 1920/1080 × 1 ≈ 1137.8.
        float windowsWidth = (float)root.manualHeight * m_Camera.camera.pixelWidth / m_Camera.camera.pixelHeight * m_Camera.camera.orthographicSize;

        // Dividing by m_sizeScale gives the unscaled height. If the requested scale leaves the map
        // shorter than the screen, the scale is raised to fit and dragging is locked. For example,
        // a height of 800 at scale 1 with manualHeight 640 turns a request of 0.5 (400) into 0.8.
        if (bound.size.y / m_sizeScale * off.z < root.manualHeight)
        {
            float f = (float)root.manualHeight / (bound.size.y / m_sizeScale);
            if (localScale < f)
                localScale = f;
            m_lockDrag = true;
        }

        // The upper cap applies after the fit check, so it is the final limit.
        if (localScale > m_f32MaxSizeScale)
            localScale = m_f32MaxSizeScale;

        result.z = localScale;

        if (result.z < 1)
        {
            Debug.Log("ree");

        }
        // These are the map's edges after applying the requested delta at the new scale.
        Vector3 off_min = bound.center - (bound.size / m_sizeScale) * result.z * 0.5f + off;
        Vector3 off_max = bound.center + (bound.size / m_sizeScale) * result.z * 0.5f + off;

        // If the left edge would leave a gap, the delta is pushed back; otherwise the right edge
        // is checked. Only one side is corrected per axis.
        if (off_min.x > -windowsWidth * 0.5f)
            result.x -= (off_min.x + windowsWidth * 0.5f);
        else if (off_max.x < windowsWidth * 0.5f)
            result.x += (windowsWidth * 0.5f - off_max.x);

        // The same rule is applied vertically against the UI root's height.
        if (off_min.y > -root.manualHeight * 0.5f)
            result.y -= (off_min.y + root.manualHeight * 0.5f);
        else if (off_max.y < root.manualHeight * 0.5f)
            result.y += (root.manualHeight * 0.5f - off_max.y);
        return result;

    }


    /// <summary>
    /// Colors match when each of r, g and b differs by less than 0.01; alpha is ignored. For
    /// example, 0.5 and 0.505 match, while 0.5 and 0.52 do not.
    /// </summary>
    bool comparisonColor(Color c1, Color c2)
    {
        float error = 0.01f;

        if ((Mathf.Abs(c1.r - c2.r) < error) && (Mathf.Abs(c1.g - c2.g) < error) && (Mathf.Abs(c1.b - c2.b) < error))
        {
            return true;
        }
        return false;
    }
}
