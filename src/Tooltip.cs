/*
 * Shows one shared text tooltip near the pointer, fades it in, holds it for turnOffTime seconds
 * and hides it. ShowTooltip activates the object, and SetText fills the label, sizes the
 * background and places the box by the chosen pivot, clamped to the screen. SetText then sets the
 * fade target to 1. Update eases the fade value toward the target, writes its square as alpha to
 * the cached widgets and runs the hold timer once the fade is done. An enlarged touch collider
 * marks a visible tooltip so OnClickAnywhere can dismiss it early.
 */
using UnityEngine;

public class Tooltip : MonoBehaviour
{
    ///////////////////////////////////////////////////////////////////////
    //// Enums                                                           //
    ///////////////////////////////////////////////////////////////////////
    public enum TooltipPivot
    {
        TOP_LEFT = 0,
        TOP_RIGHT = 1,
        BOTTOM_LEFT = 2,
        BOTTOM_RIGHT = 3,
        NO_PIVOT = 4,
    }

    ///////////////////////////////////////////////////////////////////////
    //// Variables                                                       //
    ///////////////////////////////////////////////////////////////////////
    public UILabel textLabel;
    public UISprite background;
    public float turnOffTime;

    private Vector3 _position = Vector3.zero;
    private Vector3 _size = Vector3.zero;
    /// <summary>
    /// Set when the fade-in finishes, and gates the hold timer.
    /// </summary>
    private bool _show = false;
    private float _timer = 0f;
    /// <summary>
    /// The wanted fade value, 1 while showing and 0 when reset.
    /// </summary>
    private float _target = 0f;
    /// <summary>
    /// The eased fade value, whose square becomes the alpha.
    /// </summary>
    private float _current = 0f;

    /// <summary>
    /// Cached in Start for SetAlpha; GetComponentsInChildren without true leaves out children that
    /// were inactive at that time.
    /// </summary>
    private UIWidget[] _widgets = null;
    private Animator _animator = null;
    /// <summary>
    /// Its size doubles as the shown flag: SetText enlarges it to twice the JGUI screen size, and
    /// Start, the timeout and OnClickAnywhere set it back to zero.
    /// </summary>
    private BoxCollider _touchCollider = null;

    ///////////////////////////////////////////////////////////////////////
    //// Properties                                                      //
    ///////////////////////////////////////////////////////////////////////
    public static Tooltip instance { get; private set; }

    public Camera uiCamera
    {
        get
        {
            // Camera of the current UI event; when it is null, SetText keeps the tooltip's
            // previous position.
            return UICamera.currentCamera;
        }
    }

    ///////////////////////////////////////////////////////////////////////
    //// Methods                                                         //
    ///////////////////////////////////////////////////////////////////////
    public static void ShowTooltip(string text, TooltipPivot pivot = TooltipPivot.NO_PIVOT)
    {
        if (null == instance)
            return;

        // Activated first because SetAlpha(0) deactivates the object and Update would not run
        // otherwise. With null or empty text it is still activated, but nothing fades in.
        instance.gameObject.SetActive(true);
        instance.SetText(text, pivot);
    }

    private void SetText(string text, TooltipPivot pivot)
    {
        if (null == textLabel || string.IsNullOrEmpty(text))
            return;

        this._target = 1f;
        this._timer = 0f;

        textLabel.text = text;

        this._position = Input.mousePosition;

        this._touchCollider.size = new Vector3(JGUI.instance.width * 2, JGUI.instance.height * 2, 1.0f);
        this._touchCollider.center = Vector3.zero;

        if (null != this.background)
        {
            Transform ttms = textLabel.transform;
            Vector3 textPos = ttms.localPosition;
            Vector3 textSc = ttms.localScale;

            this._size = textLabel.relativeSize;
            this._size.x *= textSc.x;
            this._size.y *= textSc.y;
            // Width = scaled text width + border.x + border.z + 2 x (label x - border.x) + 2 x
            // label scale. E.g. text 10 wide at scale 20 = 200, borders 8 and 8, label at x 12:
            // 200 + 16 + 8 + 40 = 264. Height works the same with the label's y negated.
            this._size.x = this._size.x + ((background.border.x + background.border.z + ((textPos.x - background.border.x) * 2f) + (textSc.x * 2f)));
            this._size.y = this._size.y + ((background.border.y + background.border.w + ((-textPos.y - background.border.y) * 2f) + (textSc.y * 2f)));
            this._size.z = 1f;

            UISprite tooltipBgSprite = GetComponentInChildren<UISprite>();
            // With no child UISprite the method returns here, skipping the background scale and
            // the positioning below.
            if (tooltipBgSprite == null)
                return;

            UIAtlas.Sprite currentSprite = tooltipBgSprite.GetAtlasSprite();
            // The box is never shorter than the sprite's atlas height minus its top and bottom
            // padding.
            float spriteOriginalHeight = currentSprite.outer.height - currentSprite.paddingTop - currentSprite.paddingBottom;

            if (this._size.y < spriteOriginalHeight)
                this._size.y = spriteOriginalHeight;

            this.background.transform.localScale = this._size;
        }

        if (null != uiCamera)
        {
            // The pointer goes to world space through the UI camera, is read back in local space
            // and rounded to whole units; z becomes the PopupManager's local z plus 100.
            base.transform.position = uiCamera.ScreenToWorldPoint(this._position);
            this._position = base.transform.localPosition;
            this._position.x = Mathf.Round(this._position.x);
            this._position.y = Mathf.Round(this._position.y);
			this._position.z = PopupManager.instance.transform.localPosition.z + 100f;

            float x = this._position.x;
            float y = this._position.y;
            float w = this._size.x;
            float h = this._size.y;
            float halfW = this._size.x / 2f;
            float halfH = this._size.y / 2f;

            // Local coordinates are centred, so edges lie at plus or minus half the JGUI width and
            // height. The pivot names the box corner put at the pointer, e.g. TOP_LEFT moves the
            // centre right and down by half the box. A box that would cross an edge is pushed back
            // flush with it. E.g. width 1000, x 400, box 300 wide: 700 > 500, so the centre
            // becomes 350 and the box spans 200 to 500.
            switch (pivot)
            {
                case TooltipPivot.TOP_LEFT:

                    if ((x + w) > (JGUI.instance.width / 2f))
                        this._position.x = (JGUI.instance.width / 2f) - halfW;
                    else
                        this._position.x += halfW;

                    if ((y - h) < -(JGUI.instance.height / 2f))
                        this._position.y = -(JGUI.instance.height / 2f) + halfH;
                    else
                        this._position.y -= halfH;

                    break;

                case TooltipPivot.TOP_RIGHT:

                    if ((x - w) < -(JGUI.instance.width / 2f))
                        this._position.x = -(JGUI.instance.width / 2f) + halfW;
                    else
                        this._position.x -= halfW;

                    if ((y - h) < -(JGUI.instance.height / 2f))
                        this._position.y = -(JGUI.instance.height / 2f) + halfH;
                    else
                        this._position.y -= halfH;

                    break;

                case TooltipPivot.BOTTOM_LEFT:

                    if ((x + w) > (JGUI.instance.width / 2f))
                        this._position.x = (JGUI.instance.width / 2f) - halfW;
                    else
                        this._position.x += halfW;

                    if ((y + h) > (JGUI.instance.height / 2f))
                        this._position.y = (JGUI.instance.height / 2f) - halfH;
                    else
                        this._position.y += halfH;

                    break;

                case TooltipPivot.BOTTOM_RIGHT:

                    if ((x - w) < -(JGUI.instance.width / 2f))
                        this._position.x = -(JGUI.instance.width / 2f) + halfW;
                    else
                        this._position.x -= halfW;

                    if ((y + h) > (JGUI.instance.height / 2f))
                        this._position.y = (JGUI.instance.height / 2f) - halfH;
                    else
                        this._position.y += halfH;

                    break;

                // Centres the box on the pointer and shifts it only when a side would leave the
                // screen.
                case TooltipPivot.NO_PIVOT:

                    if ((x - halfW) < -(JGUI.instance.width / 2f))
                        this._position.x = -(JGUI.instance.width / 2f) + halfW;
                    else if ((x + halfW) > (JGUI.instance.width / 2f))
                        this._position.x = (JGUI.instance.width / 2f) - halfW;

                    if ((y - halfH) < -(JGUI.instance.height / 2f))
                        this._position.y = -(JGUI.instance.height / 2f) + halfH;
                    else if ((y + halfH) > (JGUI.instance.height / 2f))
                        this._position.y = (JGUI.instance.height / 2f) - halfH;

                    break;
            }

            base.transform.localPosition = this._position;
        }
    }

    private void SetAlpha(float val)
    {
        // Alpha 0 deactivates the whole object and any other value reactivates it, so a fully
        // hidden tooltip is inactive.
        if (val == 0f)
        {
            if (base.gameObject.activeSelf)
                base.gameObject.SetActive(false);
        }
        else
        {
            if (!base.gameObject.activeSelf)
                base.gameObject.SetActive(true);
        }

        for (int i = 0, imax = this._widgets.Length; i < imax; ++i)
        {
            UIWidget w = this._widgets[i];
            Color c = w.color;
            c.a = val;
            w.color = c;
        }
    }

    ///////////////////////////////////////////////////////////////////////
    //// Unity Methods                                                   //
    ///////////////////////////////////////////////////////////////////////
    void Awake()
    {
        // Until this runs instance is null, and ShowTooltip does nothing.
        instance = this;
    }

    private void OnDestroy()
    {
        this._touchCollider = null;
        this._widgets = null;
        instance = null;
    }

    private void Start()
    {
        // Caches widgets and collider, then hides the tooltip with a zero-size collider and alpha
        // 0, which also deactivates the object.
        this._widgets = GetComponentsInChildren<UIWidget>();
        this._touchCollider = GetComponent<BoxCollider>();
        this._position = base.transform.localPosition;
        this._size = base.transform.localScale;
        this._current = 0f;
        this._target = 0f;
        this._timer = 0f;
        this._show = false;

        this._touchCollider.size = Vector3.zero;
        SetAlpha(0f);
    }

    private void Update()
    {
        if (this._current != this._target)
        {
            // Each frame closes a deltaTime x 10 share of the gap, about one sixth at 60 fps, and
            // snaps within 0.001. Squaring for alpha makes 0.5 show as 0.25, so the fade starts
            // slowly.
            this._current = Mathf.Lerp(this._current, this._target, Time.deltaTime * 10f);

            if (Mathf.Abs(this._current - this._target) < 0.001f)
            {
                this._current = this._target;

                this._show = true;
            }

            SetAlpha(this._current * this._current);
        }

        if (this._show)
        {
            // Counts scaled game seconds. Past turnOffTime every field is reset, and the tooltip
            // is moved to the local origin and hidden.
            this._timer += 1.0f * Time.deltaTime;

            if (this._timer > this.turnOffTime)
            {
                this._show = false;
                this._timer = 0f;
                this._current = 0f;
                this._target = 0f;

                this._touchCollider.size = Vector3.zero;
                base.transform.localPosition = Vector3.zero;

                SetAlpha(0f);
            }
        }
    }

    /// <summary>
    /// Dismisses a shown tooltip, recognised by its nonzero collider, and returns true; returns
    /// false when nothing was shown.
    /// </summary>
    public bool OnClickAnywhere()
    {
        if (null != this._touchCollider && this._touchCollider.size != Vector3.zero)
        {
            base.transform.localPosition = Vector3.zero;
            this._touchCollider.size = Vector3.zero;
            this._show = false;
            this._timer = 0f;
            this._current = 0f;
            this._target = 0f;
            SetAlpha(0f);

            return true;
        }

        return false;
    }
}
