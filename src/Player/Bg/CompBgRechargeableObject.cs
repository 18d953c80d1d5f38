/*
 * Plays a building's recharge feedback: spawn, light and drop-ring effects at its center point
 * and, when sound is enabled, the upgrade sound.
 */
namespace Player.Bg
{
    using Player.Common.Interface;
    using Player.Bg.Interface;
    using UnityEngine;
    using RenriVo.Base;
    using J = RenriVo.AssistantSystem.J;
    using RenriVo.GUI;


    public class CompBgRechargeableObject : ICompBgRechargeable
    {
        BgObject _bgObject;
        IBgRechargeable _bgRechargeable;


        public CompBgRechargeableObject( BgObject bgObject )
        {
            _bgObject = bgObject;
            _bgRechargeable = bgObject as IBgRechargeable;
        }


        public void Recharge()
        {
            J.JEffect.instance.Play("Bg_Spawn", _bgObject.compBgObject.centerPoint, Quaternion.identity, Vector3.one);
            J.JEffect.instance.Play("Bg_SpawnLight", _bgObject.compBgObject.centerPoint, Quaternion.identity, Vector3.one);
            // Only the drop ring is shifted by the quarter-view camera offset; the two spawn
            // effects sit on the center point itself.
            J.JEffect.instance.Play("Bg_DropRing", _bgObject.compBgObject.centerPoint + RenriVo.Controller.SubController.QuarterMapSubController.QUATER_CAMERA_POS, Quaternion.identity, Vector3.one);
            if (Settings.instance.sound)
            {
                AudioController.Play("BgUpgrade");
            }
        }

    }
}
