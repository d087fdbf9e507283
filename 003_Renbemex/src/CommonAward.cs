/*
 * One cell of the sign-in calendar. Init picks what to show from a type code: an icon sprite, or a
 * child card built from a prefab. ShowFlag or SetAnimation then marks the cell as signed.
 */
using UnityEngine;

public class CommonAward : MonoBehaviour {

	public GameObject m_objFlag;	// 使用船旗来表示
	public UISprite m_objGoods;
	public GameObject m_objSmallCardAwardPrefab;

	private bool m_bAnimation = false;
	private Vector3 m_Vec3FlagScale;
	private float m_fScale = 1.5f;
	public void Init(string type, string v)
	{
		// Both values null is how blank filler cells are made, and they keep the prefab's default
		// look. An unknown type code also falls through with nothing shown.
		if (type == null && v == null)	{	return;	}
		if (type == "1")	// 金币
		{
			m_objGoods.spriteName = "icon_coin_2";
			m_objGoods.MakePixelPerfect();
			m_objGoods.gameObject.SetActive(true);
		}
		else if (type == "2")	//宝石
		{
			m_objGoods.spriteName = "icon_dimond_2";
			m_objGoods.MakePixelPerfect();
			m_objGoods.gameObject.SetActive(true);
		}
		else if (type == "3")	// 碎片
		{
			m_objGoods.spriteName = "icon_piece_1";
			m_objGoods.MakePixelPerfect();
			m_objGoods.gameObject.SetActive(true);
		}
		else if (type == "4")		// 武将
 		{
			// Types "4" and "5" share the same card prefab and pass the raw value on as a card ID.
			GameObject obj = Instantiate(m_objSmallCardAwardPrefab) as GameObject;
			obj.transform.parent = gameObject.transform;
			obj.transform.localScale = Vector3.one;
			obj.transform.localPosition = new Vector3(0, 0, -1);
			obj.GetComponent<SmallCardAward>().Init(v);
		}
		else if (type == "5")	// 符文
		{
			GameObject obj = Instantiate(m_objSmallCardAwardPrefab) as GameObject;
			obj.transform.parent = gameObject.transform;
			obj.transform.localScale = Vector3.one;
			obj.transform.localPosition = new Vector3(0, 0, -1);
			obj.GetComponent<SmallCardAward>().Init(v);
		}
	}

	public void ShowFlag()
	{
		m_objFlag.SetActive(true);
	}

	public void SetAnimation()	// 播放动画
	{
		m_objFlag.SetActive(true);
		m_objFlag.GetComponent<TweenScale>().enabled = true;
	}
}
