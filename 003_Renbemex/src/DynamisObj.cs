using UnityEngine;

/// <summary>
/// A list of rows made from one template under a grid, one row a data element; the owner fills
/// each row through m_CreateObjCallback (the strengthening's and the sale's material lists).
/// </summary>
public class DynamisObj : MonoBehaviour
{
	public delegate void CreateObjCallback(GameObject obj, LitJson.JsonData data);

	public GameObject m_objTarget;
	public UIGrid m_objGrids;

	public CreateObjCallback m_CreateObjCallback;

	/// <summary>The rows of the last list go; a row a data element comes, named by its index.</summary>
	public void Init(LitJson.JsonData data)
	{
		Transform grid = m_objGrids.transform;
		while (grid.childCount > 0)
		{
			GameObject old = grid.GetChild(0).gameObject;
			old.transform.parent = null;
			Destroy(old);
		}
		for (int i = 0; i < data.Count; i++)
		{
			GameObject row = Instantiate(m_objTarget) as GameObject;
			row.name = i.ToString("000");
			row.transform.parent = grid;
			row.transform.localScale = Vector3.one;
			row.SetActive(true);
			if (m_CreateObjCallback != null)
			{
				m_CreateObjCallback(row, data[i]);
			}
		}
		m_objGrids.Reposition();
	}
}
