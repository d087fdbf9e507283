/*
 * Fills one goods tile from a GoodsData and tracks its highlight. InitGoods sets the points,
 * price, name and a formatted description. For goods of the card-pay ID it hides price and points,
 * and it picks an icon and a localized name from the position of the card name in
 * ExUIMenuGroups.m_yiBaoPayName. A click sends the tile's index up to OnClickRechargeGoods, which
 * broadcasts it back down so that each tile sets its own highlight.
 */
using UnityEngine;
using System;

public class RechargeGoods : MonoBehaviour {
	
	public UISprite m_sprBackGroud;
	public UILabel m_labelNum;		//数量;钻石、银币等
	public UILabel m_labelPrice;		//价格
	
	public UISprite m_sprIcon;		//图标
	public UISprite m_sprIcon1;		//易宝图标
	public StringIDLabel  m_labelName;			//名字
	public StringIDLabel  m_labelDescribe;		//描述
	
	
	private GoodsData m_GoodsData;
	private bool m_bIsSelect = false;
	public void InitGoods(GoodsData parameter)
	{
		m_GoodsData = parameter;
		
		m_labelNum.text = parameter.productPoint;
		// The price label is the upper-cased currency followed by the price string, e.g. "usd" and
		// "4.99" give "USD4.99".
		m_labelPrice.text = parameter.productDefaultCurrency.ToUpper () + parameter.productDefaultPrice;
		
		string strName = string.Empty;

		// payID must be non-null here; when no card-pay ID is recorded the comparison is unequal
		// and the normal branch runs.
		if(!parameter.payID.Equals(ExUIMenuGroups.m_YiBaoPayID))
		{
			strName = parameter.productName;
			m_sprIcon.gameObject.SetActive(true);
			m_sprIcon1.gameObject.SetActive(false);
		}
		else
		{
			m_labelPrice.gameObject.SetActive(false);
			m_labelNum.gameObject.SetActive(false);

			string pointSpriteName = string.Empty;
			// The icon sprite is "yibaoGoods_" plus the name's position, e.g. the fifth name gives
			// "yibaoGoods_4"; a name not in the list keeps the normal icon and an empty name.
			for(int i = 0; i < ExUIMenuGroups.m_yiBaoPayName.Length; i++)
			{
				if(ExUIMenuGroups.m_yiBaoPayName[i].Equals(m_GoodsData.productName))
				{
					pointSpriteName = "yibaoGoods_" + i.ToString();
					//易宝的商品
					strName = Singleton<LanguageSystem>.Instance.IDTable.GetUIString("yibaoPay_" + ExUIMenuGroups.m_yiBaoPayName[i]);
				}
			}
			if(!string.IsNullOrEmpty(pointSpriteName))
			{
				m_sprIcon1.spriteName = pointSpriteName;
				m_sprIcon.gameObject.SetActive(false);
				m_sprIcon1.gameObject.SetActive(true);
			}
			else
			{
				m_sprIcon.gameObject.SetActive(true);
				m_sprIcon1.gameObject.SetActive(false);
			}
		}
		
		m_labelName.text = strName;
		string[] describeParams = new string[3];
		describeParams[0] = parameter.productDefaultPrice.ToString();
		// The CNY text is the fallback when the currency is none of the four listed below.
		describeParams[1] = Singleton<LanguageSystem>.Instance.IDTable.GetUIString("currency_CNY");
		switch (parameter.productDefaultCurrency.ToUpper ()) {
			case "CNY":
				describeParams [1] = Singleton<LanguageSystem>.Instance.IDTable.GetUIString ("currency_CNY");
				break;
				
			case "USD":
				describeParams [1] = Singleton<LanguageSystem>.Instance.IDTable.GetUIString ("currency_USD");
				break;
				
			case "JPY":
				describeParams [1] = Singleton<LanguageSystem>.Instance.IDTable.GetUIString ("currency_JPY");
				break;
				
			case "EUR":
				describeParams [1] = Singleton<LanguageSystem>.Instance.IDTable.GetUIString ("currency_EUR");
				break;
		}
		describeParams[2] = parameter.productPoint;
		
		m_labelDescribe.stringID = "rechargeGoodsDescribe";

		// Description parameters are, in order, the price, the localized currency and the points.
		m_labelDescribe.Format(describeParams);
		
		// Removing a panel found on the tile means the tile does not draw its widgets through a
		// panel of its own.
		UIPanel panel = gameObject.GetComponent<UIPanel>();
		if (panel != null)
			GameObject.Destroy(panel);
	}
	
	//是否选中了该元素
	public void SetSelect(bool bSelect)
	{
		// The sprite changes only when the state flips, so repeated calls with the same value do
		// nothing.
		if (m_bIsSelect != bSelect) 
		{
			m_bIsSelect = bSelect;
			if (m_bIsSelect)
			{
				m_sprBackGroud.spriteName = "blue";
			}
			else
			{
				m_sprBackGroud.spriteName = "black";
			}
		}
		
	}
	
	//选择充值商品就高亮度显示
	void OnClick ()
	{
		// With RequireReceiver, Unity logs an error if no object up the hierarchy handles the
		// message.
		SendMessageUpwards("OnClickRechargeGoods", m_GoodsData.index,SendMessageOptions.RequireReceiver);
	}
	
	//其他充值商品被选择了
	void OnSelectRechargeGoods (int index)
	{
		if(index == m_GoodsData.index)
		{
			SetSelect(true);
		}
		else
		{
			SetSelect(false);
		}
	}
}
