// Stand-in for the NGUI widget library: the tweens (they reach their end over the next frames and
// then call what they are told to call), NGUITools, NGUIMath and the HTML label.
using System;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public delegate void OnFinished(UITweener tween);

	public enum Style { Once, Loop, PingPong }

	public Style style = Style.Once;
	public float delay;
	public float duration = 1f;
	public GameObject eventReceiver;
	public string callWhenFinished;
	public OnFinished onFinished;

	float mFactor;
	float mAmountPerDelta = 1f;
	float mDelay;
	bool mStarted;

	float AmountPerDelta { get { return Math.Sign(mAmountPerDelta) * (duration > 0f ? 1f / duration : 1000f); } }

	void Start() { mStarted = true; mDelay = delay; Update(); }

	void Update()
	{
		if (!mStarted) return;
		if (mDelay > 0f) { mDelay -= Time.deltaTime; return; }
		mFactor += AmountPerDelta * Time.deltaTime;
		if (style == Style.Loop) { if (mFactor > 1f) mFactor -= (float)Math.Floor(mFactor); }
		else if (style == Style.PingPong)
		{
			if (mFactor > 1f) { mFactor = 1f - (mFactor - 1f); mAmountPerDelta = -mAmountPerDelta; }
			else if (mFactor < 0f) { mFactor = -mFactor; mAmountPerDelta = -mAmountPerDelta; }
		}
		if (style == Style.Once && (mFactor > 1f || mFactor < 0f))
		{
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor, true);
			if (onFinished != null) onFinished(this);
			if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
				eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
			if ((mFactor == 1f && mAmountPerDelta > 0f) || (mFactor == 0f && mAmountPerDelta < 0f)) enabled = false;
		}
		else Sample(mFactor, false);
	}

	public void Sample(float factor, bool isFinished) { OnUpdate(Mathf.Clamp01(factor), isFinished); }

	protected abstract void OnUpdate(float factor, bool isFinished);

	public void Play(bool forward)
	{
		mAmountPerDelta = Math.Abs(mAmountPerDelta) * (forward ? 1f : -1f);
		enabled = true;
		mDelay = delay;
	}
}

namespace AnimationOrTween
{
	public enum Direction { Reverse = -1, Toggle = 0, Forward = 1 }
	public enum Trigger { OnClick, OnHover, OnPress }
}

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	public Color color
	{
		get { UIWidget w = GetComponent<UIWidget>(); return w != null ? w.color : Color.white; }
		set { UIWidget w = GetComponent<UIWidget>(); if (w != null) w.color = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished) { color = Color.Lerp(from, to, factor); }
}

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	public float alpha
	{
		get { UIWidget w = GetComponent<UIWidget>(); if (w != null) return w.alpha; UIPanel p = GetComponent<UIPanel>(); return p != null ? p.alpha : 1f; }
		set { UIWidget w = GetComponent<UIWidget>(); if (w != null) w.alpha = value; UIPanel p = GetComponent<UIPanel>(); if (p != null) p.alpha = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished) { alpha = Mathf.Lerp(from, to, factor); }
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	protected override void OnUpdate(float factor, bool isFinished) { transform.localScale = from * (1f - factor) + to * factor; }
}

public static class NGUITools
{
	public static float soundVolume = 1f;

	/// <summary>The last sound played, for the host to tell; there is no speaker.</summary>
	public static AudioClip lastSound;

	public static AudioSource PlaySound(AudioClip clip) { return PlaySound(clip, 1f); }

	public static AudioSource PlaySound(AudioClip clip, float volume)
	{
		if (clip != null && soundVolume * volume > 0.01f) lastSound = clip;
		// NGUI returns the AudioSource that plays the clip, while this stub only records the clip
		// and always returns null, so a caller never gets a source to adjust or stop.
		return null;
	}

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null) return null;
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	public static Camera FindCameraForLayer(int layer)
	{
		foreach (Camera c in UnityEngine.Object.FindObjectsOfType(typeof(Camera)))
			if ((c.cullingMask & (1 << layer)) != 0) return c;
		return null;
	}

	public static BoxCollider AddWidgetCollider(GameObject go)
	{
		if (go == null) return null;
		BoxCollider box = go.GetComponent<BoxCollider>();
		if (box == null) box = go.AddComponent<BoxCollider>();
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(go.transform);
		box.center = b.center;
		box.size = new Vector3(b.size.x, b.size.y, 0f);
		return box;
	}

	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab);
		if (parent != null)
		{
			go.transform.parent = parent.transform;
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}
}

public static class NGUIMath
{
	/// <summary>The bounds of the widgets under a transform, each widget its relative size, in the space of the transform.</summary>
	public static Bounds CalculateRelativeWidgetBounds(Transform root, Transform child)
	{
		UIWidget[] widgets = child.GetComponentsInChildren<UIWidget>();
		if (widgets.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
		bool first = true;
		Bounds b = new Bounds(Vector3.zero, Vector3.zero);
		foreach (UIWidget w in widgets)
		{
			Vector2 size = w.relativeSize;
			foreach (Vector3 corner in new[] { new Vector3(-size.x / 2, -size.y / 2), new Vector3(size.x / 2, size.y / 2) })
			{
				Vector3 p = root.InverseTransformPoint(w.transform.TransformPoint(corner));
				if (first) { b = new Bounds(p, Vector3.zero); first = false; }
				else b.Encapsulate(p);
			}
		}
		return b;
	}

	public static Bounds CalculateRelativeWidgetBounds(Transform trans) { return CalculateRelativeWidgetBounds(trans, trans); }

	public static Bounds CalculateAbsoluteWidgetBounds(Transform trans)
	{
		UIWidget[] widgets = trans.GetComponentsInChildren<UIWidget>();
		if (widgets.Length == 0) return new Bounds(trans.position, Vector3.zero);
		Bounds b = new Bounds(widgets[0].transform.position, Vector3.zero);
		foreach (UIWidget w in widgets)
		{
			Vector2 size = w.relativeSize;
			b.Encapsulate(w.transform.TransformPoint(new Vector3(-size.x / 2, -size.y / 2)));
			b.Encapsulate(w.transform.TransformPoint(new Vector3(size.x / 2, size.y / 2)));
		}
		return b;
	}
}

/// <summary>A label that shows HTML text: the markup is kept as set.</summary>
public class NGUIHTML : UIWidget
{
	[SerializeField] string mHtml = string.Empty;

	public string html { get { return mHtml; } set { mHtml = value ?? string.Empty; } }
}
