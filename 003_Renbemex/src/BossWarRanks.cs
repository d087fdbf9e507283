/*
 * Shows one page of the boss ranking list: on load, and from the two rank buttons, it posts a
 * start rank and a page size, then rebuilds the grid rows from the reply. Honor and award data
 * come in through Init from the boss screen and are only passed on to the awards layer. The
 * player's own rank from each reply sets where the My Ranks button starts its page.
 */
using UnityEngine;
using LitJson;

public class BossWarRanks : MonoBehaviour {

    int m_n32MyHonor;
    public GameObject m_objRankingElement;
    public UIGrid m_Rankparent;
    

    /// <summary>
    /// Page size, sent as Amount with every rank request.
    /// </summary>
    public int m_n32Amount = 10;

    /// <summary>
    /// Starts at 1, so before any reply My Ranks shows the same page as Top Ranks.
    /// </summary>
    int m_n32MyRanking = 1;
    JsonData m_pobjRankAwards;
    JsonData m_pobjWinAward;
    JsonData m_pobjHonorAwards;

    private void OnLoad(UISystem.LoadOperation op)
    {
        op.bInLoading = true;
        NetSGetRanks(1);
    }
    public void Init(int honor, JsonData rankAwards, JsonData winAward, JsonData honorAwards)
    {
        m_pobjRankAwards = rankAwards;
        m_pobjWinAward = winAward;
        m_pobjHonorAwards = honorAwards;
        m_n32MyHonor = honor;
    }
    void NetSGetRanks(int index)
    {
        WWWForm frm = new WWWForm();
        frm.AddField("StartRank", index);
        frm.AddField("Amount",m_n32Amount);
        HttpClient.Instance.Request("boss.php?do=GetRanks", frm, NetRGetRanks);
    }
    void NetRGetRanks(Response ret)
    {
        // Loading is closed on both success and failure; a failed reply leaves the old rows in
        // place.
        UISystem.Instance.OnLoadOK(gameObject);
        if (ret.Success)
        {
            Debug.Log(ret.ToJson());
            UIDraggablePanel dragPanel = m_Rankparent.transform.parent.GetComponent<UIDraggablePanel>();
            dragPanel.ResetPosition();
            for (int i = 0; i < m_Rankparent.transform.childCount; ++i)
            {
                Destroy(m_Rankparent.transform.GetChild(i).gameObject);
            }
            // Destroy only takes effect at the end of the frame, so the old rows are detached to
            // keep the grid from laying them out together with the new ones.
            m_Rankparent.transform.DetachChildren();

            for (int n32ElementIdx = 0; n32ElementIdx < ret.Data["RankUsers"].Count; ++n32ElementIdx)
            {
                RankUser rankUser = new RankUser(ret.Data["RankUsers"][n32ElementIdx]);
                GameObject go = Instantiate(m_objRankingElement) as GameObject;
                go.transform.parent = m_Rankparent.transform;
                go.transform.localPosition = new Vector3(0, 0, -1);
                go.transform.localScale = new Vector3(1, 1, 1);
                go.name = "Rank_" + n32ElementIdx.ToString();
                RankingElement element = go.GetComponent<RankingElement>();
                element.SetRank(rankUser);
            }
            // Rows are created at the grid origin, and this flag makes the grid lay them out.
            m_Rankparent.repositionNow = true;
            // The next OnMyRanks call starts its page at this rank.
            m_n32MyRanking = int.Parse(ret.Data["Rank"].ToString());
        }
    }

    void OnTopRanks()
    {
        NetSGetRanks(1);
    }
    void OnMyRanks()
    {
        NetSGetRanks(m_n32MyRanking);
    }
	void OnAwards() {
        UISystem.Instance.CreateLayer("BossWar/BossHonorAwards", (GameObject layer) =>
        {
            BossHonorAwards boss = layer.GetComponent<BossHonorAwards>();
            boss.Init(m_n32MyHonor, m_pobjRankAwards, m_pobjWinAward, m_pobjHonorAwards);
        });
	}
    void OnReturn() {
        UISystem.Instance.Backward(gameObject);
    }
}
