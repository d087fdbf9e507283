/*
 * Screen for a timed maze made of one own slot and seven sub-maze slots. On load it clears two
 * guide steps and asks for the maze state; the reply loads item prefabs into m_objs and, if every
 * sub-maze is open, plays an opening effect and starts a countdown. The countdown runs on
 * InvokeRepeating of RefreshTime and closes all slots when it reaches zero. Buying time goes
 * through OnClickAdd and OnAckAdd, and OnRefresh asks for the state again and redraws the existing
 * items.
 */
using UnityEngine;

public class MysticMazeUI : MonoBehaviour {

    public GameObject m_objT;
    public StringIDLabel m_labelT;
    public GameObject m_MyMaze;
    public GameObject[] m_Mazes = new GameObject[7]; 
    public UITexture m_bk;
    /// <summary>
    /// Slot 0 is the own maze item under m_MyMaze; slots 1 to 7 sit under m_Mazes[0] to m_Mazes[6].
    /// </summary>
    private GameObject[] m_objs = new GameObject[8];
    private int m_n32BuysLeft = 0;
    private int m_n32Layer = 1;
    /// <summary>
    /// Price for buying more time, kept as the server's text.
    /// </summary>
    private string m_strCash = "";
    /// <summary>
    /// Real time when the current countdown began; with m_n32Time it gives the remaining seconds.
    /// </summary>
    private float m_fSTime = 0;
    private int m_n32Time = 0;
    private int m_n32Buy = 0;
    private bool m_bEnter = false;
    /// <summary>
    /// Seconds added per purchase, shown in minutes in the buy dialog.
    /// </summary>
    private int m_n32lastAddTime = 0;
    private Effect m_pobjEffect = null;
    /// <summary>
    /// Layer from the last maze reply; 1 before any reply.
    /// </summary>
    public int GetLayer()
    {
        return m_n32Layer;
    }

    void OnLoad(UISystem.LoadOperation op)
    {
        // Keeps the screen loading until a reply handler calls OnLoadOK, which both outcomes of
        // OnAckGetMysticMaze do.
        op.bInLoading = true;
		HttpClient.Instance.Request("maze.php?do=ShowMysticMaze", null, OnAckGetMysticMaze);

        //如果需要指引
        if (UserData.Instance.Info.GetFreshStep("7") < 7)
        {
            WWWForm form = new WWWForm();
            form.AddField("FreshStep", "7_" + 7);
            HttpClient.Instance.Request("user.php?do=EditFresh", form, delegate(Response res) { });
            Singleton<GuideSystem>.Instance.RemoveGuide("7");
            UserData.Instance.Info.SetFreshStep("7", 7);
        }

        if (UserData.Instance.Info.GetFreshStep("8") < 3)
        {
            WWWForm form = new WWWForm();
            form.AddField("FreshStep", "8_" + 3);
            HttpClient.Instance.Request("user.php?do=EditFresh", form, delegate(Response res) { });
            Singleton<GuideSystem>.Instance.RemoveGuide("8");
            UserData.Instance.Info.SetFreshStep("8", 3);
        }

    }

    void OnHide()
    {
        // Destroys the opening effect if it is still playing when the screen hides.
        if (m_pobjEffect != null)
        {
            Destroy(m_pobjEffect.gameObject);
            m_pobjEffect = null;
        }
    }

    void Open()
    {
        // Dims the background to half grey while the effect plays; the effect's finish callback
        // tweens it back to white, and CCalled removes the tween when done.
        m_bk.color = new Color(0.5f, 0.5f, 0.5f);
        Effect.Create("Skill/EF_ShenMiZhiTa01", effect =>
        {
            effect.transform.parent = m_MyMaze.transform;
            m_pobjEffect = effect;
            effect.transform.localPosition = new Vector3(0, 0, -5);
            effect.SetCallback(delegate()
            {
                m_pobjEffect = null;
                TweenColor tweenColor = m_bk.gameObject.AddComponent<TweenColor>();
                tweenColor.from = new Color(0.5f, 0.5f, 0.5f);
                tweenColor.to = new Color(1.0f, 1.0f, 1.0f);
                tweenColor.callWhenFinished = "CCalled";
            });
        });
    }

    void CCalled()
    {
        Destroy(m_bk.gameObject.GetComponent<TweenColor>());
    }

	void OnAckGetMysticMaze(Response res)
    {
		if (!res.Success || res.NetError)
        {
            UISystem.Instance.OnLoadOK(gameObject);
            UISystem.Instance.Backward(gameObject);
			return;
        }

        ResourceSystem.Load("GUI/MysticMaze/myMazeItem", prefab =>
        {
            m_objs[0] = Instantiate(prefab) as GameObject;
            m_objs[0].transform.parent = m_MyMaze.transform;
            m_objs[0].transform.localScale = Vector3.one;
            m_objs[0].transform.localPosition = new Vector3(0, 0, -5);
        });

        bool mazeOpen = true;
        for (int i = 0; i < m_Mazes.Length; i++)
        {
            // Copied so each load callback keeps its own index; keys run from "2" for m_Mazes[0]
            // up to "8" for m_Mazes[6].
            int n = i;
            ResourceSystem.Load("GUI/MysticMaze/mazeItem", prefab =>
            {
				m_objs[n + 1] = Instantiate(prefab) as GameObject;
				m_objs[n + 1].transform.parent = m_Mazes[n].transform;
				m_objs[n + 1].transform.localScale = Vector3.one;
				m_objs[n + 1].transform.localPosition = new Vector3(0, 0, -5);
				m_objs[n + 1].GetComponent<mazeItem>().Init(int.Parse(res.Data["subMazeInfo"][(n + 2).ToString()].ToString()),n + 2, gameObject);
				// A sub-maze state of 0 counts as closed, and any closed one keeps the maze from
				// opening.
				if (int.Parse(res.Data["subMazeInfo"][(n + 2).ToString()].ToString()) == 0)
					mazeOpen = false;
 			});
        }

        if (!mazeOpen)
        {
            m_objT.SetActive(false);
            m_objs[0].GetComponent<mazeItem>().Init(false, gameObject);
        }
        else
        {
            Open();
            m_objT.SetActive(true);
            SetT(int.Parse(res.Data["expire"].ToString()));
            if (m_objs[0] != null)
                m_objs[0].GetComponent<mazeItem>().Init(true, gameObject);
        }
        m_n32BuysLeft = int.Parse(res.Data["restTime"].ToString());
        m_strCash = res.Data["cash"].ToString();
        m_n32Layer = int.Parse(res.Data["layer"].ToString());
        m_n32lastAddTime = int.Parse(res.Data["addTime"].ToString());
        UISystem.Instance.OnLoadOK(gameObject);
    }

    /// <summary>
    /// Starts a countdown of t seconds from now, or hides the timer when t is zero or less.
    /// </summary>
    void SetT(int t)
    {
        m_n32Time = t;
        if (t <= 0)
        {
            m_objT.SetActive(false);
        }
        else
        {
            m_fSTime = Time.realtimeSinceStartup;
            m_labelT.text = ShowTime(t);
            // Ticks every 0.1 seconds starting at once; each tick recomputes from real time, so
            // late ticks do not drift.
            InvokeRepeating("RefreshTime", 0, 0.1f);
        }
    }

    string ShowTime(int t)
    {
        // Hours are left out when zero and padded to two digits otherwise: 3725 gives "01:02:05",
        // and 125 gives "02:05" because the null start concatenates as empty.
        string time = null;
        string hours = (t / 3600).ToString();
        string minutes = (t % 3600 / 60).ToString();
        string seconds = (t % 3600 % 60).ToString();
        if (hours.Length >= 2)
            time = hours + ":";
        else if (hours != "0" && hours.Length == 1)
            time = "0" + hours + ":";
        if (minutes.Length == 2)
            time += minutes + ":";
        else
            time += "0" + minutes + ":";
        if (seconds.Length == 2)
            time += seconds;
        else
            time += "0" + seconds;

        return time;
    }

    void RefreshTime()
    {
        // For example m_n32Time 600 started 100.5 seconds ago gives (int)499.5 = 499.
        int t = (int)(m_n32Time - (Time.realtimeSinceStartup - m_fSTime));
        if (t > 0)
            m_labelT.text = ShowTime(t);
        else
        {
            // At zero the countdown stops, every sub-maze is reset to state 0 and the own maze is
            // shown closed.
            m_objT.SetActive(false);
            CancelInvoke("RefreshTime");

            for (int i = 0; i < m_Mazes.Length; i++)
            {
                m_objs[i + 1].GetComponent<mazeItem>().Init(0, i + 2, gameObject);
            }

            m_objT.SetActive(false);
            m_objs[0].GetComponent<mazeItem>().Init(false, gameObject);
        }
    }


	void OnAckRefreshMysticMaze(Response res)
	{
		if (!res.Success || res.NetError)
		{
			UISystem.Instance.OnLoadOK(gameObject);
			UISystem.Instance.Backward(gameObject);
			return;
		}

		bool mazeOpen = true;
		for (int i = 0; i < m_Mazes.Length; i++)
		{
				// Unlike the first load, the items already in m_objs are reused rather than
				// created.
				m_objs[i + 1].GetComponent<mazeItem>().Init(int.Parse(res.Data["subMazeInfo"][(i + 2).ToString()].ToString()),i + 2, gameObject);
				if (int.Parse(res.Data["subMazeInfo"][(i + 2).ToString()].ToString()) == 0)
					mazeOpen = false;
		}
		
		if (!mazeOpen)
		{
			m_objT.SetActive(false);
			m_objs[0].GetComponent<mazeItem>().Init(false, gameObject);
		}
		else
		{
			Open();
			m_objT.SetActive(true);
			SetT(int.Parse(res.Data["expire"].ToString()));
            if (m_objs[0] != null)
			    m_objs[0].GetComponent<mazeItem>().Init(true, gameObject);
		}
		m_n32BuysLeft = int.Parse(res.Data["restTime"].ToString());
		m_strCash = res.Data["cash"].ToString();
		m_n32Layer = int.Parse(res.Data["layer"].ToString());
		m_n32lastAddTime = int.Parse(res.Data["addTime"].ToString());
		UISystem.Instance.OnLoadOK(gameObject);
	}
    void OnRefresh()
    {
		HttpClient.Instance.Request("maze.php?do=ShowMysticMaze", null, OnAckRefreshMysticMaze);
        UISystem.Instance.ShowLoading(gameObject);
    }
    void OnClickMysticMaze()
    {
        if (!m_bEnter)
            return;
    }
    void OnClickAdd()
    {
        // With no purchases left only a notice is shown.
        if (m_n32BuysLeft <= 0)
        {
            UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", layer =>
            {
                Alpha_MsgBox alphaMsgBox = layer.GetComponent<Alpha_MsgBox>();
                alphaMsgBox.Init("mystic_nochance", "dialog_sclose");
            });
            return;
        }

        UISystem.Instance.CreateMessageBox("CommonWindows/Agree_Cancel_Buy_MsgBox", delegate(GameObject layer)
        {
            Agree_Cancel_Buy_MsgBox messageBox = layer.GetComponent<Agree_Cancel_Buy_MsgBox>();
            // For m_n32lastAddTime 1800 the dialog shows 30 and the price text.
            messageBox.Init("mystic_buytime", new string[] { (m_n32lastAddTime / 60).ToString(), m_strCash });
            messageBox.SetCallback(delegate(int ret)
            {
                if (ret == 1)
                {
                    UISystem.Instance.ShowLoading(gameObject);
					HttpClient.Instance.Request("maze.php?do=BuyTime", null, OnAckAdd);
                }
            });
        });
    }
    void OnAckAdd(Response res)
    {
        UISystem.Instance.OnLoadOK(gameObject);
        if (!res.Success || res.NetError)
            return;
        // Stops the running tick first, because SetT starts another InvokeRepeating and both would
        // otherwise update the label.
        CancelInvoke("RefreshTime");
        m_n32BuysLeft = int.Parse(res.Data["restTime"].ToString());
        m_strCash = res.Data["cash"].ToString();
        // The added time is put on what is left of the countdown, as SetT starts its clock anew.
        SetT((int)(m_n32Time - (Time.realtimeSinceStartup - m_fSTime)) + m_n32lastAddTime);
        UserData.Instance.RequestUserInfo();
    }

    void OnBackButton()
    {
        UISystem.Instance.Backward(gameObject);
    }
}
