/*
 * Wraps a touchable button. When Process runs, it disables its collider and calls every handler
 * added through AddTouchActionHandler. SetBackgroundState picks the behaviour: with the background
 * in its red state, Process also plays the animator's "full" trigger and re-enables the collider
 * after a delay read from ConfigDataTable. SetForegroundSprite and Activate adjust the icon and
 * the visibility.
 */
using Beebyte.Obfuscator;
using UnityEngine;

namespace RenriVo.GUI.Components
{
    public class TouchActionButton : MonoBehaviour
    {
        public delegate void TouchActionDelegate();
        event TouchActionDelegate TouchActionHandler;

        public UIImageButton background;
        public UISprite foreground1;

        Animator _animator;
        BoxCollider _boxCollider;
        string _origBackgroundSpriteName;
        bool _enable;

        void Awake()
        {
            _animator = GetComponent<Animator>();
            _boxCollider = GetComponent<BoxCollider>();
        }

        public void AddTouchActionHandler(TouchActionDelegate touchActionDelegate)
        {
            // Removing first keeps a delegate from being subscribed twice, so repeated calls still
            // run it once per touch.
            TouchActionHandler -= touchActionDelegate;
            TouchActionHandler += touchActionDelegate;
        }

        [SkipRename]
        protected void Process()
        {
            // Invoke looks ShowTouchAction up by its name string, so that method must keep this
            // exact name.
            if (!_enable)
            {
                _animator.SetTrigger("full");
                Invoke("ShowTouchAction", Base.ConfigDataTable.instance.showTouchActionButtonTime);
            }

            // The collider goes off on every touch. In this class, only ShowTouchAction, or an
            // Activate call that changes the active state, turns it back on.
            if (_boxCollider != null)
            {
                _boxCollider.enabled = false;
            }

            if (TouchActionHandler != null)
            {
                TouchActionHandler();
            }
        }

        [SkipRename]
        void ShowTouchAction()
        {
            _animator.SetTrigger("Default");

            if (_boxCollider != null)
            {
                _boxCollider.enabled = true;
            }
        }

        public void SetForegroundSprite(string spriteName, float scaleWidth = 0.6f, float scaleHeight = 0.6f)
        {
            if (!foreground1.gameObject.activeSelf)
            {
                foreground1.gameObject.SetActive(true);
            }

            // Rescaling runs only when the name changes. The scale is the atlas sprite's outer
            // size times the factors, so a 100x80 sprite with the defaults gives 60x48.
            if (foreground1.spriteName != spriteName)
            {
                foreground1.spriteName = spriteName;
                var rect = foreground1.atlas.GetSprite(spriteName).outer;
                foreground1.transform.localScale = new Vector3(rect.width * scaleWidth, rect.height * scaleHeight, 1f);
            }
        }

        public void SetBackgroundState(bool enable)
        {
            _enable = enable;

            // The first sprite name seen is kept as the base, and later calls derive from it. A
            // base "Btn" becomes "BtnRed" when disabled and "Btn" again when enabled.
            if (string.IsNullOrEmpty(_origBackgroundSpriteName))
            {
                _origBackgroundSpriteName = background.target.spriteName;
            }

            string backgroundSpriteName = _origBackgroundSpriteName;
            if (!enable)
            {
                backgroundSpriteName += "Red";
            }

            if (background.normalSprite != backgroundSpriteName)
            {
                // All five sprite states get the same name, so hover or press cannot switch the
                // look back.
                background.target.spriteName = background.disabledSprite = background.hoverSprite = background.pressedSprite = background.normalSprite = backgroundSpriteName;
            }
        }

        public void Activate(bool active = true)
        {
            // When the object already has the requested state, nothing happens, and the collider
            // is not touched either.
            if (gameObject != null && gameObject.activeSelf != active)
            {
                gameObject.SetActive(active);
                if (_boxCollider != null)
                {
                    _boxCollider.enabled = active;
                }
            }
        }
    }
}
