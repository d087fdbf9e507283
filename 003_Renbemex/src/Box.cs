/*
 * Sizes four colliders around a target every frame, leaving the target's rectangle uncovered. The
 * side boxes reach from their own position to the target's side edges at a height of 640, and the
 * top and bottom boxes span the screen width in UI units.
 */
using UnityEngine;

public class Box : MonoBehaviour {

	public GameObject m_objTarget;
	public BoxCollider m_BoxLeft;
	public BoxCollider m_BoxRight;
	public BoxCollider m_BoxUp;
	public BoxCollider m_BoxBottom;
	
	private Camera m_objCamera = null;
	private UIRoot m_objRoot = null;
	
	public void Init()
	{
		m_objCamera = UISystem.Instance.uiCamera.camera;
		m_objRoot = UISystem.Instance.uiRoot;
		
		// 左右
		float width = Mathf.Abs(m_objTarget.transform.localPosition.x + m_objTarget.gameObject.transform.parent.transform.localPosition.x - m_BoxLeft.transform.localPosition.x) - m_objTarget.transform.localScale.x / 2;
		m_BoxLeft.size = new Vector3(width, 640, -1);
		m_BoxLeft.center = new Vector3(width / 2, 0, -1);

		width = Mathf.Abs(m_objTarget.transform.localPosition.x + m_objTarget.gameObject.transform.parent.transform.localPosition.x - m_BoxRight.transform.localPosition.x) - m_objTarget.transform.localScale.x / 2;
		m_BoxRight.size = new Vector3(width, 640, -1);
		m_BoxRight.center = new Vector3(-width / 2, 0, -1);

		Rect screenRect = m_objCamera.pixelRect;
		
		float pixelSizeAdjustment = m_objRoot.pixelSizeAdjustment;
		float screenWidth = screenRect.width;
		float screenHeight = screenRect.height;
		
		// Converts the pixel screen size to UI units when the root scales, e.g. 2048x1536 with
		// activeHeight 640 gives 853x640.
		if (pixelSizeAdjustment != 1f && screenHeight > 1f)
		{
			float scale = m_objRoot.activeHeight / screenHeight;
			screenWidth *= scale;
			screenHeight *= scale;
		}
		
		// 上下
		float height = Mathf.Abs(m_objTarget.transform.localPosition.y + m_objTarget.gameObject.transform.parent.transform.localPosition.y - m_BoxUp.transform.localPosition.y) - m_objTarget.transform.localScale.y / 2;
		m_BoxUp.size = new Vector3(screenWidth, height , -1);
		m_BoxUp.center = new Vector3(0, -height / 2, -1);

		height = Mathf.Abs(m_objTarget.transform.localPosition.y + m_objTarget.gameObject.transform.parent.transform.localPosition.y - m_BoxBottom.transform.localPosition.y) - m_objTarget.transform.localScale.y / 2;
		m_BoxBottom.size = new Vector3(screenWidth, height, -1);
		m_BoxBottom.center = new Vector3(0, height / 2, -1);
	}

	void Update()
	{
		Init ();
	}
}
