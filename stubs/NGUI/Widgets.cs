// Stand-in for the NGUI widget library: the widgets keep the plain state the game sets and reads
// (text, sprite, texture, colour, check state) in serialized fields, so a copy made by
// Instantiate carries it; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected Material mMat;

	public Color color { get { return mColor; } set { mColor = value; } }
	public float alpha { get { return mColor.a; } set { mColor.a = value; } }
	public Pivot pivot { get { return mPivot; } set { mPivot = value; } }
	public virtual Material material { get { return mMat; } set { mMat = value; } }
	public virtual Texture mainTexture { get { return mMat != null ? mMat.mainTexture : null; } set { } }
	public virtual void MakePixelPerfect() { }
	public virtual Vector2 relativeSize { get { return Vector2.one; } }
}

public class UILabel : UIWidget
{
	[SerializeField] string mText = string.Empty;
	[SerializeField] UIFont mFont;
	[SerializeField] int mMaxLineWidth;

	public string text
	{
		get { return mText; }
		set { mText = value ?? string.Empty; }
	}

	public UIFont font { get { return mFont != null ? mFont : (mFont = UIFont.Default); } set { mFont = value; } }
	public int lineWidth { get { return mMaxLineWidth; } set { mMaxLineWidth = value; } }

	/// <summary>One unit a character, a line a unit high: the size the text takes.</summary>
	public override Vector2 relativeSize
	{
		get
		{
			string[] lines = mText.Split('\n');
			int longest = 0;
			foreach (string l in lines) longest = Math.Max(longest, l.Length);
			return new Vector2(Math.Max(1, longest), lines.Length);
		}
	}
}

public class UIAtlas : MonoBehaviour { }

public class UISprite : UIWidget
{
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName = string.Empty;
	[SerializeField] float mFillAmount = 1f;

	static UIAtlas s_blank;

	/// <summary>A sprite without an atlas in its view has the blank one: there is no art.</summary>
	public UIAtlas atlas
	{
		get
		{
			if (mAtlas != null) return mAtlas;
			if (s_blank == null)
			{
				GameObject go = (GameObject)Resources.Load("Atlas/blank", typeof(GameObject));
				s_blank = go.GetComponent<UIAtlas>() ?? go.AddComponent<UIAtlas>();
			}
			return s_blank;
		}
		set { mAtlas = value; }
	}
	public string spriteName { get { return mSpriteName; } set { mSpriteName = value ?? string.Empty; } }
	public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
}

public class UITexture : UIWidget
{
	[SerializeField] Texture mTexture;
	[SerializeField] Shader mShader;

	public override Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
	public Shader shader { get { return mShader; } set { mShader = value; } }
}

public class BMGlyph
{
	public int index, x, y, width, height, offsetX, offsetY, advance, channel;
}

public class BMFont
{
	/// <summary>The font has a glyph for every printable character.</summary>
	public BMGlyph GetGlyph(int index)
	{
		if (index < 32 || char.IsControl((char)index) || char.IsSurrogate((char)index)) return null;
		return new BMGlyph { index = index, width = 1, height = 1, advance = 1 };
	}
}

public class UIFont : MonoBehaviour
{
	readonly BMFont mFont = new BMFont();
	static UIFont s_default;

	internal static UIFont Default
	{
		get
		{
			if (s_default == null)
			{
				GameObject go = (GameObject)Resources.Load("Fonts/blank", typeof(GameObject));
				s_default = go.GetComponent<UIFont>() ?? go.AddComponent<UIFont>();
			}
			return s_default;
		}
	}

	public BMFont bmFont { get { return mFont; } }
}
