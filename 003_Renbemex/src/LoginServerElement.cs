/*
 * One row of a server list. setServer fills in the row and can select it at once. A click on an
 * unselected row sends OnClickServerElement with the row's id up the hierarchy. OnSelectServer
 * handles the selection message and colours the row blue when the id matches and black otherwise.
 */
using System;
using UnityEngine;

public class LoginServerElement : MonoBehaviour
{
	public UISprite m_sprBackground;

	public UILabel m_labelServerName;

	private bool m_bIsSelect;

	/// <summary>
	/// Stays -1 until setServer assigns an index.
	/// </summary>
	private int m_n32Index = -1;

	private string m_strID = string.Empty;

	private void Start()
	{
		UISprite[] componentsInChildren = base.gameObject.transform.GetComponentsInChildren<UISprite>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			UISprite sprite = componentsInChildren[i];
			if (sprite.atlas.name == "ui_text")
			{
				sprite.MakePixelPerfect();
			}
		}
	}

	public void setServer(int index, string id, string name, bool isSelect)
	{
		this.m_n32Index = index;
		this.m_strID = id;
		this.m_labelServerName.text = name;
		if (isSelect)
		{
			this.OnSelectServer(this.m_strID);
		}
	}

	private void OnClick()
	{
		// Clicks on the selected row send nothing.
		if (!this.m_bIsSelect)
		{
			base.SendMessageUpwards("OnClickServerElement", this.m_strID, SendMessageOptions.DontRequireReceiver);
		}
	}

	private void OnSelectServer(string id)
	{
		if (id.Equals(this.m_strID))
		{
			this.m_bIsSelect = true;
			this.m_sprBackground.spriteName = "blue";
		}
		else
		{
			this.m_bIsSelect = false;
			this.m_sprBackground.spriteName = "black";
		}
	}
}
