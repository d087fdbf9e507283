/*
 * Shows a reward box whose contents are filled by name. Init turns on only the child layout whose
 * name matches. Set passes a value to the private setter of that name through SendMessage, so the
 * setter's name and parameter type must match what callers pass. OK calls Close with 1.
 */
using UnityEngine;

/// <summary>
/// A reward box. Init shows one of its layouts (Coin_Exp_Brief, Coin_Brief, Title_Brief,
/// Icon_Brief); Set("SetTitle", value) and the others fill it, each by its own method.
/// </summary>
public class Slider_MsgBox : MessageBox
{
	public GameObject[] m_pobjLayouts;

	public StringIDLabel m_pobjTitle;

	public StringIDLabel m_pobjDiscp;

	public UITexture m_pobjTexture;

	public UISprite m_pobjSprite;

	public StarNumManager m_pobjStar;

	public UILabel m_pobjCoins;

	public UILabel m_pobjExp;

	public UILabel m_pobjIconCount;

	private ResourceSystem.Loader m_pobjLoader;

	public void Init(string strLayout)
	{
		// A layout whose name differs is hidden, so an unknown name hides them all.
		foreach (GameObject layout in m_pobjLayouts)
		{
			layout.SetActive(layout.name == strLayout);
		}
	}

	public void Set(string strFunction, object value)
	{
		// With no options, SendMessage requires a receiver, so a misspelt name logs an error.
		SendMessage(strFunction, value);
	}

	private void SetTitle(string stringID)
	{
		m_pobjTitle.stringID = stringID;
	}

	private void FillTitle(string[] paramList)
	{
		m_pobjTitle.Format(paramList);
	}

	private void SetDiscp(string text)
	{
		m_pobjDiscp.text = text;
	}

	private void SetTexture(string strPath)
	{
		// An empty path clears the picture instead of loading one.
		if (string.IsNullOrEmpty(strPath))
		{
			m_pobjTexture.mainTexture = null;
			return;
		}
		// The texture is set only when the load calls back; an asset that isn't a Texture sets it
		// to null.
		ResourceSystem.Load(strPath, ref m_pobjLoader, delegate(Object asset)
		{
			m_pobjTexture.mainTexture = asset as Texture;
		});
	}

	private void SetSprite(string strSprite)
	{
		m_pobjSprite.spriteName = strSprite;
	}

	private void SetStar(int n32Star)
	{
		m_pobjStar.setStarNum(n32Star);
	}

	private void SetCoins(string strCoins)
	{
		m_pobjCoins.text = strCoins;
	}

	private void SetExp(string strExp)
	{
		m_pobjExp.text = strExp;
	}

	private void SetIconCount(string strCount)
	{
		// For example, "5" shows as "x5".
		m_pobjIconCount.text = "x" + strCount;
	}

	private void OnClickOK()
	{
		Close(1);
	}
}
