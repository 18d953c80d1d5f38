// Stand-in for NGUI (outside UI plug-in, 2.x API), written from the calls of the game's scripts: the widgets.
// Widgets hold the values set on them (colour, alpha, sprite, text, texture, fill); nothing is drawn.
// Sizes follow NGUI's unit: a widget's transform scale is its size in pixels, relativeSize its extent in that scale.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    Color mColor = Color.white;

    public Color color { get { return mColor; } set { mColor = value; } }

    public float alpha
    {
        get { return mColor.a; }
        set { Color c = mColor; c.a = Mathf.Clamp01(value); mColor = c; }
    }

    // Extent of the widget in its own (scaled) space.
    public virtual Vector2 relativeSize { get { return new Vector2(1f, 1f); } }

    // Rounds position and scale to whole pixels; sprite and texture also take their source's size.
    public virtual void MakePixelPerfect()
    {
        Transform t = transform;
        Vector3 p = t.localPosition, s = t.localScale;
        t.localPosition = new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), p.z);
        t.localScale = new Vector3(Mathf.Round(s.x), Mathf.Round(s.y), s.z);
    }
}

public class UISprite : UIWidget
{
    public UIAtlas atlas;
    public string spriteName;
    float mFill = 1f;

    public float fillAmount { get { return mFill; } set { mFill = Mathf.Clamp01(value); } }

    public UIAtlas.Sprite GetAtlasSprite() { return atlas != null ? atlas.GetSprite(spriteName) : null; }

    public bool isValid { get { return GetAtlasSprite() != null; } }

    // Left, bottom, right and top border of the sprite: the space between its outer and inner rect.
    public Vector4 border
    {
        get
        {
            UIAtlas.Sprite s = GetAtlasSprite();
            if (s == null) return Vector4.zero;
            return new Vector4(s.inner.xMin - s.outer.xMin, s.inner.yMin - s.outer.yMin, s.outer.xMax - s.inner.xMax, s.outer.yMax - s.inner.yMax);
        }
    }

    public override void MakePixelPerfect()
    {
        base.MakePixelPerfect();
        UIAtlas.Sprite s = GetAtlasSprite();
        if (s == null) return;
        float z = transform.localScale.z;
        transform.localScale = new Vector3(Mathf.Round(s.outer.width), Mathf.Round(s.outer.height), z);
    }
}

public class UITexture : UIWidget
{
    public Texture mainTexture;
    public Shader shader;

    public override void MakePixelPerfect()
    {
        base.MakePixelPerfect();
        if (mainTexture == null) return;
        float z = transform.localScale.z;
        transform.localScale = new Vector3(mainTexture.width, mainTexture.height, z);
    }
}

public class UILabel : UIWidget
{
    string mText = "";

    public UIFont font;
    public bool supportEncoding = true;
    public UIFont.SymbolStyle symbolStyle;
    public int maxFontSize;

    public string text { get { return mText; } set { mText = value ?? ""; } }

    // Printed size of the text in lines: x the widest line, y the number of lines.
    public override Vector2 relativeSize
    {
        get { return font != null ? font.CalculatePrintedSize(mText, supportEncoding, symbolStyle) : UIFont.Measure(mText, supportEncoding); }
    }
}

public class UIAtlas : MonoBehaviour
{
    public class Sprite
    {
        public string name;
        public Rect outer;
        public Rect inner;
        public float paddingTop;
        public float paddingBottom;
    }

    public List<Sprite> spriteList = new List<Sprite>();

    public Sprite GetSprite(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        foreach (Sprite s in spriteList) if (s.name == name) return s;
        return null;
    }
}

public class UIFont : MonoBehaviour
{
    public enum SymbolStyle { None }

    public Font dynamicFont;
    public Material material;

    // The stand-in has no glyph data: a narrow character is taken as half a line high, a wide (CJK) one as a full line.
    public Vector2 CalculatePrintedSize(string text, bool encoding, SymbolStyle symbolStyle) { return Measure(text, encoding); }

    internal static Vector2 Measure(string text, bool encoding)
    {
        if (text == null) text = "";
        if (encoding) text = StripColorCodes(text);
        string[] lines = text.Split('\n');
        float widest = 0f;
        foreach (string line in lines)
        {
            float w = 0f;
            foreach (char ch in line) w += ch >= '\u1100' ? 1f : 0.5f;
            if (w > widest) widest = w;
        }
        return new Vector2(widest, lines.Length);
    }

    // Removes the [rrggbb] and [-] colour codes, which are not printed.
    static string StripColorCodes(string text)
    {
        StringBuilder sb = new StringBuilder(text.Length);
        for (int i = 0; i < text.Length; i++)
        {
            if (text[i] == '[')
            {
                if (i + 2 < text.Length && text[i + 1] == '-' && text[i + 2] == ']') { i += 2; continue; }
                if (i + 7 < text.Length && text[i + 7] == ']' && IsHex(text, i + 1, 6)) { i += 7; continue; }
            }
            sb.Append(text[i]);
        }
        return sb.ToString();
    }

    static bool IsHex(string s, int start, int count)
    {
        for (int i = start; i < start + count; i++) if (!System.Uri.IsHexDigit(s[i])) return false;
        return true;
    }
}
