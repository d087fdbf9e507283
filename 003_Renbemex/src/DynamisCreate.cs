/*
 * Shows a long JSON array in a scroll list with a fixed pool of 10 row objects that are recycled
 * as the panel moves. Init destroys earlier rows, builds the pool, sends each row its record
 * through SendMessage("Init"), and records the panel's starting y. Update compares the panel's y
 * with the previous frame. Moving one way, rows leave the front of the pool for the back; moving
 * the other way, they go back to the front. Each moved row gets a new index and position, then is
 * re-initialised or hidden past the data's ends. The pool stays ordered by consecutive indices.
 */
using UnityEngine;
using System.Collections.Generic;

public class DynamisCreate : MonoBehaviour
{
    /// <summary>
    /// Pairs a pooled row object with the data index it is showing.
    /// </summary>
    class Item
    {
        public int m_n32Index;
        public GameObject m_pobjGameObject;
    };

    /// <summary>
    /// Panel y just after Init; the offset from it gives the scroll distance in cells.
    /// </summary>
    float m_fOriginalY;
    /// <summary>
    /// Panel y at the previous Update; comparing against it gives the scroll direction.
    /// </summary>
    float m_fLastY;

    UIPanel m_objPanel;
    UIDraggablePanel m_objDraggablePanel;

    public GameObject m_objTarget;
    public UIGrid m_objGrids;

    List<Item> m_objRecords = new List<Item>();

    LitJson.JsonData m_JsData;

    public void Init(LitJson.JsonData data)
    {
        m_JsData = data;

        // The grid's parent must carry UIDraggablePanel and UIPanel; the panel's local y is the
        // scroll position read by Update.
        m_objDraggablePanel = m_objGrids.gameObject.transform.parent.GetComponent<UIDraggablePanel>();
        m_objPanel = m_objDraggablePanel.gameObject.GetComponent<UIPanel>();
        
        if (m_objRecords.Count != 0)
        {
            for (int i = 0; i < m_objRecords.Count; i++)
            {
                Destroy(m_objRecords[i].m_pobjGameObject);
            }

            m_objRecords.Clear();

            // Destroy is deferred, so DetachChildren takes the old rows out of the grid before new
            // ones are added and repositioned.
            m_objGrids.gameObject.transform.DetachChildren();
        }

        //创建列表
        //为了展示数据更加的流畅，扩张列表项，列表项的数量要多于上下边界可以看到的的列表项的数量
        //一般可以选择是2倍，只能多点，不能小于2倍的数量，否则展示时会出问题
        for (int i = 0; i != 10; i++)
        {
            GameObject objGameObject = Instantiate(m_objTarget) as GameObject;

            // Zero-padded names, for example 7 becoming "007", keep name order equal to index
            // order.
            objGameObject.name = i.ToString("000");

            objGameObject.transform.parent = m_objGrids.gameObject.transform;
            objGameObject.transform.localScale = Vector3.one;
            objGameObject.transform.localPosition = new Vector3(0, 0, 0);

            // With fewer than 10 records the extra rows stay hidden until Update gives them an
            // index inside the data.
            if (i < data.Count)
            {
                objGameObject.SendMessage("Init", data[i]);
            }
            else
            {
                objGameObject.SetActive(false);
            }

            Item pobjItem = new Item();

            pobjItem.m_n32Index = i;
            pobjItem.m_pobjGameObject = objGameObject;

            m_objRecords.Add(pobjItem);
        }

        m_objGrids.Reposition();

        m_fOriginalY = m_objPanel.transform.localPosition.y;
        m_fLastY = m_objPanel.transform.localPosition.y;
    }

    void Update()
    {
        // Before Init the pool is empty and m_objPanel is unset, so this check also keeps Update
        // away from both.
        if (m_objRecords.Count < 2)
        {
            return;
        }

        int n32Index = 0;

        if (m_fLastY < m_objPanel.transform.localPosition.y)
        {
            float fMove = m_objPanel.transform.localPosition.y - m_fOriginalY;
            // For example, with cellHeight 100 and a move of 450 this gives 4, and minus 2 gives
            // 2. Pool indices 0 and 1 then move to the end as 10 and 11, leaving 2 to 11.
            n32Index = (int)(fMove / m_objGrids.cellHeight);
            m_fLastY = m_objPanel.transform.localPosition.y;

            n32Index -= 2;

            while (m_objRecords[0].m_n32Index < n32Index)
            {
                Item pobjItem = m_objRecords[0];
                m_objRecords.RemoveAt(0);

                pobjItem.m_n32Index = m_objRecords[m_objRecords.Count - 1].m_n32Index + 1;
                m_objRecords.Add(pobjItem);

                // A row is placed at y = -index × cellHeight, so index 10 with cellHeight 100 sits
                // at -1000.
                pobjItem.m_pobjGameObject.transform.localPosition = new Vector3(0, -pobjItem.m_n32Index * m_objGrids.cellHeight, 0);

                // Indices past the data or below zero keep the row hidden.
                if (pobjItem.m_n32Index >= m_JsData.Count || pobjItem.m_n32Index < 0)
                {
                    pobjItem.m_pobjGameObject.SetActive(false);
                }
                else
                {
                    pobjItem.m_pobjGameObject.SetActive(true);
                    pobjItem.m_pobjGameObject.SendMessage("Init", m_JsData[pobjItem.m_n32Index]);
                    runeInfoPanel pobjRuneInfoPanel = pobjItem.m_pobjGameObject.GetComponent<runeInfoPanel>();
                }
            }

        }
        else if (m_fLastY > m_objPanel.transform.localPosition.y)
        {
            float fMove = m_objPanel.transform.localPosition.y - m_fOriginalY;
            n32Index = (int)(fMove / m_objGrids.cellHeight);
            m_fLastY = m_objPanel.transform.localPosition.y;

            n32Index -= 2;

            // This gives the last index the pool should reach. For example, with cellHeight 100
            // and a move of 150 the result is 1 - 2 + 10 = 9, so pool 2 to 11 moves 11 and then 10
            // to the front as 1 and 0.
            n32Index += 10;

            while (m_objRecords[m_objRecords.Count - 1].m_n32Index > n32Index)
            {
                Item pobjItem = m_objRecords[m_objRecords.Count - 1];
                m_objRecords.RemoveAt(m_objRecords.Count - 1);

                pobjItem.m_n32Index = m_objRecords[0].m_n32Index - 1;
                m_objRecords.Insert(0, pobjItem);

                pobjItem.m_pobjGameObject.transform.localPosition = new Vector3(0, -pobjItem.m_n32Index * m_objGrids.cellHeight, 0);

                // Negative indices can come from scrolling past the top and leave the row hidden.
                if (pobjItem.m_n32Index >= m_JsData.Count || pobjItem.m_n32Index < 0)
                {
                    pobjItem.m_pobjGameObject.SetActive(false);
                }
                else
                {
                    pobjItem.m_pobjGameObject.SetActive(true);
                    pobjItem.m_pobjGameObject.SendMessage("Init", m_JsData[pobjItem.m_n32Index]);
                    runeInfoPanel pobjRuneInfoPanel = pobjItem.m_pobjGameObject.GetComponent<runeInfoPanel>();
                }
            }
        }

        m_fLastY = m_objPanel.transform.localPosition.y;
    }
}
