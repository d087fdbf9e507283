// Stand-in for the NGUI widget library: panels, root, camera (the click of a finger), buttons,
// button messages, inputs, checkboxes, grids, draggable panels and their dragged contents, centring
// and sprite animation.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	[SerializeField] Vector4 mClipRange = Vector4.zero;
	[SerializeField] float mAlpha = 1f;

	public Vector4 clipRange { get { return mClipRange; } set { mClipRange = value; } }
	public float alpha { get { return mAlpha; } set { mAlpha = value; } }
}

public class UIRoot : MonoBehaviour
{
	public enum Scaling { PixelPerfect, FixedSize, FixedSizeOnMobiles }

	public Scaling scalingStyle = Scaling.FixedSize;
	public int manualHeight = 640;

	public float pixelSizeAdjustment { get { return scalingStyle == Scaling.PixelPerfect ? 1f : (float)manualHeight / Screen.height; } }

	public int activeHeight { get { return scalingStyle == Scaling.PixelPerfect ? Screen.height : manualHeight; } }
}

public class UICamera : MonoBehaviour
{
	public static GameObject selectedObject;

	public Camera cachedCamera { get { return GetComponent<Camera>(); } }

	/// <summary>
	/// A finger's tap on an object, as NGUI delivers it: the object must be active, and a collider
	/// it has must be enabled. It gets OnPress(true), OnPress(false), then OnClick.
	/// </summary>
	public static bool Click(GameObject go)
	{
		if (!TakesTouch(go)) return false;
		selectedObject = go;
		go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		if (go) go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		if (go) go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		return true;
	}

	static bool TakesTouch(GameObject go)
	{
		if (go == null || !go.activeInHierarchy) return false;
		Collider c = go.GetComponent<Collider>();
		if (c != null && !c.enabled) return false;
		UIButton b = go.GetComponent<UIButton>();
		return b == null || b.isEnabled;
	}

	/// <summary>
	/// A finger put down on an object at a screen point (pixels from the bottom left), moved and
	/// lifted: OnPress(true) while Input tells the point and the button going down, OnDrag(move)
	/// when it moved, OnPress(false), and OnClick only when it did not move.
	/// </summary>
	public static bool Touch(GameObject go, Vector2 at, Vector2 move)
	{
		if (!TakesTouch(go)) return false;
		selectedObject = go;
		Input.mousePosition = new Vector3(at.x, at.y, 0f);
		Input.buttonDown = true;
		try { go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver); }
		finally { Input.buttonDown = false; }
		if (move != Vector2.zero && go)
		{
			Input.mousePosition = new Vector3(at.x + move.x, at.y + move.y, 0f);
			go.SendMessage("OnDrag", move, SendMessageOptions.DontRequireReceiver);
		}
		if (go) go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		if (go && move == Vector2.zero) go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		return true;
	}
}

public class UIButtonColor : MonoBehaviour
{
	public GameObject tweenTarget;
	public Color hover = new Color(0.6f, 1f, 0.2f, 1f);
	[SerializeField] Color mColor = Color.white;

	public Color defaultColor { get { return mColor; } set { mColor = value; } }

	public void OnHover(bool isOver)
	{
		UIWidget w = (tweenTarget != null ? tweenTarget : gameObject).GetComponent<UIWidget>();
		if (w != null && enabled) w.color = isOver ? hover : defaultColor;
	}
}

public class UIButton : UIButtonColor
{
	public Color disabledColor = Color.grey;
	[SerializeField] bool mEnabled = true;

	public bool isEnabled
	{
		get
		{
			Collider c = GetComponent<Collider>();
			return mEnabled && (c == null || c.enabled);
		}
		set
		{
			mEnabled = value;
			Collider c = GetComponent<Collider>();
			if (c != null) c.enabled = value;
			UpdateColor(value, true);
		}
	}

	public void UpdateColor(bool shouldBeEnabled, bool immediate)
	{
		GameObject target = tweenTarget != null ? tweenTarget : gameObject;
		UIWidget w = target.GetComponent<UIWidget>();
		if (w != null) w.color = shouldBeEnabled ? defaultColor : disabledColor;
	}
}

public class UIButtonMessage : MonoBehaviour
{
	public enum Trigger { OnClick, OnMouseOver, OnMouseOut, OnPress, OnRelease, OnDoubleClick }

	public GameObject target;
	public string functionName;
	public Trigger trigger = Trigger.OnClick;
	public bool includeChildren;

	void OnClick() { if (trigger == Trigger.OnClick) Send(); }

	void OnPress(bool isPressed)
	{
		if ((isPressed && trigger == Trigger.OnPress) || (!isPressed && trigger == Trigger.OnRelease)) Send();
	}

	void Send()
	{
		if (string.IsNullOrEmpty(functionName)) return;
		GameObject t = target != null ? target : gameObject;
		if (includeChildren) t.BroadcastMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
		else t.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}

public class UIInput : MonoBehaviour
{
	public UILabel label;
	public int maxChars;
	[SerializeField] string mText = string.Empty;
	[SerializeField] string mDefaultText = string.Empty;
	bool mSelected;

	UILabel Label
	{
		get
		{
			if (label == null) label = GetComponentInChildren<UILabel>();
			if (label == null)
			{
				GameObject go = new GameObject("Label");
				go.transform.parent = transform;
				label = go.AddComponent<UILabel>();
			}
			return label;
		}
	}

	/// <summary>An input field shows its text in its label; one is made when the view has none.</summary>
	void Awake() { Label.text = string.IsNullOrEmpty(mText) ? mDefaultText : mText; }

	public string text
	{
		get { return mText; }
		set
		{
			mText = value ?? string.Empty;
			if (maxChars > 0 && mText.Length > maxChars) mText = mText.Substring(0, maxChars);
			if (Label != null) Label.text = string.IsNullOrEmpty(mText) && !mSelected ? mDefaultText : mText;
		}
	}

	public string defaultText
	{
		get { return mDefaultText; }
		set
		{
			mDefaultText = value ?? string.Empty;
			if (string.IsNullOrEmpty(mText) && Label != null) Label.text = mDefaultText;
		}
	}

	public bool selected
	{
		get { return mSelected; }
		set { mSelected = value; }
	}

	void OnClick() { mSelected = true; }
}

public class UICheckbox : MonoBehaviour
{
	public delegate void OnStateChange(bool state);

	public static UICheckbox current;

	public UISprite checkSprite;
	public Transform radioButtonRoot;
	public bool optionCanBeNone;
	public GameObject eventReceiver;
	public string functionName = "OnActivate";
	public OnStateChange onStateChange;
	[SerializeField] bool startsChecked = true;
	bool mChecked;
	bool mStarted;

	void Awake() { mChecked = startsChecked; }

	public bool isChecked
	{
		get { return mChecked; }
		set { if (radioButtonRoot == null || value || optionCanBeNone || !mStarted) Set(value); }
	}

	void OnClick() { if (enabled) isChecked = !isChecked; }

	void Start() { mStarted = true; }

	void Set(bool state)
	{
		if (state && radioButtonRoot != null)
			foreach (UICheckbox cb in radioButtonRoot.GetComponentsInChildren<UICheckbox>(true))
				if (cb != this && cb.radioButtonRoot == radioButtonRoot) cb.mChecked = false;
		if (mChecked == state) return;
		mChecked = state;
		startsChecked = state;
		if (checkSprite != null) checkSprite.alpha = state ? 1f : 0f;
		current = this;
		if (onStateChange != null) onStateChange(state);
		if (eventReceiver != null && !string.IsNullOrEmpty(functionName)) eventReceiver.SendMessage(functionName, state, SendMessageOptions.DontRequireReceiver);
		current = null;
	}
}

public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool repositionNow;
	public bool sorted;
	public bool hideInactive = true;

	void Start() { Reposition(); }

	void Update()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	/// <summary>Lays the children out in cells, by name when sorted, as NGUI's grid does.</summary>
	public void Reposition()
	{
		List<Transform> list = new List<Transform>();
		foreach (Transform t in transform)
			if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
		if (sorted)
		{
			list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
			foreach (Transform t in list) { t.parent = null; t.parent = transform; }
		}
		int x = 0, y = 0;
		foreach (Transform t in list)
		{
			float depth = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * x, -cellHeight * y, depth)
				: new Vector3(cellWidth * y, -cellHeight * x, depth);
			if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
		}
	}
}

public class UIDraggablePanel : MonoBehaviour
{
	public delegate void OnDragFinished();

	public Vector3 scale = new Vector3(1f, 0f, 0f);
	public OnDragFinished onDragFinished;

	public void ResetPosition() { transform.localPosition = Vector3.zero; }

	public void MoveRelative(Vector3 relative) { transform.localPosition += relative; }

	/// <summary>A finger on the panel's contents; lifting it ends the drag.</summary>
	public void Press(bool pressed) { if (!pressed && onDragFinished != null) onDragFinished(); }

	/// <summary>A finger's move drags the contents along the panel's axes.</summary>
	public void Drag(Vector2 delta) { MoveRelative(new Vector3(delta.x * scale.x, delta.y * scale.y, 0f)); }
}

public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnFinished();

	public OnFinished onFinished;
	GameObject mCenteredObject;

	public GameObject centeredObject { get { return mCenteredObject; } }

	void OnEnable() { Recenter(); }

	void OnDragFinished() { if (enabled) Recenter(); }

	/// <summary>
	/// Centres the active child nearest the centre, moving the draggable panel above (or this object
	/// when there is none), as NGUI does when enabled and after each drag of that panel.
	/// </summary>
	public void Recenter()
	{
		UIDraggablePanel drag = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
		if (drag != null) drag.onDragFinished = OnDragFinished;
		Transform moved = drag != null ? drag.transform : transform;
		float best = float.MaxValue;
		Vector3 at = Vector3.zero;
		mCenteredObject = null;
		foreach (Transform t in transform)
		{
			if (!t.gameObject.activeSelf) continue;
			Vector3 p = t.localPosition;
			for (Transform up = transform; up != null && up != moved.parent; up = up.parent) p += up.localPosition;
			if (p.sqrMagnitude < best) { best = p.sqrMagnitude; mCenteredObject = t.gameObject; at = p; }
		}
		if (mCenteredObject != null) moved.localPosition -= at;
		if (onFinished != null) onFinished();
	}
}

/// <summary>Hands a finger's press and drag on a widget to the draggable panel above it.</summary>
public class UIDragPanelContents : MonoBehaviour
{
	public UIDraggablePanel draggablePanel;

	UIDraggablePanel Panel { get { return draggablePanel != null ? draggablePanel : (draggablePanel = NGUITools.FindInParents<UIDraggablePanel>(gameObject)); } }

	void OnPress(bool pressed) { if (enabled && Panel != null) Panel.Press(pressed); }

	void OnDrag(Vector2 delta) { if (enabled && Panel != null) Panel.Drag(delta); }
}

public class UISpriteAnimation : MonoBehaviour
{
	[SerializeField] int mFPS = 30;
	[SerializeField] bool mLoop = true;
	bool mActive = true;
	float mDelta;

	public bool loop { get { return mLoop; } set { mLoop = value; } }
	public bool isPlaying { get { return mActive; } }

	/// <summary>A blank sprite sheet has one frame: a play that does not loop ends after it.</summary>
	void Update()
	{
		if (!mActive || mFPS <= 0) return;
		mDelta += Time.deltaTime;
		if (mDelta >= 1f / mFPS && !mLoop) mActive = false;
	}
}
