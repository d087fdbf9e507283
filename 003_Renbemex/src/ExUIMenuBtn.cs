using UnityEngine;

/// <summary>
/// A pay channel's tab on the recharge screen. ExUIMenuGroups shows it for a channel whose name
/// holds PayChannel, gives it its menu number and pay ID, and has it make the channel's product
/// tiles; a tap asks the screen (OnClickMenu) to show this channel.
/// </summary>
public class ExUIMenuBtn : MonoBehaviour
{
	/// <summary>The part of the channel's name this tab stands for, e.g. "PAYPAL" for PAYPAL_EC.</summary>
	public string m_strPayChannel;

	/// <summary>The product tile (a RechargeGoods).</summary>
	public GameObject m_objGoodsElement;

	public UISprite m_sprBackGround;

	private string m_strPayID = null;

	/// <summary>-1 until the tab is given a menu number.</summary>
	private int m_n32Index = -1;

	public string PayChannel
	{
		get { return m_strPayChannel; }
	}

	public string PayID
	{
		get { return m_strPayID; }
	}

	public int Index
	{
		get { return m_n32Index; }
	}

	public void Init(int index, string payID)
	{
		m_n32Index = index;
		m_strPayID = payID;
	}

	public void SetMenuSelect(int index)
	{
		m_sprBackGround.spriteName = index == m_n32Index ? "blue" : "black";
	}

	public GameObject CreateElement(GoodsData data)
	{
		GameObject go = Instantiate(m_objGoodsElement) as GameObject;
		go.GetComponent<RechargeGoods>().InitGoods(data);
		return go;
	}

	private void OnClick()
	{
		SendMessageUpwards("OnClickMenu", m_n32Index, SendMessageOptions.RequireReceiver);
	}
}
