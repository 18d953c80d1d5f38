/*
 * Photo studio whose touch action, set in Init, plays a sound if enabled and puts the studio into
 * move mode through the build controller, but only in build mode. Its UpdateInformationUi always
 * requests the touch button and skips the base checks on HP and upgrade.
 */
using RenriVo.AssistantSystem.J;
using RenriVo.Controller;
using Player.Bg.Interface;
using UnityEngine;

namespace Player.Bg
{
    public sealed class CompBgPhotoStudio : CompBgExternalObject
    {
        private BgPhotoStudio _bgPhotoStudio;

        public override void Init(BgObject bgObject)
        {
            _bgPhotoStudio = bgObject as BgPhotoStudio;
            base.Init(bgObject);

            OnTouchAction = ScreenShot;
        }

        public void ScreenShot()
        {
            if (Main.instance.gameMode == Main.GameModeType.BUILD)
            {
                if (RenriVo.Base.Settings.instance.sound) AudioController.Play("BgUpgrade");

                Main.instance.buildController.EnterMoveMode(_bgPhotoStudio);
            }
        }

        protected override bool UpdateInformationUi()
        {
            // UpdateMono calls this only in build mode, so outside build mode the type still
            // resets to NONE.
            infoUiType = InfoUiType.TOUCH_ACITON_BUTTON;
            return true;
        }

        protected override void OnDestroy()
        {
            _bgPhotoStudio = null;
            base.OnDestroy();
        }
    }
}
