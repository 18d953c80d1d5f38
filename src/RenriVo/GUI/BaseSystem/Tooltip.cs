/*
 * Drives one shared tooltip through the static instance. ShowTooltip activates it and sets its
 * text; SetText sizes the background around the label and places it at the mouse, clamped inside
 * the JGUI area according to the pivot. Update fades the alpha in, and once it is fully shown
 * counts up to turnOffTime and then hides it. A full-screen touch collider is enlarged while the
 * tooltip is open and zeroed when closed. OnClickAnywhere uses that size to tell whether to hide
 * early. Start fetches the collider and widgets, so it must run before SetText or SetAlpha.
 */
using Beebyte.Obfuscator;
using RenriVo.AssistantSystem.J;
using UnityEngine;

namespace RenriVo.GUI.BaseSystem
{
    public class Tooltip : MonoBehaviour
    {
        /// <summary>
        /// Names the tooltip corner placed at the mouse; NO_PIVOT centers the tooltip on it.
        /// </summary>
        public enum TooltipPivot
        {
            TOP_LEFT,
            TOP_RIGHT,
            BOTTOM_LEFT,
            BOTTOM_RIGHT,
            NO_PIVOT
        }

        public UILabel textLabel;
        public UISprite background;
        /// <summary>
        /// Seconds the tooltip stays up after the fade-in finishes.
        /// </summary>
        public float turnOffTime;

        /// <summary>
        /// Holds the mouse screen point first, then the tooltip's local position.
        /// </summary>
        private Vector3 _position;
        private Vector3 _size;

        /// <summary>
        /// Becomes true only when the fade-in reaches its target, and it gates the countdown timer.
        /// </summary>
        private bool _show = false;
        private float _timer = 0f;

        /// <summary>
        /// The fade goes from _current toward _target; the alpha applied is _current squared.
        /// </summary>
        private float _target = 0f;
        private float _current = 0f;

        private UIWidget[] _widgets;

        private Animator _animator;
        private BoxCollider _touchCollider;

        /// <summary>
        /// Set in Awake and cleared in OnDestroy, so the last tooltip to wake is the one used.
        /// </summary>
        public static Tooltip instance { get; private set; }

        public Camera uiCamera
        {
            get { return UICamera.currentCamera; }
        }

        /// <summary>
        /// Does nothing without an instance; activating first lets Update run for the fade.
        /// </summary>
        public static void ShowTooltip(string text, TooltipPivot pivot = TooltipPivot.NO_PIVOT)
        {
            if(instance != null)
            {
                instance.gameObject.SetActive(true);
                instance.SetText(text, pivot);
            }
        }

        private void SetText(string text, TooltipPivot pivot)
        {
            // Null or empty text changes no state here, although ShowTooltip has already activated
            // the object.
            if(textLabel != null && !string.IsNullOrEmpty(text))
            {
                // A target of 1 starts the fade-in, and the reset timer restarts the display time.
                _target = 1.0f;
                _timer = 0f;
                textLabel.text = text;
                _position = Input.mousePosition;

                // Twice the JGUI size covers the whole UI, so any click hits it; a nonzero size
                // marks the tooltip as open.
                _touchCollider.size = new Vector3(JGUI.instance.width * 2, JGUI.instance.height * 2, 1);
                _touchCollider.center = Vector3.zero;

                if(background != null)
                {
                    // 배경 리사이즈
                    Transform textLabelTransform = textLabel.transform;
                    Vector3 localTextPosition = textLabelTransform.localPosition;
                    Vector3 localTextScale = textLabelTransform.localScale;

                    // Label size times its local scale gives the text size in parent units.
                    _size = (Vector3)textLabel.relativeSize;

                    _size.x = _size.x * localTextScale.x;
                    _size.y = _size.y * localTextScale.y;

                    // Example: text 100 wide, borders 8 and 8, label x 12 and scale x 20 give
                    // 100+8+8+(12-8)*2+40 = 164.
                    _size.x = _size.x + background.border.x + background.border.z +
                              (localTextPosition.x - background.border.x) * 2 + localTextScale.x * 2;

                    // Uses the negated label y, since the label sits below the background's top.
                    _size.y = _size.y + background.border.y + background.border.w +
                              (-localTextPosition.y - background.border.y) * 2 + localTextScale.y * 2;

                    _size.z = 1;

                    UISprite backgroundSprite = GetComponentInChildren<UISprite>();

                    // Returning here also skips the positioning below.
                    if (backgroundSprite == null) return;

                    UIAtlas.Sprite spriteAtlas = backgroundSprite.GetAtlasSprite();

                    // Keeps the background at least as tall as the sprite without its top and
                    // bottom padding.
                    float height = spriteAtlas.outer.height - spriteAtlas.paddingTop - spriteAtlas.paddingBottom;

                    if (_size.y < height)
                        _size.y = height;
                    
                    background.transform.localScale = _size;
                }

                if(uiCamera != null)
                {   
                    // The mouse point goes through the UI camera to world space and is read back
                    // as a local position. It is rounded to whole units, and z is placed 100
                    // beyond the popup manager's depth.
                    transform.position = uiCamera.ScreenToWorldPoint(_position);
                    _position = transform.localPosition;
                    _position.x = Mathf.Round(_position.x);
                    _position.y = Mathf.Round(_position.y);
                    _position.z = PopupManager.instance.transform.localPosition.z + 100f;

                    // The position is treated as the tooltip center, and the bounds are ±half of
                    // JGUI's width and height.
                    float x = _position.x;
                    float y = _position.y;
                    float width = _size.x;
                    float height = _size.y;
                    float halfWidth = _size.x/2f;
                    float halfHeight = _size.y/2f;

                    switch(pivot)
                    {
                        // The tooltip extends right and down; with half width 640, x 600 and width
                        // 100, 700 > 640, so x becomes 590, flush with the edge.
                        case TooltipPivot.TOP_LEFT:
                            if(x+width > JGUI.instance.width/2f)
                                _position.x = JGUI.instance.width/2f-halfWidth;
                            else
                                _position.x+=halfWidth;

                            if(y-height < -JGUI.instance.height/2f)
                                _position.y = -JGUI.instance.height/2f+halfHeight;
                            else
                                _position.y-=halfHeight;
                            break;
                        // Extends left and down, clamping to the left and bottom edges.
                        case TooltipPivot.TOP_RIGHT:
                            if(x-width < -JGUI.instance.width/2f)
                                _position.x = -JGUI.instance.width/2f+halfWidth;
                            else
                                _position.x-=halfWidth;

                            if(y-height < -JGUI.instance.height/2f)
                                _position.y = -JGUI.instance.height/2f+halfHeight;
                            else
                                _position.y-=halfHeight;
                            break;
                        // Extends right and up, clamping to the right and top edges.
                        case TooltipPivot.BOTTOM_LEFT:
                            if(x+width > JGUI.instance.width/2f)
                                _position.x = JGUI.instance.width/2f-halfWidth;
                            else
                                _position.x+=halfWidth;

                            if(y+height > JGUI.instance.height/2f)
                                _position.y = JGUI.instance.height/2f-halfHeight;
                            else
                                _position.y+=halfHeight;
                            break;
                        // Extends left and up, clamping to the left and top edges.
                        case TooltipPivot.BOTTOM_RIGHT:
                            if(x-width < -JGUI.instance.width/2f)
                                _position.x = -JGUI.instance.width/2f+halfWidth;
                            else
                                _position.x-=halfWidth;

                            if(y+height > JGUI.instance.height/2f)
                                _position.y = JGUI.instance.height/2f-halfHeight;
                            else
                                _position.y+=halfHeight;
                            break;
                        case TooltipPivot.NO_PIVOT:
                            // The center moves only when half the size crosses an edge.
                            if(x-halfWidth < -JGUI.instance.width/2f)
                                _position.x = -JGUI.instance.width/2f+halfWidth;
                            else if(x+halfWidth > JGUI.instance.width/2f)
                                _position.x = JGUI.instance.width/2f-halfWidth;

                            if(y-halfHeight < -JGUI.instance.height/2f)
                                _position.y = -JGUI.instance.height/2f+halfHeight;
                            else if(y+halfHeight > JGUI.instance.height/2f)
                                _position.y = JGUI.instance.height/2f-halfHeight;
                            break;
                    }

                    transform.localPosition = _position;
                }
            }
        }

        private void SetAlpha(float val)
        {
            // Zero deactivates the object, which stops Update until ShowTooltip activates it
            // again.
            if(val == 0f)
            {   
                if(gameObject.activeSelf)
                    gameObject.SetActive(false);
            }
            else if(!gameObject.activeSelf)
                gameObject.SetActive(true);

            // Applies the alpha to every child widget cached in Start.
            for (int i = 0, count = _widgets.Length; i < count; ++i)
            {
                UIWidget w = _widgets[i];
                Color c = w.color;
                c.a = val;
                w.color = c;
            }
        }

        private void Awake()
        {
            instance = this;
        }

        void OnDestroy()
        {
            _touchCollider = null;
            _widgets = null;
            instance = null;
        }

        private void Start()
        {
            // Caches the widgets once, so widgets added later do not fade.
            _widgets = GetComponentsInChildren<UIWidget>();
            _touchCollider = GetComponent<BoxCollider>();

            _position = transform.localPosition;
            _size = transform.localScale;

            _current = 0f;
            _target = 0f;
            _timer = 0f;

            _show = false;
            // A zero collider marks the tooltip closed before anything is shown.
            _touchCollider.size = Vector3.zero;
            SetAlpha(0);
        }

        private void Update()
        {
            if(_current != _target)
            {
                // With t = deltaTime*10, at 60 fps about a sixth of the remaining gap closes each
                // frame; it snaps to the target within 0.001.
                _current = Mathf.Lerp(_current, _target, Time.deltaTime * 10f);

                if(Mathf.Abs(_current - _target) < 0.001f)
                {
                    _current = _target;
                    _show = true;
                }

                // Squaring slows the start: _current 0.5 gives alpha 0.25.
                SetAlpha(_current*_current);
            }

            if(_show)
            {
                _timer += 1f * Time.deltaTime;

                // When time is up, all fade state is reset, the collider is zeroed and the object
                // is deactivated through SetAlpha.
                if(_timer > turnOffTime)
                {
                    _show = false;
                    _timer = 0f;
                    _current = 0f;
                    _target = 0f;
                    _touchCollider.size = Vector3.zero;
                    transform.localPosition = Vector3.zero;

                    SetAlpha(0f);
                }
            }
        }

        [SkipRename]
        public bool OnClickAnywhere()
        {
            // Hides the tooltip and returns true only while the collider is enlarged; a closed
            // tooltip returns false unchanged.
            if(_touchCollider != null && _touchCollider.size != Vector3.zero)
            {
                transform.localPosition = Vector3.zero;
                _touchCollider.size = Vector3.zero;
                _show = false;
                _timer = 0f;
                _current = 0f;
                _target = 0f;
                SetAlpha(0f);

                return true;
            }
            return false;
        }
    }
}
