/*
 * Makes sure local databases and downloaded resources are current before the main scene loads.
 * With a new version, both are refreshed straight away; otherwise they are checked on the next
 * tick and a refresh starts if either is out of date. Request callbacks set the two statuses, and
 * Update polls them each frame. A failure on either shows an error box whose confirm logs out;
 * both up to date loads the main scene. Progress is shown as the mean of database and resource
 * progress, in percent.
 */
using UnityEngine;

public class UpdateUI : MonoBehaviour
{
	public GameObject m_pobjContent;
	public StringIDLabel m_pobjHints;
	public UILabel m_pobjRate;
	
	/// <summary>
	/// Fraction of database refreshes done, from 0 to 1; it starts at 1 so the check path adds
	/// nothing to the shown progress until a refresh begins.
	/// </summary>
	private float m_fDataProgress = 1f;
	
	private ResourceSystem.Status m_eDataStatus;
	private ResourceSystem.Status m_eResourceStatus;

	/// <summary>
	/// Set once Update has acted on a final state, so the error box or the scene load happens only
	/// once.
	/// </summary>
	private bool m_bFinished;
	
	/// <summary>
	/// Refreshes still pending, and the number started; together they give m_fDataProgress.
	/// </summary>
	private int m_n32DataBaseCount;
	private int m_n32DataBaseTotal;
	
	private void OnLoad(UISystem.LoadOperation op)
	{
	   m_pobjHints.text = Singleton<LanguageSystem>.Instance.IDTable.GetUIString("Server_update");
       // Random.Range with integer bounds excludes the upper bound, so hints 1 to 37 are picked.
       m_pobjHints.text += Singleton<LanguageSystem>.Instance.IDTable.GetUIString("hint" + Random.Range(1, 38));

		if(GameClient.Instance.HasNewVersion == true)
		{
			DebugLog.Log("Has new version, Prepare to update");
			// On the new-version path the layer leaves its loading state at once; on the check
			// path it stays loading until OnResourceChecked or Update calls OnLoadOK.
			op.bInLoading = false;

			m_eDataStatus = ResourceSystem.Status.OutofDate;
			m_eResourceStatus = ResourceSystem.Status.OutofDate;
			BeginRefresh();
		}
		else
		{
			DebugLog.Log("No new version, Prepare to check for resources lost");
			
			op.bInLoading = true;
			m_eDataStatus = ResourceSystem.Status.UnChecked;
			m_eResourceStatus = ResourceSystem.Status.UnChecked;
			
			m_pobjContent.SetActive(true);
			GameClient.Instance.NextTick(BeginCheck);
		}
	}
	
	private void Update()
	{
		if(m_bFinished == true)
		{
			return;
		}
		
		// The two progress values are added and scaled by 50; for example, data progress 1 and
		// resource progress 0.4 show 70%.
		m_pobjRate.text = (((int)((m_fDataProgress + ResourceSystem.Instance.Progress) * 50)).ToString() + "%");
		
		// Failure is tested before success, so one failed status ends the screen with the error
		// box even when the other is up to date.
		if(m_eDataStatus == ResourceSystem.Status.Failure || m_eResourceStatus == ResourceSystem.Status.Failure)
		{
			m_bFinished = true;
			
			// show error hint
			UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox",
				delegate(GameObject layer)
				{
					Alpha_MsgBox box = layer.GetComponent<Alpha_MsgBox>();
					box.Init("http_io", "dialog_sclose");
					box.SetCallback(OnErrorConfirm);
				});
		}
		else if(m_eDataStatus == ResourceSystem.Status.UptoDate && m_eResourceStatus == ResourceSystem.Status.UptoDate)
		{
			m_bFinished = true;
			
			UISystem.Instance.OnLoadOK(this.gameObject);
			DebugLog.Log("Updated from ver: " + GameClient.Instance.LocalHttpVersion + " to ver: " + GameClient.Instance.HttpVersion);
			// The patch version is recorded before the main scene loads.
			GameClient.Instance.UppdatePatchVersion();

			// report update
			MATPlugins.MATtrackAction(MATPlugins.EventID.Update, 0d, null);
			GameClient.Instance.LoadScene("main");
		}
	}
	
	private void BeginCheck()
	{
		CheckDataBase();
		ResourceSystem.Instance.Check(OnResourceChecked);
	}
	
	private void BeginRefresh()
	{
		m_pobjContent.SetActive(true);
		m_pobjRate.text = "0%";
		
		// A resource refresh first fetches a download URL; OnAckResourceURL passes it to
		// ResourceSystem.Refresh.
		if(m_eResourceStatus == ResourceSystem.Status.OutofDate)
		{
			ResourceSystem.Instance.Progress = 0f;
			HttpClient.Instance.Request("login.php?do=cdnurl", null, OnAckResourceURL);
		}
		
		if(m_eDataStatus == ResourceSystem.Status.OutofDate)
		{
			// Forced, so all five databases are refreshed whether loaded or not.
			RefreshDataBase(true);
		}
	}
	private void OnAckResourceURL(Response ret)
	{
		UISystem.Instance.OnLoadOK(this.gameObject);
		// A failed reply marks the resources as failed, which Update reports on its next frame.
		if(ret.Success == false)
		{
			m_eResourceStatus = ResourceSystem.Status.Failure;
			return;
		}
		
		string strResourceURL = ret.Data["cdnurl"].ToString();
		ResourceSystem.Instance.Refresh(strResourceURL, OnResourceRefreshed);
	}
	
	private void CheckDataBase()
	{
		// Up to date only when all five databases report loaded.
		if(Singleton<MapDataBase>.Instance.IsLoaded == true &&
			Singleton<CardDataBase>.Instance.IsLoaded == true &&
			Singleton<RuneDataBase>.Instance.IsLoaded == true &&
			Singleton<SkillDataBase>.Instance.IsLoaded == true &&
            Singleton<LegionSetting>.Instance.IsLoaded == true
			)
		{
			m_eDataStatus = ResourceSystem.Status.UptoDate;
		}
		else
		{
			m_eDataStatus = ResourceSystem.Status.OutofDate;
		}
	}
	private void RefreshDataBase(bool bForce)
	{
		// Counts one per refresh started; the total is copied afterwards, so OnDataRefreshed
		// computes (total - pending) / total, e.g. 5 started and 2 done gives 0.6.
		m_fDataProgress = 0f;
		m_n32DataBaseCount = 0;
		if(bForce == true || Singleton<MapDataBase>.Instance.IsLoaded == false)
		{
			DebugLog.Log("Updating Map Database...");
			m_n32DataBaseCount++;
			Singleton<MapDataBase>.Instance.Refresh(OnDataRefreshed);
		}
		if(bForce == true || Singleton<CardDataBase>.Instance.IsLoaded == false)
		{
			DebugLog.Log("Updating Card Database...");
			m_n32DataBaseCount++;
			Singleton<CardDataBase>.Instance.Refresh(OnDataRefreshed);
		}
		if(bForce == true || Singleton<RuneDataBase>.Instance.IsLoaded == false)
		{
			DebugLog.Log("Updating Rune Database...");
			m_n32DataBaseCount++;
			Singleton<RuneDataBase>.Instance.Refresh(OnDataRefreshed);
		}
		if(bForce == true || Singleton<SkillDataBase>.Instance.IsLoaded == false)
		{
			DebugLog.Log("Updating Skill Database...");
			m_n32DataBaseCount++;
			Singleton<SkillDataBase>.Instance.Refresh(OnDataRefreshed);
		}
        if (bForce == true || Singleton<LegionSetting>.Instance.IsLoaded == false)
        {
            DebugLog.Log("Updating Legion Database...");
            m_n32DataBaseCount++;
            Singleton<LegionSetting>.Instance.Refresh(OnDataRefreshed);
        }
		// With nothing to refresh, the data is marked done immediately.
		if(m_n32DataBaseCount == 0)
		{
			m_eDataStatus = ResourceSystem.Status.UptoDate;
			m_fDataProgress = 1f;
		}
		m_n32DataBaseTotal = m_n32DataBaseCount;
	}
	private void OnDataRefreshed(Response ret)
	{
		if(ret.Success == true)
		{
			m_n32DataBaseCount--;
			if(m_n32DataBaseCount <= 0)
			{
				m_eDataStatus = ResourceSystem.Status.UptoDate;
			}
		}
		else
		{
			m_eDataStatus = ResourceSystem.Status.Failure;
		}
		// The zero-total guard keeps the division from running when no refresh was counted.
		m_fDataProgress = (m_n32DataBaseTotal == 0) ? 1: ((float)(m_n32DataBaseTotal - m_n32DataBaseCount) / m_n32DataBaseTotal);
	}
	private void OnResourceChecked()
	{
		m_eResourceStatus = ResourceSystem.Instance.status;
		// A refresh starts only if either status is out of date; when both are up to date, Update
		// sees that and finishes.
		if(m_eDataStatus == ResourceSystem.Status.OutofDate || m_eResourceStatus == ResourceSystem.Status.OutofDate)
		{
			UISystem.Instance.OnLoadOK(this.gameObject);
			BeginRefresh();
		}
	}
	private void OnResourceRefreshed()
	{
		m_eResourceStatus = ResourceSystem.Instance.status;
	}
	private void OnErrorConfirm(int ret)
	{
		// Confirming the error box logs out instead of retrying.
		GameClient.Instance.Logout();
	}
}
