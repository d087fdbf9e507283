using UnityEngine;

/// <summary>
/// One row of the rune exchange list: the rune's icon, name, stars and effect. A tap hands the row
/// to the exchange screen, which keeps the selection and lights the row up (Active) or down (Cancel).
/// </summary>
public class runeInfoPanel : MonoBehaviour
{
	public UITexture m_uitexRune;
	public UILabel m_labelName;
	public UILabel m_labelCondition;
	public StarNumManager m_StarNumManager;
	public GameObject m_objSelect;

	private RuneInfo m_pobjRune;
	private GameObject m_pobjOwner;

	public void Init(RuneInfo rune, GameObject owner)
	{
		m_pobjRune = rune;
		m_pobjOwner = owner;
		m_labelName.text = rune.RuneName;
		m_labelCondition.text = rune.Condition;
		m_StarNumManager.setStarNum(rune.Star);
		ResourceSystem.Load(Common.GetRuneIconPath(rune.RuneId), delegate(Object asset)
		{
			m_uitexRune.mainTexture = asset as Texture;
		});
	}

	public string GetRuneId()
	{
		return m_pobjRune == null ? null : m_pobjRune.RuneId;
	}

	public void Active()
	{
		m_objSelect.SetActive(true);
	}

	public void Cancel()
	{
		m_objSelect.SetActive(false);
	}

	private void OnClick()
	{
		m_pobjOwner.GetComponent<ExChangeInterface>().SelectRune(this);
	}
}
