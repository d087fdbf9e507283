/*
 * When the client language is "ru", a click starts the SDK's Xsolla payment, and a result of 0
 * shows a success message box; other results show nothing.
 */
using UnityEngine;




/// <summary>
/// 支付包控制脚本
/// </summary>
public class xsollaPay : MonoBehaviour 
{


	
	#region 游戏内部りの逻和ㄕ秆该
	void OnClick()
	{
		if(GameClient.Instance.m_strLanguage != "ru")
		{
			return;
		}
		
		
		Singleton<RenbemexSDK>.Instance.XsollaPay( (ret) =>
		                                       {
			if(ret == 0)
			{
				UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", (go) => 
				                                   {
					Alpha_MsgBox       msgBox = go.GetComponent<Alpha_MsgBox>();
					msgBox.Init("Pay_success", "dialog_sclose");
				});
			}
		});
	}

#endregion
}
