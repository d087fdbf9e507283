/*
 * Sign-in award page. On load it fetches the daily award list and fills the grid with one
 * AwardInfo row per entry. It builds a card preview from the last entry's AwardValue and opens a
 * UserSignAwardInterface calendar over the page with source "Activity". Start shows either the
 * welfare button or the blog button depending on the current language. The other buttons leave
 * this layer before opening a sibling page.
 */
using UnityEngine;
using LitJson;

public class SignAwardInterface : MonoBehaviour {

	public GameObject m_objCardAwardPrefab;
	public GameObject m_objCard;
	public UISprite m_objbackground_button_signAward;
	public GameObject m_objUserSignAwardInterfacePrefab;
	public GameObject m_objAwardInfoPrefab;
	public UIGrid m_objGrid;
	public GameObject m_objButtonWelfare;
	public GameObject m_objButtonBlog;

	private GameObject[] m_objAwardsInfo;
	private GameObject m_objCardAward;

	public void Start()
	{
		// Only "en" and "chs" are handled; for any other language both buttons keep their prefab
		// state.
		if (Singleton<LanguageSystem>.Instance.CurrentLanguage == "en")
		{
			m_objButtonWelfare.SetActive(false);
			m_objButtonBlog.SetActive(true);
		}
		else if (Singleton<LanguageSystem>.Instance.CurrentLanguage == "chs")
		{
			m_objButtonWelfare.SetActive(true);
			m_objButtonBlog.SetActive(false);
		}
	}

	private void OnLoad(UISystem.LoadOperation op)
	{
		m_objbackground_button_signAward.spriteName = "button_rect_blue";
        op.bInLoading = true;
		// The reply goes to OnAckGetSignAward, which ends the loading state through OnLoadOK.
		HttpClient.Instance.Request("activity.php?do=SigninAwardinfo",null, OnAckGetSignAward);
		UISystem.Instance.ShowLoading(gameObject);
	}

	private void OnAckGetSignAward(Response res)
	{
		// 获取活动界面信息
		UISystem.Instance.OnLoadOK(gameObject);
		if (res.NetError || !res.Success)	{	UISystem.Instance.Backward(gameObject);	return; }	// 错误处理

		int i = 0;
		m_objAwardsInfo = new GameObject[res.Data.Count];
		for ( ;i<res.Data.Count; i++)
		{
			m_objAwardsInfo[i] = Instantiate(m_objAwardInfoPrefab) as GameObject;
			// Rows are named by their LoginTimes as three digits, so 3 gives "003".
			m_objAwardsInfo[i].name = int.Parse(res.Data[i]["LoginTimes"].ToString()).ToString("000");
			m_objAwardsInfo[i].transform.parent = m_objGrid.transform;
			m_objAwardsInfo[i].transform.localPosition = new Vector3(0,0,-1);
			m_objAwardsInfo[i].transform.localScale = Vector3.one;
			m_objAwardsInfo[i].GetComponent<AwardInfo>().Init(res.Data[i],i);
		}
		m_objGrid.Reposition();
		m_objCardAward = Instantiate(m_objCardAwardPrefab) as GameObject;
		m_objCardAward.transform.parent = m_objCard.transform;
		m_objCardAward.transform.localPosition = new Vector3(0,0,-1);
		m_objCardAward.transform.localScale = Vector3.one;
		CardAward cardAward = m_objCardAward.GetComponent<CardAward>();
		// After the loop, i equals the entry count, so i-1 is the last entry; with 5 entries the
		// card shows entry 4's AwardValue.
		cardAward.Init(res.Data[i-1]["AwardValue"].ToString());
		
		GameObject obj = Instantiate(m_objUserSignAwardInterfacePrefab) as GameObject;
		obj.transform.parent = gameObject.transform;
		obj.transform.localScale = Vector3.one;
		// The calendar sits at z -20, further along z than the page's own children at -1.
		obj.transform.localPosition = new Vector3(0, 0, -20);
		obj.GetComponent<UserSignAwardInterface>().Init(res.Data, "Activity");
	}

	private void OnClickSignAward()
	{
	}

	private void OnClickActivity()
	{
		// Each navigation handler first removes this layer with Backward, then creates the target
		// layer.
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
		UISystem.Instance.Backward(gameObject);
        UISystem.Instance.CreateLayer("Activity/SoftBlogInterface");
	}

	private void OnClickWelfare()
	{
		UISystem.Instance.Backward(gameObject);
        UISystem.Instance.CreateLayer("Activity/WelfareInterface");
	}
}
