using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lays its active children out in one row centred on itself, cellWidth apart (a stage's stars).
/// </summary>
public class GridAutoCenter : MonoBehaviour
{
	public float cellWidth = 40f;

	public void RefreshPosition()
	{
		List<Transform> children = new List<Transform>();
		foreach (Transform child in transform)
		{
			if (child.gameObject.activeSelf)
			{
				children.Add(child);
			}
		}
		float x = -(children.Count - 1) * cellWidth / 2f;
		for (int i = 0; i < children.Count; i++)
		{
			children[i].localPosition = new Vector3(x + i * cellWidth, 0f, children[i].localPosition.z);
		}
	}
}
