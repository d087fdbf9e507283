/*
 * Shows a scrollable list of exchangeable runes and lets the player trade fragments for one.
 * OnLoad requests the fragment counts from the server, collects the runes whose Property is 1 to 4
 * (grouped by that value), and fills a fixed pool of ten row objects. OnAckGetPieceList writes the
 * three fragment counts into the labels. As the panel scrolls, Update moves pool rows from one end
 * to the other and rebinds each to the rune at its new index, so ten objects cover the whole list.
 * SelectRune keeps one selected rune ID in m_strSelect, and OnClickExchange posts it and reloads
 * the counts on success.
 */
using UnityEngine;
using System.Collections.Generic;
public class ExChangeInterface : MonoBehaviour {
    public UIGrid m_objGrids;
    public GameObject m_objRuneInfoPanelPrefab;
    public StringIDLabel m_strLabel1;
    public StringIDLabel m_strLabel2;
    public StringIDLabel m_strLabel3;

    /// <summary>
    /// Runes shown in the list, ordered by Property group; a row whose index is i shows
    /// m_objRunes[i].
    /// </summary>
    private RuneInfo[] m_objRunes;
    /// <summary>
    /// Pairs a pooled row object with the list index it currently shows; Update changes the index
    /// each time it recycles the row.
    /// </summary>
    private class Item
    {
        public int m_n32Index;
        public GameObject m_pobjGameObject;
    }
    /// <summary>
    /// Pool rows kept in index order, so the first item holds the lowest index and the last item
    /// the highest; Update relies on this when it moves rows between the ends.
    /// </summary>
    private List<Item> m_objRecords = new List<Item>();
    /// <summary>
    /// Rune ID of the selected rune, or null when none is selected; it is kept as an ID rather than
    /// a row because rows are rebound to other runes while scrolling.
    /// </summary>
    private string m_strSelect;

    /// <summary>
    /// Panel y at load time; the scroll distance is measured from it.
    /// </summary>
    private float m_fOriginalY;
    /// <summary>
    /// Panel y in the previous frame, compared with the current y to tell the scroll direction.
    /// </summary>
    private float m_fLastY;
    private UIPanel m_objPanel;
    private UIDraggablePanel m_objDraggablePanel;

    private void Awake()
    {
        {
            // The prefab path depends on the client language; the loaded prefab is stored in the
            // callback and cloned for every row in OnLoad.
            string prefabRoute = "GUI/Muse/runeInfoPanel";
            if (GameClient.Instance.m_strLanguage == "ru") // Russian resources
            {
                prefabRoute = "GUI/Muse/runeInfoPanel_ru";
            }
            ResourceSystem.Load(prefabRoute, delegate(Object prefab)
            {
                m_objRuneInfoPanelPrefab = prefab as GameObject;
            });
        }
    }
	void OnLoad (UISystem.LoadOperation op) 
    {
        // Keeps the layer in its loading state until OnAckGetPieceList calls OnLoadOK.
        op.bInLoading = true;
        HttpClient.Instance.Request("meditation.php?do=ExchangeList", null, OnAckGetPieceList);
        // Each string ID has a $0 placeholder that OnAckGetPieceList fills through Format.
        m_strLabel1.stringID = "蓝色碎片$0个";
        m_strLabel2.stringID = "紫色碎片$0个";
        m_strLabel3.stringID = "金色碎片$0个";
        // The grid's parent carries the draggable panel, and that same object carries the UIPanel
        // whose local y changes while scrolling.
        m_objDraggablePanel = m_objGrids.gameObject.transform.parent.GetComponent<UIDraggablePanel>();
        m_objPanel = m_objDraggablePanel.gameObject.GetComponent<UIPanel>();
        // On a repeat load, rows from the earlier load are destroyed and detached, so the grid
        // starts empty and m_objRecords holds only the new pool.
        if (m_objRecords.Count != 0)
        {
            for (int i = 0; i < m_objRecords.Count; i++)
            {
                Destroy(m_objRecords[i].m_pobjGameObject);
            }
            m_objRecords.Clear();
            m_objGrids.gameObject.transform.DetachChildren();
        }
        RuneInfo[] allRunes = Singleton<RuneDataBase>.Instance.GetRunes(RuneMask.Star_5 | RuneMask.Star_4 | RuneMask.Star_3 | RuneMask.Property_4 | RuneMask.Property_3 | RuneMask.Property_2 | RuneMask.Property_1);
        // Sized to every fetched rune as an upper bound, then trimmed once the grouping below is
        // done.
        m_objRunes = new RuneInfo[allRunes.Length];
        int n32Index = 0;
        // Runes are sorted into groups by Property "1" to "4"; runes with any other Property are
        // skipped, and m_objRunes is cut to the runes kept.
        for (int i = 1; i <= 4; i++)
        {
            // Database order is kept within each group; for example, runes with Property "2", "1",
            // "2" become the "1" rune followed by both "2" runes.
            for (int j = 0; j < allRunes.Length; j++)
            {
                if (allRunes[j].Property == i.ToString())
                    m_objRunes[n32Index++] = allRunes[j];
            }
        }
        System.Array.Resize(ref m_objRunes, n32Index);
        // Exactly ten rows are created whatever the rune count; with 6 runes, rows 6 to 9 are
        // built but hidden.
        for (int i = 0; i < 10; ++i)
        {
            GameObject pobjGameObject = Instantiate(m_objRuneInfoPanelPrefab) as GameObject;

            pobjGameObject.name = i.ToString("000");
            pobjGameObject.transform.parent = m_objGrids.gameObject.transform;
            pobjGameObject.transform.localScale = Vector3.one;
            pobjGameObject.transform.localPosition = new Vector3(0, 0, 0);
            if (i < m_objRunes.Length)
                pobjGameObject.GetComponent<runeInfoPanel>().Init(m_objRunes[i], this.gameObject);
            else
                pobjGameObject.SetActive(false);
            Item item = new Item();
            item.m_n32Index = i;
            item.m_pobjGameObject = pobjGameObject;
            m_objRecords.Add(item);
        }
        m_objGrids.Reposition();
        // Both values are read after Reposition, so the first scroll frame is compared against the
        // panel's starting position.
        m_fOriginalY = m_objPanel.transform.localPosition.y;
        m_fLastY = m_objPanel.transform.localPosition.y;
   
	}
    private void OnAckGetPieceList(Response res)
    {
        // OnLoadOK runs before the error check so that loading ends on both paths; on failure the
        // layer is closed.
        UISystem.Instance.OnLoadOK(this.gameObject);
        if (res.NetError == true || res.Success == false)
        {
            UISystem.Instance.Backward(this.gameObject);
            return;
        }
        // Fragment_3, Fragment_4 and Fragment_5 fill labels 1, 2 and 3 in that order.
        m_strLabel1.Format(res.Data["Fragment_3"].ToString());
        m_strLabel2.Format(res.Data["Fragment_4"].ToString());
        m_strLabel3.Format(res.Data["Fragment_5"].ToString());
        Singleton<GuideSystem>.Instance.OnEvent(GuideCondition.EnterExchangePieceUI);
        
    }
    /// <summary>
    /// Returns the pool row that currently shows the rune with this ID, or null when the ID is
    /// empty or no row shows it, as happens once that rune has scrolled out of the pool.
    /// </summary>
    private GameObject findSelectGameObject(string str)
    {
        if (string.IsNullOrEmpty(str))
            return null;
        for (int i = 0; i < m_objRecords.Count; i++)
        {
            if (m_objRecords[i] == null)
                continue;
            if (str == m_objRecords[i].m_pobjGameObject.GetComponent<runeInfoPanel>().GetRuneId())
                return m_objRecords[i].m_pobjGameObject;
        }
        return null;
    }
    /// <summary>
    /// Removes the highlight from the previous selection's row if it is in the pool, then either
    /// toggles off (same rune clicked again) or records and highlights the new rune. For example,
    /// clicking rune A twice: the first call sets m_strSelect to A and calls Active; the second
    /// calls Cancel on A's row and sets m_strSelect to null.
    /// </summary>
    public void SelectRune(runeInfoPanel script)
    {
        if (!string.IsNullOrEmpty(m_strSelect))
        {
            GameObject cancelObject = findSelectGameObject(m_strSelect);
            if (cancelObject)
            {
                cancelObject.GetComponent<runeInfoPanel>().Cancel();
            }
        }
        if (m_strSelect == script.GetRuneId())
        {
            m_strSelect = null;
            return;
        }
        m_strSelect = script.GetRuneId();
        script.gameObject.GetComponent<runeInfoPanel>().Active();
    }
	// Update is called once per frame
	void Update () 
    {
        // Recycling needs at least two rows, because a moved row takes its new index from the row
        // at the opposite end.
        if (m_objRecords.Count < 2)
            return;
        int boundIndex;
        // Scrolling up (panel y rising): rows whose index falls more than two rows behind the
        // first visible one move to after the last row.
        if (m_fLastY < m_objPanel.transform.localPosition.y)
        {
            float distance = m_objPanel.transform.localPosition.y - m_fOriginalY;
            // Example with cellHeight 100: the panel rises 450 from its original y, so 450/100
            // gives 4 and boundIndex becomes 2. Rows 0 and 1 then move after row 9 and become 10
            // and 11.
            boundIndex  = (int)(distance/m_objGrids.cellHeight);
            m_fLastY = m_objPanel.transform.localPosition.y;
            boundIndex -= 2;
            while (m_objRecords[0].m_n32Index < boundIndex)
            {
                Item temp = m_objRecords[0];
                m_objRecords.RemoveAt(0);
                temp.m_n32Index = m_objRecords[m_objRecords.Count - 1].m_n32Index + 1;
                m_objRecords.Add(temp);

                // The row is placed directly at its index, index × cellHeight below the origin,
                // without calling Reposition.
                temp.m_pobjGameObject.transform.localPosition = new Vector3(0, -temp.m_n32Index * m_objGrids.cellHeight, 0);
                // Indexes outside the rune array are hidden, which lets the pool run past either
                // end of the list.
                if (temp.m_n32Index >= m_objRunes.Length || temp.m_n32Index < 0)
                {
                    temp.m_pobjGameObject.SetActive(false);
                }
                else
                {
                    temp.m_pobjGameObject.SetActive(true);
                    temp.m_pobjGameObject.GetComponent<runeInfoPanel>().Init(m_objRunes[temp.m_n32Index], this.gameObject);
                    runeInfoPanel script = temp.m_pobjGameObject.GetComponent<runeInfoPanel>();
                    // A rebound row may still carry a highlight from its previous rune, so the
                    // highlight is set again from whether the new rune ID matches the selection.
                    if (script.GetRuneId() != m_strSelect)
                                script.Cancel();
                    else
                        script.Active();
                }
                
            }
        }
        else if (m_fLastY > m_objPanel.transform.localPosition.y)
        {
            float distance = m_objPanel.transform.localPosition.y - m_fOriginalY;
            boundIndex = (int)(distance / m_objGrids.cellHeight);
            m_fLastY = m_objPanel.transform.localPosition.y;
            boundIndex -= 2;
            boundIndex += 10;
            while (m_objRecords[m_objRecords.Count -1].m_n32Index > boundIndex)
            {
                Item temp = m_objRecords[m_objRecords.Count - 1];
                m_objRecords.RemoveAt(m_objRecords.Count - 1);
                temp.m_n32Index = m_objRecords[0].m_n32Index - 1;
                m_objRecords.Insert(0, temp);

                temp.m_pobjGameObject.transform.localPosition = new Vector3(0, -temp.m_n32Index * m_objGrids.cellHeight, 0);
                if (temp.m_n32Index >= m_objRunes.Length || temp.m_n32Index < 0)
                {
                    temp.m_pobjGameObject.SetActive(false);
                }
                else
                {
                    temp.m_pobjGameObject.SetActive(true);
                    temp.m_pobjGameObject.GetComponent<runeInfoPanel>().Init(m_objRunes[temp.m_n32Index], this.gameObject);
                    runeInfoPanel script = temp.m_pobjGameObject.GetComponent<runeInfoPanel>();
                    if (script.GetRuneId() != m_strSelect)
                        script.Cancel();
                    else
                        script.Active();
                }

            }
        }
        // Recorded every frame, even when the panel has not moved.
        m_fLastY = m_objPanel.transform.localPosition.y;
	}
    private void OnClickBack()
    {
        UISystem.Instance.Backward(this.gameObject);
    }
    private void OnClickExchange()
    {
        // Without a selection the click does nothing; otherwise the rune ID is posted and the
        // loading state is shown until OnAckExChange.
        if (string.IsNullOrEmpty(m_strSelect))
            return;
        WWWForm objForm = new WWWForm();
        objForm.AddField("RuneId", m_strSelect);
        HttpClient.Instance.Request("meditation.php?do=Exchange", objForm, OnAckExChange);
        UISystem.Instance.ShowLoading(this.gameObject);
    }
    private void OnAckExChange(Response res)
    {
        // On failure only the loading state is ended; on success the list request's
        // OnAckGetPieceList ends it.
        if (res.NetError == true || res.Success == false)
        {
            UISystem.Instance.OnLoadOK(this.gameObject);
            return;
        }
        // The fragment list is requested again so the labels show the reduced counts, and a
        // message box confirms the exchange.
        HttpClient.Instance.Request("meditation.php?do=ExchangeList", null, OnAckGetPieceList);
        UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox",
			delegate(GameObject layer)
			{
				Alpha_MsgBox box = layer.GetComponent<Alpha_MsgBox>();
				box.Init("符文兑换成功!", "dialog_sclose");
			});

    }
    
}
