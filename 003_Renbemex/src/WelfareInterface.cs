/*
 * Welfare page with two lists. Recharge rewards get one WelfarePrefab per entry in the grid, while
 * level rewards are shown one at a time in a single fixed WelfarePrefab. OnAckGetWelfare serves
 * both the first load and GetWelfare refreshes. Refresh and Next choose which level reward the
 * fixed slot shows, and that slot calls Next after a successful claim.
 */
using UnityEngine;
using LitJson;

public class WelfareInterface : MonoBehaviour {

	public WelfarePrefab m_scriptLevelWelfare;
	public UIGrid m_Grid;
	public UISprite m_objbackground_button_welfare;
	private JsonData m_JsDataLevel;
	private GameObject[] m_objs;
	private int m_n32LevelIndex;

	private void OnLoad(UISystem.LoadOperation op)
	{
		op.bInLoading = true;
		HttpClient.Instance.Request("shop.php?do=GetWelfare",null, OnAckGetWelfare);
		m_objbackground_button_welfare.spriteName = "button_rect_blue";
	}

	private void OnAckGetWelfare(Response res)
	{
		// 收到设置回复
		UISystem.Instance.OnLoadOK(gameObject);
		if (res.NetError || !res.Success)	
		{	
			UISystem.Instance.Backward(gameObject);	
			return;
		}
		// The old recharge rows are destroyed and detached before the list is rebuilt on a
		// refresh.
		if (m_objs != null)
		{
			for (int i=0; i<m_objs.Length; i++)
			{
				Destroy(m_objs[i]);
			}
			m_objs = null;
			m_Grid.gameObject.transform.DetachChildren();
		}
		if (res.Data.Contains("PayWelfare"))		// 充值奖励
	   	{
			m_objs = new GameObject[res.Data["PayWelfare"].Count];
			for (int i=0; i<res.Data["PayWelfare"].Count; i++)
			{
				// The index is copied so that each load callback writes to its own slot instead of
				// seeing the loop's final value.
				int index = i;
				ResourceSystem.Load("GUI/Activity/WelfarePrefab", delegate(Object prefab)
				{
					m_objs[index] = Instantiate(prefab) as GameObject;
					m_objs[index].transform.parent = m_Grid.transform;
					m_objs[index].name = index.ToString("000");
					m_objs[index].transform.localScale = Vector3.one;
					m_objs[index].transform.localPosition = new Vector3(0, 0, 0);
					m_objs[index].GetComponent<WelfarePrefab>().Init(res.Data["PayWelfare"][index], "1", this);
				});
			}
			m_Grid.Reposition();
		}
		if (res.Data.Contains("LevelWelfare"))
		{
			m_JsDataLevel = res.Data["LevelWelfare"];
			Refresh();
		}
	}

	public void GetWelfare()
	{
		HttpClient.Instance.Request("shop.php?do=GetWelfare",null, OnAckGetWelfare);
		UISystem.Instance.ShowLoading(gameObject);
	}
	public void Refresh()
	{
		// Walks the levels in order. The first reached level not yet claimed is shown and
		// remembered for Next, and the first level above the user's is shown as not yet reached.
		// If every entry is both reached and claimed, the last entry is shown.
		for (int i=0; i<m_JsDataLevel.Count; i++)
		{
			if (int.Parse(m_JsDataLevel[i]["Level"].ToString()) <= UserData.Instance.Info.Level)
			{
				if (!m_JsDataLevel[i].Contains("Get"))
				{
					m_scriptLevelWelfare.Init(m_JsDataLevel[i], "2", this);
					m_n32LevelIndex = i;
					return ;
				} 
			}
			else
			{
				m_scriptLevelWelfare.Init(m_JsDataLevel[i], "2", this);
				return;
			}
		}
		m_scriptLevelWelfare.Init(m_JsDataLevel[m_JsDataLevel.Count-1], "2", this);
	}

	public void Next()
	{
		// Marks the current entry as claimed locally, then advances; at the end of the list the
		// last entry stays shown.
		m_JsDataLevel[m_n32LevelIndex]["Get"] = "1";
		if (m_n32LevelIndex + 1 >= m_JsDataLevel.Count)
		{
			m_scriptLevelWelfare.Init(m_JsDataLevel[m_JsDataLevel.Count-1], "2", this);
			return;
		}
		m_scriptLevelWelfare.Init(m_JsDataLevel[++m_n32LevelIndex], "2", this);
	}

	private void OnClickSignAward()
	{
		UISystem.Instance.Backward(gameObject);
		UISystem.Instance.CreateLayer("Activity/SignAwardInterface");
	}
	
	private void OnClickActivity()
	{
		UISystem.Instance.Backward(gameObject);
		UISystem.Instance.CreateLayer("Activity/ActivityInterface", 
		delegate(GameObject layer)
		{
			layer.GetComponent<ActivityInterface>().Enter();
		});
	}
	
	private void OnClickBuy()
	{		
		UISystem.Instance.Backward(gameObject);
		UISystem.Instance.CreateLayer("Store/Recharge");
	}
	
	private void OnClickClose()
	{		
		UISystem.Instance.Backward(gameObject);
	}
	
	private void OnClickSoftBlog()
	{
	}
	
	private void OnClickWelfare()
	{
	}
}
