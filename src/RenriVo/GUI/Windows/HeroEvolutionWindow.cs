/*
 * Adds an evolution check to the hero combine window. Init looks up the hero that the selected
 * hero evolves into and shows that hero's emblem info. isEvolution keeps the base check and adds
 * an emblem requirement: for each emblem type in the target's combine table, the player's count
 * must reach the required count. The first shortfall queues a popup that offers the emblem shop
 * and then returns false.
 */
using Beebyte.Obfuscator;
using RenriVo;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Components.ListComponent;
using RenriVo.GUI.Components.ListComponentUtility;
using RenriVo.GUI.Popup;
using LocalizationSystem;
using Player;
using Player.Hero;
using Player.Skill;
using System.Text;
using UnityEngine;

namespace RenriVo.GUI.Windows
{
    public class HeroEvolutionWindow : HeroCombineWindow
    {
        /// <summary>
        /// Optional. When it is null, Init skips the target lookup, _evolutionHeroProductTable
        /// stays null, and isEvolution always returns false.
        /// </summary>
        public HeroEvolutionEmblemInfo heroEvolutionEmblemInfo;

        HeroProductTable _evolutionHeroProductTable;

        public override void Init (object windowInitArg)
        {
            base.Init (windowInitArg);

            if (heroEvolutionEmblemInfo != null) {
                // Relies on _selectedHero having been set by base.Init, which is why the base call
                // comes first.
                _evolutionHeroProductTable = HeroTable.instance.GetEvolveHeroProductTable (_selectedHero.heroProductTable.heroType);

                if (_evolutionHeroProductTable == null) {
                    return;
                }

                heroEvolutionEmblemInfo.Init (_evolutionHeroProductTable.heroType);
            }
        }

        protected override bool isEvolution ()
        {
            // Without an evolution target, the method returns false without running the base
            // check.
            if (_evolutionHeroProductTable == null)
                return false;

            if (base.isEvolution ()) {

                // The combine table is looked up by the target hero's type, not the current
                // hero's.
                HeroCombineTable heroCombineTable = HeroTable.instance.GetHeroCombineTable (_evolutionHeroProductTable.heroType);

                if (heroCombineTable == null) {
                    return false;
                }

                int emblemCount = 0;
                int emblemNeedCount = 0;

                PlayerData playerData = Main.instance.myPlayerDataManager.playerData;

                EmblemTable emblemTable = null;
                // The type and count lists are read in parallel by index. For example, types [A,
                // B] with counts [3, 1] and only 2 of A owned opens the popup on A.
                for (int i = 0; i < heroCombineTable.materialEmblemTypeList.Count; i++) {
                    emblemTable = HeroTable.instance.GetEmblemTable (heroCombineTable.materialEmblemTypeList [i]);
                    emblemCount = playerData.inventoryData.GetEmblemCount (emblemTable.id);
                    emblemNeedCount = heroCombineTable.materialEmblemCountList [i];

                    if (emblemCount < emblemNeedCount) {
                        TwoButtonPopup.InitArguments popupInit = new TwoButtonPopup.InitArguments ();
                        popupInit.titleText = LocalizationTable.instance.GetString (LocalizationType.Popup_InsufficientEmblem);
                        popupInit.descText = LocalizationTable.instance.GetString (LocalizationType.Combine_InsufficientEmblem);
                        popupInit.resourceType = BasePopup.ResourceType.NONE;

                        popupInit.firstButtonText = LocalizationTable.instance.GetString (LocalizationType.Popup_Confirm);
                        // Confirm closes the popup, pushes the shop window and opens its emblem
                        // section.
                        popupInit.firstButtonClickHandler = delegate(object arg) {
                            PopupManager.instance.Dequeue ();

                            WindowManager.instance.PushWindow<ShopWindow> (null, true);

                            WindowManager.instance.GetWindow<ShopWindow> ().OpenEmblemShop ();
                        };
                        popupInit.firstButtonArg = null;

                        popupInit.secondButtonText = LocalizationTable.instance.GetString (LocalizationType.Popup_Cancel);
                        popupInit.secondButtonClickHandler = delegate(object arg) {
                            PopupManager.instance.Dequeue ();
                        };
                        popupInit.secondButtonArg = null;
                        popupInit.dontApplyTargetFrame = true;

                        PopupManager.instance.Enqueue<TwoButtonPopup> (popupInit, BasePopup.PopupType.NORMAL);

                        // Stops at the first missing emblem, so at most one popup is queued per
                        // call.
                        return false;
                    }
                }

                // Reached only when every listed emblem count is met.
                return true;
            }

            return false;
        }
    }
}
