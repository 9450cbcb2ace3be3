// Stand-in for NGUI: TypewriterEffect reveals its label's text a few characters per second and ends with the full text.
using UnityEngine;

public class TypewriterEffect : MonoBehaviour
{
    public int charsPerSecond = 20;
    public float fadeInTime;
    public bool redrawOnEnable = true;
    UILabel mLabel;
    string mFull = "", mShown;
    float mOffset;
    bool mActive, mReset = true;

    void OnEnable()
    {
        if (redrawOnEnable) mReset = true;
        mActive = true;
    }

    // Text set on the label by others while typing restarts the reveal with that text.
    void Update()
    {
        if (!mActive) return;
        if (mLabel == null) mLabel = GetComponent<UILabel>();
        if (mReset || mLabel.text != mShown)
        {
            mFull = mLabel.text;
            mOffset = 0f;
            mReset = false;
        }
        else mOffset += Mathf.Max(1, charsPerSecond) * Time.unscaledDeltaTime;
        int n = Mathf.Min(mFull.Length, (int)mOffset);
        mLabel.text = mShown = mFull.Substring(0, n);
        if (n >= mFull.Length) mActive = false;
    }

    public void Finish()
    {
        if (!mActive) return;
        mActive = false;
        if (!mReset && mLabel != null) mLabel.text = mShown = mFull;
    }

    public void ResetToBeginning()
    {
        Finish();
        mReset = true;
        mActive = true;
        Update();
    }
}
