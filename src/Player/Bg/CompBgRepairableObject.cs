/*
 * Handles a building's repair progress bar and its finish effects. The constructor starts the bar
 * if a repair is already running, CancelRepair removes the bar, and FinishRepairNow removes it
 * and, in build, guild and guild fort modes only, plays the completion effects and sound. A guild
 * hall that finishes repair also refreshes the guild icon on the build HUD.
 */
namespace Player.Bg
{
    using RenriVo.GUI;
    using Player.Common.Interface;
    using Player.Bg.Interface;
    using RenriVo.Controller;
    using UnityEngine;
    using RenriVo.Base;
    using J = RenriVo.AssistantSystem.J;


    public class CompBgRepairableObject : ICompBgRepairable
    {
        BgObject _bgObject;
        IBgRepairable _bgRepairable;

        public CompBgRepairableObject( BgObject bgObject )
        {
            _bgObject = bgObject;
            _bgRepairable = bgObject as IBgRepairable;

            // A building that isn't IBgRepairable is accepted here; only a repair that is already
            // running makes the constructor call Repair.
            if (_bgRepairable != null && _bgRepairable.isBeingRepaired)
            {
                Repair();
            }
        }

        public void Repair()
        {
            UIProgressInfo hpbar = NguiController.instance.CreateUIProgressBar(UIProgressInfo.ProgressType.REPAIR, _bgObject, string.Empty);
            // The bar is hidden only for an IDestructible building whose progressHP is anything
            // other than 1.
            if (hpbar != null && _bgObject is IDestructible && (_bgObject as IDestructible).progressHP != 1f)
            {
                hpbar.Hide(true);
            }
        }

        public void CancelRepair()
        {
            NguiController.instance.RemoveProgressBar(UIProgressInfo.ProgressType.REPAIR, _bgObject.id );
            
        }

        public void FinishRepairNow()
        {
            NguiController.instance.RemoveProgressBar( UIProgressInfo.ProgressType.REPAIR, _bgObject.id );

            // Effects and sound play only in the base-editing modes; in any other mode, finishing
            // just removes the bar.
            if (RenriVo.Controller.Main.instance.gameMode == Main.GameModeType.BUILD || RenriVo.Controller.Main.instance.gameMode == Main.GameModeType.GUILD || RenriVo.Controller.Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
            {
                J.JEffect.instance.Play("Bg_Spawn", _bgObject.compBgObject.centerPoint, Quaternion.identity, Vector3.one);
                J.JEffect.instance.Play("Bg_SpawnLight", _bgObject.compBgObject.centerPoint, Quaternion.identity, Vector3.one);
                J.JEffect.instance.Play("Bg_DropRing", _bgObject.compBgObject.centerPoint + RenriVo.Controller.SubController.QuarterMapSubController.QUATER_CAMERA_POS, Quaternion.identity, Vector3.one);
            
                if (Settings.instance.sound)
                {
                    AudioController.Play("BgUpgrade");
                }

				// Only a guild hall triggers the HUD refresh, and that refresh requires buildHud
				// to carry a BuildHud component.
				BgGuildHall tmpData = _bgObject as BgGuildHall;
				if(tmpData != null)
				{
					NguiController.instance.buildHud.GetComponent<RenriVo.GUI.Hud.BuildHud>().SetGuildIcon();
				}
            }
        }
    }
}
