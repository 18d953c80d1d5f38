// Stand-in for NGUI (outside UI plug-in, 2.x API), written from the calls of the game's scripts: buttons, checkbox,
// slider and input. They hold their state and react to the OnClick / OnPress / OnHover messages a click sends.
using UnityEngine;

public class UIButton : MonoBehaviour
{
    bool mEnabled = true;

    // A disabled button also turns its collider off, so it takes no clicks.
    public bool isEnabled
    {
        get { return mEnabled; }
        set
        {
            mEnabled = value;
            Collider c = GetComponent<Collider>();
            if (c != null) c.enabled = value;
        }
    }
}

public class UIImageButton : MonoBehaviour
{
    bool mEnabled = true;
    bool mHover;

    public UISprite target;
    public string normalSprite;
    public string hoverSprite;
    public string pressedSprite;
    public string disabledSprite;

    public bool isEnabled
    {
        get { return mEnabled; }
        set
        {
            mEnabled = value;
            Collider c = GetComponent<Collider>();
            if (c != null) c.enabled = value;
            UpdateImage();
        }
    }

    // Shows the sprite for the current state.
    public void UpdateImage()
    {
        if (target == null) return;
        target.spriteName = !mEnabled ? disabledSprite : (mHover ? hoverSprite : normalSprite);
    }

    void OnEnable() { UpdateImage(); }

    void OnHover(bool isOver)
    {
        if (!mEnabled) return;
        mHover = isOver;
        UpdateImage();
    }

    void OnPress(bool pressed)
    {
        if (!mEnabled || target == null) return;
        if (pressed) target.spriteName = pressedSprite; else UpdateImage();
    }
}

public class UIButtonMessage : MonoBehaviour
{
    public enum Trigger { OnClick }

    public GameObject target;
    public string functionName;
    public Trigger trigger = Trigger.OnClick;
    public bool includeChildren;

    void OnClick()
    {
        if (enabled && trigger == Trigger.OnClick) Send();
    }

    // Calls functionName on the target (this object when none is set), with this object as the argument.
    void Send()
    {
        if (string.IsNullOrEmpty(functionName)) return;
        GameObject to = target != null ? target : gameObject;
        if (!includeChildren)
        {
            to.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
            return;
        }
        foreach (Transform t in to.GetComponentsInChildren<Transform>(false))
            t.gameObject.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
    }
}

public class UICheckbox : MonoBehaviour
{
    bool mChecked;
    bool mStarted;

    // The state taken on Start (and read until then, as a copy made from a prefab holds it); a state set before Start is kept.
    public bool startsChecked;
    // The tick: shown (alpha 1) while checked, hidden (alpha 0) while not.
    public UISprite checkSprite;
    // Checkboxes under the same root form a radio group: checking one unchecks the others.
    public Transform radioButtonRoot;

    public bool isChecked
    {
        get { return mStarted ? mChecked : startsChecked; }
        set
        {
            Set(value);
            if (!value || radioButtonRoot == null) return;
            foreach (UICheckbox other in radioButtonRoot.GetComponentsInChildren<UICheckbox>(true))
                if (other != this && other.radioButtonRoot == radioButtonRoot) other.Set(false);
        }
    }

    void Set(bool value)
    {
        mChecked = value;
        if (!mStarted) startsChecked = value;
        if (checkSprite != null) checkSprite.alpha = value ? 1f : 0f;
    }

    void Start()
    {
        isChecked = startsChecked;
        mStarted = true;
    }

    // A click toggles the box; a checked radio button stays checked.
    void OnClick()
    {
        if (enabled && !(mChecked && radioButtonRoot != null)) isChecked = !mChecked;
    }
}

public class UISlider : MonoBehaviour
{
    float mValue = 1f;
    Vector3 mFullSize;
    bool mSized;

    // The bar scaled along x to show the value.
    public Transform foreground;

    public float sliderValue
    {
        get { return mValue; }
        set
        {
            mValue = Mathf.Clamp01(value);
            if (foreground == null) return;
            if (!mSized)
            {
                mFullSize = foreground.localScale;
                mSized = true;
            }
            foreground.localScale = new Vector3(mFullSize.x * mValue, mFullSize.y, mFullSize.z);
        }
    }
}

public class UIInput : MonoBehaviour
{
    string mText = "";
    string mDefault = "";

    public UILabel label;
    public int maxChars;

    public string text
    {
        get { return mText; }
        set
        {
            mText = value ?? "";
            if (maxChars > 0 && mText.Length > maxChars) mText = mText.Substring(0, maxChars);
            UpdateLabel();
        }
    }

    // Shown by the label while the text is empty.
    public string defaultText
    {
        get { return mDefault; }
        set { mDefault = value ?? ""; UpdateLabel(); }
    }

    void UpdateLabel()
    {
        if (label != null) label.text = mText.Length > 0 ? mText : mDefault;
    }
}
