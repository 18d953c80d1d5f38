/*
 * Shows a tutorial-complete notice; both its close button and the back button simply dequeue it.
 */
using UnityEngine;
using RenriVo.GUI.BaseSystem;

namespace RenriVo.GUI.Popup
{
    /// <summary>
    /// 튜토리얼 완료 팝업
    /// </summary>
    [Beebyte.Obfuscator.Skip]
    public class GuideCompletePopup : BaseSystem.BasePopup
    {
        public GuideCompletePopup()
        {
        }

        public override void Init(object arg)
        {
            base.Init(arg);
        }

        public override void Close()
        {
            base.Close();
        }

        /// <summary>
        /// Back behaves like the close button and removes this popup through PopupManager.
        /// </summary>
        public override void BackButton()
        {
            PopupManager.instance.Dequeue();
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickCloseButton()
        {
            PopupManager.instance.Dequeue();
        }
    }
}
