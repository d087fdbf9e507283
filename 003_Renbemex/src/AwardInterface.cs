/*
 * Shows the player's pending salary awards and lets the player claim them. OnLoad keeps the layer
 * in its loading state and requests the award list. OnAckGetAwards builds one row per entry from
 * the prefab and adds each value to a coin, gem or ticket total by award type. OnClickReceive asks
 * the server to pay out. OnAckReceive then adds those totals to the local user info and shows a
 * success box whose button closes the layer.
 */
using System;
using UnityEngine;

public class AwardInterface : MonoBehaviour
{
	public UIGrid m_objGrids;

	public GameObject m_objAwardRecordPrefab;

	public UILabel m_labelCount;

	private string m_strCash;

	private GameObject[] m_objRecords;

	/// <summary>
	/// Running totals built while the rows are created, then added to UserData after a confirmed
	/// claim; award types other than 1, 2 and 3 add to none of them.
	/// </summary>
	private int m_n32Coins;

	private int m_n32Gem;

	private int m_n32Ticket;

	private void OnLoad(UISystem.LoadOperation op)
	{
		// The layer stays in its loading state until OnAckGetAwards calls OnLoadOK.
		op.bInLoading = true;
		HttpClient.Instance.Request("user.php?do=GetUserSalary", null, new HttpClient.OnResponse(this.OnAckGetAwards));
	}

	private void OnAckGetAwards(Response res)
	{
		UISystem.Instance.OnLoadOK(base.gameObject);
		if (res.NetError || !res.Success)
		{
			// A failed fetch closes the layer instead of showing an empty list.
			UISystem.Instance.Backward(base.gameObject);
		}
		else
		{
			this.m_objRecords = new GameObject[res.Data["SalaryInfos"].Count];
			for (int i = 0; i < res.Data["SalaryInfos"].Count; i++)
			{
				this.m_objRecords[i] = (UnityEngine.Object.Instantiate(this.m_objAwardRecordPrefab) as GameObject);
				this.m_objRecords[i].transform.parent = this.m_objGrids.transform;
				this.m_objRecords[i].transform.localPosition = new Vector3(0f, 0f, 0f);
				this.m_objRecords[i].transform.localScale = Vector3.one;
				// Zero-padded names keep name order equal to index order, e.g. index 7 becomes
				// 00007 and sorts before 00012.
				this.m_objRecords[i].name = i.ToString("00000");
				if (res.Data["SalaryInfos"][i]["AwardType"].ToString() == "1")
				{
					this.m_n32Coins += int.Parse(res.Data["SalaryInfos"][i]["AwardValue"].ToString());
				}
				else if (res.Data["SalaryInfos"][i]["AwardType"].ToString() == "2")
				{
					this.m_n32Gem += int.Parse(res.Data["SalaryInfos"][i]["AwardValue"].ToString());
				}
				else if (res.Data["SalaryInfos"][i]["AwardType"].ToString() == "3")
				{
					this.m_n32Ticket += int.Parse(res.Data["SalaryInfos"][i]["AwardValue"].ToString());
				}
				// Each row formats its own entry; the totals above are only used for the claim.
				this.m_objRecords[i].GetComponent<AwardPrefab>().Init(res.Data["SalaryInfos"][i]);
			}
			this.m_objGrids.Reposition();
			// Shows the entry count against 50, e.g. 12 entries display 12/50.
			this.m_labelCount.text = res.Data["SalaryInfos"].Count + "/50";
		}
	}

	private void OnClickReceive()
	{
		HttpClient.Instance.Request("user.php?do=AwardSalary", null, new HttpClient.OnResponse(this.OnAckReceive));
		UISystem.Instance.ShowLoading(base.gameObject);
	}

	private void OnAckReceive(Response res)
	{
		UISystem.Instance.OnLoadOK(base.gameObject);
		if (res.NetError || !res.Success)
		{
			return;
		}
		UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", delegate(GameObject layer)
		{
			Alpha_MsgBox msgBox = layer.GetComponent<Alpha_MsgBox>();
			msgBox.Init("award_success", "dialog_sclose");
			msgBox.SetCallback(new MessageBox.MessageBoxCallback(this.click));
		});
		// Local values change only after the server confirms the claim: the pending salary count
		// is cleared and each non-zero total is added to its balance.
		UserData.Instance.Info.SalaryCount = 0;
		if (this.m_n32Coins != 0)
		{
			UserData.Instance.Info.Coins += this.m_n32Coins;
		}
		if (this.m_n32Gem != 0)
		{
			UserData.Instance.Info.Cash += this.m_n32Gem;
		}
		if (this.m_n32Ticket != 0)
		{
			UserData.Instance.Info.Ticket += this.m_n32Ticket;
		}
	}

	private void click(int ret)
	{
		this.OnClickBack();
	}

	private void OnClickBack()
	{
		UISystem.Instance.Backward(base.gameObject);
	}
}
