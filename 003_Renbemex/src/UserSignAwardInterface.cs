/*
 * Twenty-cell monthly sign-in calendar shown as a message box. Init places each awarded cell by
 * its LoginTimes day, fills the remaining cells with blank awards, then flags past days and
 * animates the current one. m_strSource records who opened the box and decides how a click closes
 * it.
 */
using UnityEngine;
using LitJson;

public class UserSignAwardInterface : MessageBox {

	public GameObject m_objGrid;
	public GameObject m_objCommonAwardPrefab;
	public UILabel m_objMonth;

	private GameObject[] m_objAwards;
	private string m_strSource = string.Empty;
	
	public void Init(JsonData data, string source)
	{
		
		m_strSource = source;
		m_objMonth.text = System.DateTime.Now.Month.ToString();
		int i = 0;
		m_objAwards = new GameObject[20];
		for ( ;i<data.Count; i++)
		{
			// LoginTimes is 1-based, so day 7 goes to index 6.
			int awardIndex =  int.Parse(data[i]["LoginTimes"].ToString()) - 1;
			m_objAwards[awardIndex] = Instantiate(m_objCommonAwardPrefab) as GameObject;
			m_objAwards[awardIndex].transform.parent = m_objGrid.transform;
			// Cells form a 5-column grid, 116 units apart across and 118 down; index 6 sits at
			// column 1, row 1, which is (116, -118).
			m_objAwards[awardIndex].transform.localPosition = new Vector3(116*(awardIndex%5),-118*(awardIndex/5),-1);
			m_objAwards[awardIndex].transform.localScale = Vector3.one;
			m_objAwards[awardIndex].GetComponent<CommonAward>().Init(data[i]["AwardType"].ToString(), data[i]["AwardValue"].ToString());
		}
		i = 0;
		for ( ;i<m_objAwards.Length; i++)
		{
			if (m_objAwards[i] != null)	continue;
			m_objAwards[i] = Instantiate(m_objCommonAwardPrefab) as GameObject;
			m_objAwards[i].transform.parent = m_objGrid.transform;
			m_objAwards[i].transform.localPosition = new Vector3(116*(i%5),-118*(i/5),-1);
			m_objAwards[i].transform.localScale = Vector3.one;
			m_objAwards[i].GetComponent<CommonAward>().Init(null,null);
		}
		if (UserData.Instance.Info!= null)
		{
			if (UserData.Instance.Info.LoginTimes > 20)		// 签到超过20次，全部显示已签到
			{
				for (i=0; i<20; i++)
				{
					m_objAwards[i].GetComponent<CommonAward>().ShowFlag();
				}
			}
			else
			{
				// With LoginTimes 3, cells 0 and 1 get flags and cell 2 plays the animation.
				for ( i=0; i<UserData.Instance.Info.LoginTimes - 1; i++)
				{	// 显示已经签到的旗帜
					m_objAwards[i].GetComponent<CommonAward>().ShowFlag();
				}
				if (UserData.Instance.Info.LoginTimes >= 1)	// 当前天播放签到动画
				{
					m_objAwards[UserData.Instance.Info.LoginTimes-1].GetComponent<CommonAward>().SetAnimation();
				}
			}
		}
	}

	private void OnClick()
	{
		if (m_strSource == "Auto")
		{
			UISystem.Instance.DestroyMessageBox(gameObject);
		}
		else if (m_strSource == "Activity")
		{
			Destroy(gameObject);
		}
	}
}
