/*
 * Abstract base for a button holding a UIImageButton, which subclasses show or hide through
 * Activate. TryActionType names four action kinds.
 */
using Beebyte.Obfuscator;
using UnityEngine;

namespace RenriVo.GUI.Components.TryActionOnBg
{
    public abstract class BaseTryActionOnBgButton : MonoBehaviour
    {
        [SkipAttribute]
        public enum TryActionType
        {
            BUILD,
            CANCEL,
            ROTATE,
            REMOVE
        }

        public UIImageButton uiImageButton;

        protected bool _prevActiveState;

        public abstract void Activate(bool isActivated, bool force = false);
    }
}
