// Stand-in for EZ GUI / SpriteManager 2 sprites (the game's locally modified copy): SpriteRoot, SimpleSprite, PackedSprite, SpriteText.
using UnityEngine;

public abstract class SpriteRoot : MonoBehaviour
{
	public enum ANCHOR_METHOD
	{
		MIDDLE_CENTER,
		BOTTOM_LEFT,
		BOTTOM_CENTER
	}

	public ANCHOR_METHOD anchor = ANCHOR_METHOD.MIDDLE_CENTER;
	public float width;
	public float height;
	protected Color m_Color = Color.white;

	public Color Color
	{
		get { return m_Color; }
		set { SetColor(value); }
	}

	/// <summary>
	/// Only stores the colour here, whereas the real SpriteRoot also writes it into the sprite
	/// mesh's vertex colours.
	/// </summary>
	public virtual void SetColor(Color c)
	{
		m_Color = c;
	}

	public void SetAnchor(ANCHOR_METHOD a)
	{
		anchor = a;
	}

	public void Setup(float w, float h)
	{
		width = w;
		height = h;
	}
}

public abstract class SpriteBase : SpriteRoot
{
}

public abstract class AutoSpriteBase : SpriteBase
{
	// Index of the animation last played, -1 before any.
	public int m_CurAnimIndex = -1;

	public void PlayAnim(int index)
	{
		m_CurAnimIndex = index;
	}
}

public class PackedSprite : AutoSpriteBase
{
}

public class SimpleSprite : SpriteRoot
{
	public Vector2 lowerLeftPixel;
	public Vector2 pixelDimensions;
	public Rect m_UVs = new Rect(0f, 0f, 1f, 1f);

	public void Setup(float w, float h, Vector2 lowerleftPixel, Vector2 pixeldimensions)
	{
		Setup(w, h);
		SetLowerLeftPixelAndDimensions(lowerleftPixel, pixeldimensions);
	}

	/// <summary>
	/// Only stores the values, leaving m_UVs unchanged, whereas SpriteManager 2 recalculates the
	/// sprite's UVs from them.
	/// </summary>
	public void SetLowerLeftPixelAndDimensions(Vector2 lowerLeft, Vector2 dimensions)
	{
		lowerLeftPixel = lowerLeft;
		pixelDimensions = dimensions;
	}

	public void SetLowerLeftPixelAndDimensions(int x, int y, int w, int h)
	{
		SetLowerLeftPixelAndDimensions(new Vector2(x, y), new Vector2(w, h));
	}

	public void SetPixelDimensions(int x, int y)
	{
		pixelDimensions = new Vector2(x, y);
	}

	public void SetUVDirect(float u, float v, float w, float h)
	{
		m_UVs = new Rect(u, v, w, h);
	}
}

public class SpriteText : MonoBehaviour
{
	protected string m_Text = "";
	protected Color m_Color = Color.white;

	public string Text
	{
		get { return m_Text; }
		set { m_Text = value ?? ""; }
	}

	public Color Color
	{
		get { return m_Color; }
		set { m_Color = value; }
	}

	public void SetColor(Color c)
	{
		m_Color = c;
	}
}
