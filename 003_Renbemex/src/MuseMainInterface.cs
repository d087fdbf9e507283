/*
 * Drives the meditation screen: four characters, a coin count and up to ten award slots. OnLoad
 * requests the current state; both that reply and each muse reply go through RefreshShow.
 * RefreshShow grays every character with the white shader, restores the original shader for each
 * one in NpcList, and moves the highlight effect to the highest listed character. A muse click
 * posts the selected character and puts the returned award in the next slot; a handle click sends
 * a deal request, shows the result panel, clears the slots and reloads. While the guide wrapper is
 * paused, muse and handle clicks run scripted local steps and back and exchange clicks are
 * ignored.
 */
using UnityEngine;

public class MuseMainInterface : MonoBehaviour 
{
	/// <summary>
	/// Passed with guide events; its paused flag, read right after each OnEvent call, switches the
	/// click handlers to their scripted path.
	/// </summary>
	public class MuseIUIWrapper : IUIWrapper
	{
		private bool m_bStop;
		
		public void Pause()
		{
			m_bStop = true;
		}
		public void Resume()
		{
			m_bStop = false;
		}
		public bool IsPaused()
		{
			return m_bStop;
		}
		public void Control(string param)
        {

        }
	}
    public MuseIUIWrapper m_objWrapper = new MuseIUIWrapper();

    public UITexture[] m_objNpc = new UITexture[4];

    public UIGrid m_objPiecesGrid;

    public UILabel m_labelCoins;

    public UnityEngine.Shader m_objShaderWhite;

    /// <summary>
    /// Shader the first character had at load; RefreshShow and ChangeSelect treat a character with
    /// this shader as unlocked.
    /// </summary>
    private UnityEngine.Shader m_objShaderOrigin;

    public GameObject m_objPiecesBackground;

    public UIGrid m_objPieceGrids;

    public GameObject m_objShowHandleRusultPrefab;


    public GameObject m_objPiecePrefab;

    /// <summary>
    /// Award slots filled in order; m_n32AwardItemCnt is the index of the next free slot.
    /// </summary>
    public GameObject[] m_objPieces = new GameObject[10];

    /// <summary>
    /// Zero-based character index, -1 until one is picked; the server ID is one higher.
    /// </summary>
    private int m_n32SelectNpcIndex = -1;
    private Effect m_objSelectNpcEffect;

    /// <summary>
    /// Number of filled award slots, which is also the slot the next award goes into.
    /// </summary>
    private int m_n32AwardItemCnt;
    /// <summary>
    /// Scripted award entries; which of them are still null records how far the scripted muse steps
    /// have gone.
    /// </summary>
    private LitJson.JsonData m_JsFresh1;
    private LitJson.JsonData m_JsFresh2;
    private void OnLoad(UISystem.LoadOperation op)
    {
        op.bInLoading = true;
        HttpClient.Instance.Request("meditation.php?do=Info", null, OnAckGetMuseInfo);
        // The first character's shader is captured before it is whitened, so all four show gray
        // until the response arrives.
        m_objShaderOrigin = m_objNpc[0].shader;
        m_objNpc[0].shader = m_objShaderWhite;
    }

    private void OnAckGetMuseInfo(Response res)
    {
        // Loading ends on both paths; a failed reply also closes the layer.
        UISystem.Instance.OnLoadOK(this.gameObject);
        if (res.NetError == true || res.Success == false)
        {
            UISystem.Instance.Backward(this.gameObject);
            return;
        }
        RefreshShow(res);
        // Fills one slot per AwardList entry starting at slot 0; the count then becomes the next
        // free slot, so later muse results are appended after them.
        for (int i = 0; i < res.Data["AwardList"].Count; i++)
        {
            m_objPieces[i].GetComponent<piecePrefab>().Init(res.Data["AwardList"][i], this);
        }
        m_n32AwardItemCnt = res.Data["AwardList"].Count;   
        m_objPiecesGrid.Reposition();
        Singleton<GuideSystem>.Instance.OnEvent(GuideCondition.EnterMuse, m_objWrapper);
        
    }
    private void RefreshShow(Response res)
    {
        m_labelCoins.text = res.Data["Coins"].ToString();
        // The coin value is parsed back from the label text to keep the user data in step with the
        // display.
        UserData.Instance.Info.Coins = int.Parse(m_labelCoins.text);
        int max = -1;
        for (int i = 0; i < m_objNpc.Length; i++)
        {
            m_objNpc[i].shader = m_objShaderWhite;
        }
        // NpcList IDs are one-based; for NpcList [1, 3], m_objNpc[0] and m_objNpc[2] get the
        // original shader, max becomes 2, and index 2 is selected and highlighted.
        for (int i = 0; i < res.Data["NpcList"].Count; i++)
        {
            int npcIndex = int.Parse(res.Data["NpcList"][i].ToString()) - 1;
            m_objNpc[npcIndex].shader = m_objShaderOrigin;
            if (npcIndex > max)
                max = npcIndex;
        }
        if (max != -1)
        {
            m_n32SelectNpcIndex = max;
            if (m_objSelectNpcEffect != null)
            {
                Destroy(m_objSelectNpcEffect.gameObject);
            }
            // The earlier effect is destroyed first, and the new one is created and placed under
            // the character's parent when its callback runs.
            Effect.Create("fx_card_active", delegate(Effect effect)
            {
                m_objSelectNpcEffect = effect;
                m_objSelectNpcEffect.transform.parent = m_objNpc[max].transform.parent;
                m_objSelectNpcEffect.transform.localScale = Vector3.one;
                m_objSelectNpcEffect.transform.localPosition = new Vector3(0, 0, 0);
            });
            
        }
    }
	// Update is called once per frame
	void Update () 
    {
        // Each frame the grid is placed 100 units right of the background's left edge and the cell
        // width is derived from that. Example: background x scale 800 gives x = -400 + 100 = -300
        // and cellWidth = 300 × 2 / 4 = 150.
        m_objPieceGrids.transform.localPosition = new Vector3(-m_objPiecesBackground.transform.localScale.x / 2+100, m_objPieceGrids.transform.localPosition.y,m_objPieceGrids.transform.localPosition.z);
        m_objPieceGrids.cellWidth = -m_objPieceGrids.transform.localPosition.x*2/4;
        m_objPieceGrids.Reposition();
	}
    private void OnClickMuse()
    {
        // The guide event is sent first, so its effect on the paused flag decides which path runs
        // below.
        Singleton<GuideSystem>.Instance.OnEvent(GuideCondition.GetMuseResult, m_objWrapper);
        if (m_objWrapper.IsPaused())
        {
            // The first scripted click fills a slot with Type "3", Value "1". The second fills one
            // with Type "2", Value "3" and moves the selection and highlight to index 1. Later
            // paused clicks do nothing because both entries are already set.
            if (m_JsFresh1 == null && m_JsFresh2 == null)
            {
                m_JsFresh1 = new LitJson.JsonData();
                m_JsFresh1["Type"] = "3";
                m_JsFresh1["Value"] = "1";
                m_objPieces[m_n32AwardItemCnt].GetComponent<piecePrefab>().Init(m_JsFresh1, this);
                m_n32AwardItemCnt++;
                
            }
            else if (m_JsFresh1 != null && m_JsFresh2 == null)
            {
                m_JsFresh2 = new LitJson.JsonData();
                m_JsFresh2["Type"] = "2";
                m_JsFresh2["Value"] = "3";
                m_objPieces[m_n32AwardItemCnt].GetComponent<piecePrefab>().Init(m_JsFresh2, this);
                m_n32AwardItemCnt++;
                m_n32SelectNpcIndex = 1;
                if (m_objSelectNpcEffect != null)
                {
                    Destroy(m_objSelectNpcEffect.gameObject);
                }
                Effect.Create("fx_card_active", delegate(Effect effect)
                {
                    m_objSelectNpcEffect = effect;
                    m_objSelectNpcEffect.transform.parent = m_objNpc[m_n32SelectNpcIndex].transform.parent;
                    m_objSelectNpcEffect.transform.localScale = Vector3.one;
                    m_objSelectNpcEffect.transform.localPosition = new Vector3(0, 0, 0);
                });
               
            }
            
            return;
        }
        WWWForm objForm = new WWWForm();
        // Posts the one-based ID, so index 0 is sent as "1".
        objForm.AddField("NpcId", (m_n32SelectNpcIndex+1).ToString());
        HttpClient.Instance.Request("meditation.php?do=Npc", objForm, OnAckMuse);
        UISystem.Instance.ShowLoading(this.gameObject);
    }
    private void OnAckMuse(Response res)
    {
        // A failed reply only ends loading and leaves the slots and coins unchanged.
        UISystem.Instance.OnLoadOK(this.gameObject);
        if (res.NetError == true || res.Success == false)
        {
            return;
        }
        RefreshShow(res);
        // The returned award goes into the next free slot, then the count advances.
        m_objPieces[m_n32AwardItemCnt].GetComponent<piecePrefab>().Init(res.Data["AwardItem"], this);
        m_n32AwardItemCnt++;

    }
    
    private void OnClickHandle()
    {
        Singleton<GuideSystem>.Instance.OnEvent(GuideCondition.ClickButtonMuseHandle, m_objWrapper);
        if (m_objWrapper.IsPaused())
        {
            // Scripted deal: a local JSON reply with the coins raised by 1200 is fed to the result
            // panel in place of server data. Then the selection and slot count reset and every
            // slot is cleared.
            string json = "{\"Coins\":" + (UserData.Instance.Info.Coins + 1200).ToString() + ",\"Sells\":[{\"Type\":3,\"Value\":1,\"Num\":1}],\"Rewards\":[{\"Type\":2,\"Value\":3,\"Num\":1}]}";
            LitJson.JsonData objData = LitJson.JsonMapper.ToObject(json);
            GameObject go = Instantiate(m_objShowHandleRusultPrefab) as GameObject;
            go.transform.parent = this.gameObject.transform;
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = new Vector3(0, 0, -25);
            go.GetComponent<ShowHandleRusult>().Init(objData, this);

            m_n32SelectNpcIndex = 0;
            m_n32AwardItemCnt = 0;
            if (m_objSelectNpcEffect != null)
            {
                Destroy(m_objSelectNpcEffect.gameObject);
            }
            Effect.Create("fx_card_active", delegate(Effect effect)
            {
                m_objSelectNpcEffect = effect;
                m_objSelectNpcEffect.transform.parent = m_objNpc[m_n32SelectNpcIndex].transform.parent;
                m_objSelectNpcEffect.transform.localScale = Vector3.one;
                m_objSelectNpcEffect.transform.localPosition = new Vector3(0, 0, 0);
            });
            for (int i = 0; i < m_objPieces.Length; i++)
            {
                m_objPieces[i].GetComponent<piecePrefab>().Clear();
            }
            return;
        }
        // With no awards in the slots, no deal request is sent.
        if (m_n32AwardItemCnt == 0)
        {
            return;
        }
        HttpClient.Instance.Request("meditation.php?do=Deal", null, OnAckHandle);
        UISystem.Instance.ShowLoading(this.gameObject);
    }
    private void OnAckHandle(Response res)
    {
        // On success OnLoadOK is not called here; OnAckGetMuseInfo, from the Info request below,
        // ends loading.
        if (res.NetError == true || res.Success == false)
        {
            UISystem.Instance.OnLoadOK(this.gameObject);
            return;
        }
        GameObject go = Instantiate(m_objShowHandleRusultPrefab) as GameObject;
        go.transform.parent = this.gameObject.transform;
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = new Vector3(0, 0, -25);
        go.GetComponent<ShowHandleRusult>().Init(res.Data, this);
        // Slots are cleared before the reload; OnAckGetMuseInfo then refills them from AwardList
        // and resets the count.
        for (int i = 0; i < m_objPieces.Length; i++)
        {
            m_objPieces[i].GetComponent<piecePrefab>().Clear();
        }
        HttpClient.Instance.Request("meditation.php?do=Info", null, OnAckGetMuseInfo);
    }
    private void OnClickNpc1()
    {
        ChangeSelect(0);
    }
    private void OnClickNpc2()
    {
        ChangeSelect(1);
    }
    private void OnClickNpc3()
    {
        ChangeSelect(2);
    }
    private void OnClickNpc4()
    {
        ChangeSelect(3);
    }
    private void ChangeSelect(int i)
    {
        // Only unlocked characters (original shader) move the highlight and the selected index.
        if (m_objNpc[i].shader == m_objShaderOrigin)
        {
            // The effect is recreated only when the selection changes; clicking the current
            // character keeps its effect.
            if (i != m_n32SelectNpcIndex)
            {
                if (m_objSelectNpcEffect != null)
                {
                    Destroy(m_objSelectNpcEffect.gameObject);
                }
                Effect.Create("fx_card_active", delegate(Effect effect)
                {
                    m_objSelectNpcEffect = effect;
                    m_objSelectNpcEffect.transform.parent = m_objNpc[i].transform.parent;
                    m_objSelectNpcEffect.transform.localScale = Vector3.one;
                    m_objSelectNpcEffect.transform.localPosition = new Vector3(0, 0, 0);
                });
            }
            m_n32SelectNpcIndex = i;
        }
    }
    private void OnClickExchange()
    {
        if (m_objWrapper.IsPaused())
            return;
        UISystem.Instance.CreateLayer("Muse/ExChange");
       
    }
    private void OnClickBack()
    {
        if (m_objWrapper.IsPaused())
            return;
        UISystem.Instance.Backward(this.gameObject);
    }
}
