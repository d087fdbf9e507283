/*
 * Runs the recharge window. On load it asks the SDK for pay channels, builds the menu buttons in
 * m_ExUIMenuGroups from them, and fetches the selected channel's products into goods tiles.
 * Clicking a menu clears that channel's cached goods and fetches them again. OnBuy either starts
 * the SDK web payment for the selected product or, for the card-pay channel, opens the card input
 * panel, whose confirm handler checks the three fields and calls the card payment. The window's
 * loading state ends through UISystem.OnLoadOK after a product fetch returns, after a failed
 * channel request, or when no channel matched.
 */
using UnityEngine;
using System.Collections.Generic;
using Proto;
using System;
using Renbemex;

public class Recharge : MonoBehaviour {

	public ExUIMenuGroups m_ExUIMenuGroups;
	public UILabel m_CashNum;

	private Dictionary<string, int> m_dicPayChannel = new Dictionary<string, int>();

	void OnLoad (UISystem.LoadOperation op)
	{
		// A master login skips the channel list: it calls the platform payment with a fixed
		// parameter and then goes back right away.
		if (GameClient.Instance.m_LoginType == GameClient.LoginType.Login_Master) {
			DebugLog.Log("ReCharge OnLoad");
			string strParameter = "{'mark':'11'}";
			global::Platform.Platform.GetInstance().Pay( strParameter , "PTMPayCallback");
			DebugLog.Log("ReCharge End");
			OnReturn();
		} else {
			m_yiBaoUI.gameObject.SetActive(false);
		
			m_CashNum.text = UserData.Instance.Info.Cash.ToString ();
			// When this returns true, the window stays in loading until OnGetPayChannel or the
			// product callback calls OnLoadOK.
			if (Singleton<RenbemexSDK>.Instance.GetRenbemexPayChannel (OnGetPayChannel)) {
				op.bInLoading = true;
			}
		}
	}

	//点卡相关数据
	public GameObject m_yiBaoUI;			//点卡UI
	public UIInput m_InputValue;			//充值面值
	public UIInput m_InputAcc;				//充值卡卡号
	public UIInput m_InputPwd;				//充值卡密码
	/// <summary>
	/// Base offset used by Update; the three inputs use this value plus 0, 100 and 200.
	/// </summary>
	public float m_fInputHeight = 78;		//移动一步的距离
	private void OnBuy()
	{
		// GetSelectGoods returns null until a tile on the current page has been clicked.
		if(m_ExUIMenuGroups.GetSelectGoods() != null)
		{
			if(m_ExUIMenuGroups.IsYiBaoPay())
			{
				// Both the placeholder and the entered text are cleared, so the previous card's
				// number and password are not shown again.
				m_InputValue.defaultText = string.Empty;
				m_InputAcc.defaultText = string.Empty;
				m_InputPwd.defaultText = string.Empty;
				m_InputValue.text = string.Empty;
				m_InputAcc.text = string.Empty;
				m_InputPwd.text = string.Empty;
				m_yiBaoUI.SetActive(true);
			}
			else
			{
				DebugLog.Log("webPay : " + m_ExUIMenuGroups.GetMenuPayID(m_ExUIMenuGroups.SelectMenu) + "   " + m_ExUIMenuGroups.GetSelectGoods());
				bool succeed = false;
				string id = m_ExUIMenuGroups.GetMenuPayID(m_ExUIMenuGroups.SelectMenu);
				// Looks for the channel whose pcId matches the selected button, then for its
				// product with the same productId; the search stops at the first matching channel
				// whether or not a product matched.
				foreach(Renbemex.Model.PayChanelInfo pci in Singleton<RenbemexSDK>.Instance.m_RenbemexPaymentService.PayChanelInfos)
				{
					if(pci.pcId == id && pci.PayChannelProductInfo.Count > 0)
					{
						Renbemex.Model.PayChannelProductInfo proinfo;
						foreach(Renbemex.Model.PayChannelProductInfo pcpf in pci.PayChannelProductInfo)
						{
							proinfo = pcpf;
							if(proinfo.productId == m_ExUIMenuGroups.GetSelectGoods().productId)
							{
								// The callback tracks the purchase only on return code 0, parsing
								// the price string as a double.
								Singleton<RenbemexSDK>.Instance.webPay(proinfo, (int returnCode) =>
								                                    {
									if(returnCode == 0){		
										DebugLog.Log("webPay : OK---");
										
										MATPlugins.MATtrackAction(
											MATPlugins.EventID.Purchase,
											double.Parse(proinfo.productDefaultPrice), 
											proinfo.productDefaultCurrency);
										DebugLog.Log("webPay : " + MATPlugins.EventID.Purchase + "  " + double.Parse(proinfo.productDefaultPrice).ToString() + "   " + proinfo.productDefaultCurrency);
									}else{
										DebugLog.Log("webPay : err---");
									}
								});
								// succeed means the payment was started, not that it was paid; the
								// result arrives later in the callback.
								succeed = true;
								break;
							}
						}
						break;
					}
				}
				// Shown when no channel or no product matched the selection.
				if(!succeed)
				{
					UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", (GameObject layer) => {
						Alpha_MsgBox scrip = layer.GetComponent<Alpha_MsgBox>();
						scrip.Init("yibao_10000",null);
					});
				}
			}
		}
		else
		{
			UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", (GameObject layer) => {
				Alpha_MsgBox scrip = layer.GetComponent<Alpha_MsgBox>();
				scrip.Init("请先选择商品",null);
			});
		}
	}

	void OnReturn ()
	{
		UISystem.Instance.Backward(gameObject);
	}

	void OnGetPayChannel (int returnCode)
	{
		// The channel map and selection are reset, so ActivateMenu can again pick the first
		// matched button as the selection.
		m_dicPayChannel.Clear ();
		m_ExUIMenuGroups.SelectMenu = -1;
		
		if (returnCode == 0) {
			for (int i = 0; i < Singleton<RenbemexSDK>.Instance.m_RenbemexPaymentService.PayChanelInfos.Count; i++) {
				
				m_ExUIMenuGroups.ActivateMenu (Singleton<RenbemexSDK>.Instance.m_RenbemexPaymentService.PayChanelInfos [i].payChannel, Singleton<RenbemexSDK>.Instance.m_RenbemexPaymentService.PayChanelInfos [i].pcId);
				// Maps each pcId to its position in PayChanelInfos; Dictionary.Add throws if a
				// pcId occurs twice.
				m_dicPayChannel.Add (Singleton<RenbemexSDK>.Instance.m_RenbemexPaymentService.PayChanelInfos [i].pcId, i);

			}
			
			m_ExUIMenuGroups.Reposition ();
			// Products are fetched only when at least one button matched; otherwise loading ends
			// with an empty goods page.
			if (m_ExUIMenuGroups.SelectMenu != -1) {
				string payID = m_ExUIMenuGroups.GetMenuPayID (m_ExUIMenuGroups.SelectMenu);
				GetPayChannelProduct (payID);
			} else {
				UISystem.Instance.OnLoadOK (gameObject);
			}
		} else {
			
			// Failure codes become message keys, e.g. code 5 shows "passport_5".
			RenbemexSDK.ShowAlphaMsgBox ("passport_" + returnCode.ToString ());
			UISystem.Instance.OnLoadOK(gameObject);
		}
	}

    /// <summary>
    /// Lifts the card panel by the offset of whichever field has focus and returns it to 0 when no
    /// field has focus; e.g. with 78, focusing the password field puts it at 278. Runs every frame,
    /// even while the panel is hidden.
    /// </summary>
    private void Update()
    {
        Vector3 pos = m_yiBaoUI.transform.localPosition;
        if (m_InputValue.selected)
        {
            pos.y = m_fInputHeight;
        }
        else if (m_InputAcc.selected)
        {
            pos.y = m_fInputHeight + 100;
        }
        else if (m_InputPwd.selected)
        {
            pos.y = m_fInputHeight + 200;
        }
        else
        {
            pos.y = 0;
        }
        m_yiBaoUI.transform.localPosition = pos;
    }

	void GetPayChannelProduct(string payID)
	{
		// OnLoadOK runs before the result is checked, so loading ends on success and on failure
		// alike.
		Singleton<RenbemexSDK>.Instance.GetRenbemexPayChannelProduct (payID, (int returnCode) => {
			
			UISystem.Instance.OnLoadOK(gameObject);
			if (returnCode == 0) {
				foreach (Renbemex.Model.PayChanelInfo pci in Singleton<RenbemexSDK>.Instance.m_RenbemexPaymentService.PayChanelInfos) {
					// Copies products only from the first channel with this pcId and at least one
					// product; number fields become strings in GoodsData.
					if (pci.pcId == payID && pci.PayChannelProductInfo.Count > 0) {
						for(int i = 0; i < pci.PayChannelProductInfo.Count; i++)
						{
							GoodsData goodsData = new GoodsData();
							goodsData.payID = payID;
							goodsData.productDefaultPrice = pci.PayChannelProductInfo[i].productDefaultPrice.ToString();
							goodsData.productPoint = pci.PayChannelProductInfo[i].productPoint.ToString();
							goodsData.productId = pci.PayChannelProductInfo[i].productId;
							goodsData.productDefaultCurrency = pci.PayChannelProductInfo[i].productDefaultCurrency;
							goodsData.productName = pci.PayChannelProductInfo[i].productName;
							m_ExUIMenuGroups.AddGoods(goodsData);
						}						
						break;
					}
				}
				// Shows the page for the current SelectMenu rather than for payID directly.
				m_ExUIMenuGroups.ShowNowPageGoods();
			} else {
				
				RenbemexSDK.ShowAlphaMsgBox ("passport_" + returnCode.ToString());
			}
		});
	}
	
	
	private void OnClickMenu (int index)
	{
		string payID = m_ExUIMenuGroups.GetMenuPayID ( index );
		// Numbers with no button are ignored, leaving the current page as it is.
		if (!string.IsNullOrEmpty ( payID )) {

			m_ExUIMenuGroups.SelectMenu = index;
			UISystem.Instance.ShowLoading(gameObject);

			// Cached goods of this channel are dropped before the refetch, so AddGoods does not
			// append a second copy.
			m_ExUIMenuGroups.ClearMenu( payID );

			GetPayChannelProduct ( payID );
			
		
		}
	}
	void OnGetUserInfo(Response ret)
	{
		m_CashNum.text = UserData.Instance.Info.Cash.ToString ();

	}
	void OnYiBaoPayOk()
	{
		//面值
		string vNum = m_InputValue.text;
		// Fields are checked in the order value, card number, password; the first empty one gets a
		// placeholder hint, and the method stops there.
		if(string.IsNullOrEmpty(vNum))
		{
			m_InputValue.defaultText = Singleton<LanguageSystem>.Instance.IDTable.GetUIString("yibaoDenominationNull");
			return;
		}
		//检测输入的是不是都是有效的数值
		int n = -1;
		// The value must parse as a 32-bit integer; e.g. "50" passes, while "50.5" shows yibao_7.
		if(!Int32.TryParse(vNum, out n))
		{
			RenbemexSDK.ShowAlphaMsgBox("yibao_7");
			return;
		}
		//卡号
		string acc = m_InputAcc.text;
		if(string.IsNullOrEmpty(acc))
		{
			m_InputAcc.defaultText = Singleton<LanguageSystem>.Instance.IDTable.GetUIString("yibaoCardNoNull");
			return;
		}
		//密码
		string pwd = m_InputPwd.text;
		if(string.IsNullOrEmpty(pwd))
		{
			m_InputPwd.defaultText = Singleton<LanguageSystem>.Instance.IDTable.GetUIString("yibaoCardPassNull");
			return;
		}

		GoodsData data = m_ExUIMenuGroups.GetSelectGoods();

		UISystem.Instance.ShowLoading(gameObject);
		// The value is sent as the entered text, not as the parsed n.
		Renbemex.PassPort.YiBaoPay(acc, pwd, vNum, data.productId, data.productName, (Renbemex.CallbackData callback) => 
		                        {
			UISystem.Instance.OnLoadOK(gameObject);
			if(callback.Success)
			{
				// A successful request can still carry a non-zero returnCode, which is shown as a
				// passport_ message; the tracked amount is value times price, e.g. 50 × 1.00 = 50.
				if(!callback.data["returnCode"].Equals(("0")))
				{
					RenbemexSDK.ShowAlphaMsgBox("passport_" + callback.data["returnCode"].ToString());
				}else{
					RenbemexSDK.ShowAlphaMsgBox("iapSucceedTips");
					MATPlugins.MATtrackAction(MATPlugins.EventID.Purchase, double.Parse(vNum)*double.Parse(data.productDefaultPrice), data.productDefaultCurrency);
				}
			}else{
				// Shown when the request itself did not succeed.
				UISystem.Instance.CreateMessageBox("CommonWindows/Alpha_MsgBox", (GameObject layer) => {
					Alpha_MsgBox scrip = layer.GetComponent<Alpha_MsgBox>();
					scrip.Init("http_io", "dialog_sclose");
				});
			}
		});
	}
	void OnYiBaoPayCancel()
	{
		m_yiBaoUI.SetActive(false);
	}
}
