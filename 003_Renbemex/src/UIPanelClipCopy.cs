/*
 * Keeps this object's UIPanel clipped to the same area as its nearest ancestor UIPanel. Start
 * finds that ancestor once; Update converts its clip center into this object's local space every
 * frame and copies the clip size unchanged.
 */
using UnityEngine;

public class UIPanelClipCopy : MonoBehaviour
{
	private UIPanel m_TargetPanel;
	private UIPanel m_MyPanel;
	// Use this for initialization
	void Start ()
	{
		m_MyPanel = GetComponent<UIPanel>();
		Transform parent = null;
		parent = this.transform.parent;
		// The search stops before the root, so a panel on the root itself is never found and
		// m_TargetPanel stays null.
		while(parent != this.transform.root)
		{
			m_TargetPanel = parent.GetComponent<UIPanel>();
			if (m_TargetPanel != null)
			{
				break;
			}
			parent = parent.parent;
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		Vector3 vec3 = Vector3.zero;
		vec3.x = m_TargetPanel.clipRange.x;
		vec3.y = m_TargetPanel.clipRange.y;
		Vector3 worldCenter = m_TargetPanel.transform.TransformPoint(vec3);
		Vector3 localCenter = this.transform.InverseTransformPoint(worldCenter);
		// Only the center is converted; width and height are copied as they are, so they match
		// only when both transforms share a scale.
		Vector4 clipRange = new Vector4(localCenter.x, localCenter.y, m_TargetPanel.clipRange.z, m_TargetPanel.clipRange.w);
		m_MyPanel.clipRange = clipRange;
	}
}
