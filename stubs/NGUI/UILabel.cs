// Stand-in for NGUI: UILabel keeps its text and font size and measures the printed text (half a font size per character).
using UnityEngine;

public class UILabel : UIWidget
{
    public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }
    string mText = "";
    int mFontSize = 16;
    Overflow mOverflow;
    public Color gradientTop = Color.white, gradientBottom = new Color(0.7f, 0.7f, 0.7f);

    public string text { get => mText; set { mText = value ?? ""; OnResize(); } }
    public int fontSize { get => mFontSize; set { mFontSize = value; OnResize(); } }
    public Overflow overflowMethod { get => mOverflow; set { mOverflow = value; OnResize(); } }

    // Size of the text as printed: lines wrap at the widget's width unless the label resizes freely.
    public Vector2 printedSize
    {
        get
        {
            float cw = mFontSize * 0.5f, w = 0f;
            int lines = 0, perLine = mOverflow == Overflow.ResizeFreely ? int.MaxValue : Mathf.Max(1, (int)(mWidth / cw));
            string s = NGUIText.StripSymbols(mText);
            if (s.Length == 0) return Vector2.zero;
            foreach (string line in s.Split('\n'))
            {
                lines += line.Length == 0 ? 1 : (line.Length - 1) / perLine + 1;
                w = Mathf.Max(w, Mathf.Min(line.Length, perLine) * cw);
            }
            return new Vector2(w, lines * mFontSize);
        }
    }

    protected override void OnResize()
    {
        if (mOverflow != Overflow.ResizeFreely && mOverflow != Overflow.ResizeHeight) return;
        Vector2 size = printedSize;
        if (mOverflow == Overflow.ResizeFreely) mWidth = Mathf.Max(2, Mathf.CeilToInt(size.x));
        mHeight = Mathf.Max(2, Mathf.CeilToInt(size.y));
    }
}
