/*
 * Holds the selection state that the strengthen, sell and select layers share: the mode, one
 * selected target ID, a list of material IDs, and the sort and filter choices for cards and runes.
 * Init resets the filters to all entries by get time and clears the IDs.
 */
using UnityEngine;
using System.Collections.Generic;

public class StrengthenOpData
{
    public enum Type
    {
        eCardStrengthen = 0,    // 强化卡
        /// <summary>
        /// Same value as eCardStrengthen, so eRuneStrengthen still gets 1 and the later members
        /// follow from there.
        /// </summary>
        eUpgradeCard = eCardStrengthen, // CardRuneMsg's name of the card strengthening
        eRuneStrengthen,        // 强化符文
        eCardEvolution,         // 卡牌进化
        eCardWash,              // 卡牌技能洗练
    }

    public Type m_Type;

    public int m_n32MaxStar;

    public string m_strSelectID;
    public List<string> m_strIDsMaterial = new List<string>();

    // 卡牌强化数据
    public Common.UICardSortType m_eCardSortType;     // 排序类型
    public Common.UIStar m_eCardStar;                 // 显示星级
    public Common.UICardRace m_eCardRace;             // 显示种族

    // 强化符文
    public Common.UIRuneSortType m_eRuneSortType;       // 排序类型
    public Common.UIStar m_eRuneStar;                   // 显示星级
    public Common.UIRuneProperty m_eRuneProperty;       // 显示属性

    // 初始化强化卡牌数据
    public void Init()
    {
        m_eCardSortType = Common.UICardSortType.OrderByGetTime;
        m_eCardStar = Common.UIStar.AllStar;
        m_eCardRace = Common.UICardRace.AllRace;

        // 初始化强化符文数据
        m_eRuneSortType = Common.UIRuneSortType.OrderByGetTime;
        m_eRuneStar = Common.UIStar.AllStar;
        m_eRuneProperty = Common.UIRuneProperty.AllProperty;

        // Init relies on ClearIDsData for the IDs, so filters and selection are reset together.
        ClearIDsData();
    }


    public bool FindID(string id)
    {
        return m_strIDsMaterial.Contains(id);
    }

    /// <summary>
    /// Resets the target to null as well as the materials; the material list object itself is kept,
    /// so anyone holding a reference to it sees the change.
    /// </summary>
    public void ClearIDsData()
    {
        m_strSelectID = null;
        if (m_strIDsMaterial.Count > 0)
        {
            m_strIDsMaterial.Clear();
        }
    }
}
