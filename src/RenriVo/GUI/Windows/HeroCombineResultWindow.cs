/*
 * Plays out the result of a combine. Init builds display models for the target, material and
 * combined heroes, shows the first two and keeps the combined one hidden. It also records the
 * collection, achievement and tracking effects of the new hero. AnimationIntervalCallback later
 * swaps the originals for the combined model and reveals its grade and name. Close and
 * OnClickOkButton tear down the models made in Init, which are held in the three private fields
 * between these calls.
 */
using System;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using LocalizationSystem;
using Player;
using Player.Hero;
using UnityEngine;

namespace RenriVo.GUI.Windows
{
    public class HeroCombineResultWindow : BaseWindow
    {
        // From Unity.
        public GameObject animationDoneGo;

        public HeroGradeComponent heroGradeComponent;
        public UILabel heroNameLabel;

        public Transform combinedHeroModel;
        public Transform targetHeroModel;
        public Transform materialHeroModel;

        // Structs.
        public struct InitArgument
        {
            public HeroObject targetHeroObject;
            public HeroObject materialHeroObject;
            public HeroObject combinedHeroObject;
        }

        // Private members.
        private HeroObject _combinedHeroObject;
        private HeroObject _targetHeroObject;
        private HeroObject _materialHeroObject;

        // Public methods.
        public override void Init(object windowInitArg)
        {
            base.Init(windowInitArg);

            if ((windowInitArg is HeroCombineResultWindow.InitArgument) == false)
            {
                return;
            }

            InitArgument initArgs = (InitArgument)windowInitArg;
            HeroObject targetHeroObject = initArgs.targetHeroObject;
            HeroObject materialHeroObject = initArgs.materialHeroObject;
            HeroObject combinedHeroObject = initArgs.combinedHeroObject;

            // Each model is built under its own Transform from the hero's product table and id.
            // The argument heroes serve only as the source of that data.
            PlayerData playerData = Controller.Main.instance.myPlayerDataManager.playerData;

            _targetHeroObject = playerData.heroData.CreateUIHero(targetHeroModel.gameObject, targetHeroObject.heroProductTable, targetHeroObject.id);
            targetHeroModel.gameObject.SetActive(true);

            _materialHeroObject = playerData.heroData.CreateUIHero(materialHeroModel.gameObject, materialHeroObject.heroProductTable, materialHeroObject.id);
            materialHeroModel.gameObject.SetActive(true);

            _combinedHeroObject = playerData.heroData.CreateUIHero(combinedHeroModel.gameObject, combinedHeroObject.heroProductTable, combinedHeroObject.id);
            
            // Marks the combined hero's collection entry as having a reward available. A hero type
            // with no collection entry is skipped.
            if (playerData.heroData.heroCollectionObjects.ContainsKey(_combinedHeroObject.heroProductTable.heroType))
                playerData.heroData.heroCollectionObjects[_combinedHeroObject.heroProductTable.heroType].SetGetRewardState(HeroCollectionObject.CompensateState.Possible);
            
            // Each grade 7 result adds one to the "count_evolve7Grade" achievement.
            if (_combinedHeroObject.heroProductTable.grade == 7)
            {
                playerData.achievementData.AccumulateAchievementTargetCount("count_evolve7Grade", 1);

                // The evolve table is looked up from the target hero's type, not the combined one.
                // When it is null, the tracking call below is skipped.
                HeroProductTable orgMaterialHeroProductTable = HeroTable.instance.GetEvolveHeroProductTable(targetHeroObject.heroProductTable.heroType);
                if (orgMaterialHeroProductTable != null)
                {
                    int emblemFireCount = 0;
                    int emblemWisdomCount = 0;
                    int emblemGreedCount = 0;
                    int emblemGloryCount = 0;
                    int emblemAdventureCount = 0;

                    HeroCombineTable combineTable = HeroTable.instance.GetHeroCombineTable(orgMaterialHeroProductTable.heroType);
                    for (int i = 0; i < combineTable.materialEmblemTypeList.Count; i++)
                    {
                        EmblemTable emblemtable = HeroTable.instance.GetEmblemTable(combineTable.materialEmblemTypeList[i]);
                        int emblemCount = combineTable.materialEmblemCountList[i];
                        switch (emblemtable.type)
                        {
                            case EmblemTable.EmblemType.EMBLEM_GLORY:
                                emblemGloryCount = emblemCount;
                                break;
                            case EmblemTable.EmblemType.EMBLEM_FIRE:
                                emblemFireCount = emblemCount;
                                break;
                            case EmblemTable.EmblemType.EMBLEM_WISDOM:
                                emblemWisdomCount = emblemCount;
                                break;
                            case EmblemTable.EmblemType.EMBLEM_GREED:
                                emblemGreedCount = emblemCount;
                                break;
                            case EmblemTable.EmblemType.EMBLEM_ADVENTURE:
                                emblemAdventureCount = emblemCount;
                                break;
                        }
                    }

                    // Reports the combined hero's type together with the player's current level.
                    Manager.FiveRocksManager.instance.TrackGet7GradeHero(combinedHeroObject.heroProductTable.heroType, playerData.basicData.level);
                }
            }

            // Hides the finished-state objects, so only the target and material models show until
            // AnimationIntervalCallback runs.
            animationDoneGo.SetActive(false);
            combinedHeroModel.gameObject.SetActive(false);
            heroGradeComponent.gameObject.SetActive(false);

            if (Base.Settings.instance.sound)
            {
                AudioController.Play("HeroCombine");
            }
        }

        public override void Close()
        {
            base.Close();

            _combinedHeroObject.DestroyHeroGo();
            _targetHeroObject.DestroyHeroGo();
            _materialHeroObject.DestroyHeroGo();

            heroNameLabel.gameObject.SetActive(false);
        }

        // From Unity.
        [Beebyte.Obfuscator.SkipRename]
        public void OnClickOkButton()
        {
            // Only the combined model is destroyed here. The window is then popped by handing
            // PopWindow the runtime type of the HeroManageWindow instance that WindowManager
            // returns.
            _combinedHeroObject.DestroyHeroGo();

            HeroManageWindow window = WindowManager.instance.GetWindow<HeroManageWindow>();
            Type type = window.GetType();
            WindowManager.instance.PopWindow(type);
        }

        /// <summary>
        /// Switches the display from the two source heroes to the result. It shows the done
        /// objects, sets up the grade display and the name label from the combined hero, and hides
        /// the target and material models. It then shows the combined model and plays its UI
        /// action. It reads _combinedHeroObject, so it has to come after Init.
        /// </summary>
        [Beebyte.Obfuscator.SkipRename]
        private void AnimationIntervalCallback()
        {
            animationDoneGo.SetActive(true);

            heroGradeComponent.gameObject.SetActive(true);
            heroGradeComponent.Init(_combinedHeroObject.heroProductTable, true);

            heroNameLabel.gameObject.SetActive(true);
            // The label is hidden again in Close, so each opening starts with no name shown.
            heroNameLabel.text = string.Format("{0}", _combinedHeroObject.heroName);

            targetHeroModel.gameObject.SetActive(false);
            materialHeroModel.gameObject.SetActive(false);
            combinedHeroModel.gameObject.SetActive(true);
            _combinedHeroObject.compHeroObject.PlayAniUIAction();

        }
    }
}
