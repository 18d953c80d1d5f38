// The engine's part of the tutorial: the tutorial scene's prefab (one child a step that TutorialControlTable lists, each with
// its TutorialConfiguration and the program's TutorialAction the step waits for), the guide arrows' prefabs, and the
// tutorial references the Main prefab's TutorialController holds. Art stays blank: each step shows its label
// (TutorialLabelTable) and picture (TutorialTextureTable), and the dialog steps a Next button.
//
// The steps: the intro (its Next), the attack mission M1001 started, the attack (troops deployed until the battle's end and
// the way home to build mode), the village (its Next) and the town hall to select; then the program asks the nickname and
// ends the tutorial. The village and town hall steps are the checkpoints a relaunch resumes at, on the shipped preset.
using System.Collections.Generic;
using Player.Tutorial;
using RenriVo.Controller.MainController;
using UnityEngine;

namespace Start
{
    public static class TutorialPrefab
    {
        const string ScenePath = "GUIPrefabs/Tutorial/TutorialScene";
        const string ArrowPath = "GUIPrefabs/Tutorial/GuideArrow";
        const string StepPath = "Hud/TutorialScene/";

        // Hands the tutorial scene and the arrows to Resources (StartScene.Register calls it once).
        public static void Register()
        {
            Resources.AddAsset(ScenePath, EngineLoop.MakeAsset(MakeScene));
            foreach (string arrow in new[] { "Up", "Down", "Left" })
                Resources.AddAsset(ArrowPath + arrow, EngineLoop.MakeAsset(() => MakeArrow(arrow)));
        }

        // The Main prefab's tutorial references.
        public static void SetReferences(TutorialController tutorial)
        {
            tutorial.tutorialScenePrefab = ScenePath;
            tutorial.tutorialUpArrowPrefab = ArrowPath + "Up";
            tutorial.tutorialDownArrowPrefab = ArrowPath + "Down";
            tutorial.tutorialLeftArrwPrefab = ArrowPath + "Left";
            tutorial.initialPresetPath = "Presets/Tutorial/NewVillage";
            tutorial.tutorialNameForPreset1 = "Step04_Village";
            tutorial.presetPath1 = "Presets/Tutorial/Village";
            tutorial.tutorialNameForPreset2 = "Step05_SelectTownHall";
            tutorial.presetPath2 = "Presets/Tutorial/Village";
        }

        static GameObject MakeScene()
        {
            GameObject scene = new GameObject("TutorialScene");
            scene.AddComponent<UIPanel>();

            GameObject intro = Dialog(scene, "Step01_Intro");
            intro.AddComponent<TutorialActionOnPressButton>().staticButtonPath = StepPath + "Step01_Intro/Next";

            Step(scene, "Step02_Mission").AddComponent<TutorialActionActivateMission>().missionTableId = "M1001";

            GameObject attack = Step(scene, "Step03_Attack");
            attack.GetComponent<TutorialConfiguration>().targetTexture = Child(attack, "Picture").AddComponent<UITexture>();
            Child(attack, "DeployGuide");
            TutorialActionOnDeployTroopAndEnterBuildMode deploy = attack.AddComponent<TutorialActionOnDeployTroopAndEnterBuildMode>();
            deploy.deployCount = 5;
            deploy.troopDeployButtonPath = "Hud/AttackHud/deploybuttonsUiGrid";
            deploy.troopDeployGuidePath = StepPath + "Step03_Attack/DeployGuide";
            deploy.skillGuideEffect = Child(attack, "SkillGuide");

            GameObject village = Dialog(scene, "Step04_Village");
            village.AddComponent<TutorialActionOnPressButton>().staticButtonPath = StepPath + "Step04_Village/Next";

            GameObject townHall = Step(scene, "Step05_SelectTownHall");
            townHall.GetComponent<TutorialConfiguration>().targetTexture = Child(townHall, "Picture").AddComponent<UITexture>();
            townHall.AddComponent<TutorialActionOnSelectBg>().bgType = "TOWNHALL";
            return scene;
        }

        // A step: its configuration with empty path lists and its label (TutorialLabelTable), the map's touch, scroll and
        // zoom left to the player.
        static GameObject Step(GameObject scene, string name)
        {
            GameObject step = Child(scene, name);
            TutorialConfiguration config = step.AddComponent<TutorialConfiguration>();
            config.targetLabel = Child(step, "Label").AddComponent<UILabel>();
            config.staticGuiToDeactivatePath = new List<string>();
            config.dynamicGuiPathToDeactivate = new List<string>();
            config.staticGuiButtonToDisableTouchPath = new List<string>();
            config.dynamicGuiButtonPathToDisableTouch = new List<string>();
            config.enableScroll = true;
            config.enableZoom = true;
            return step;
        }

        // A step that shows its picture over the map and waits for its Next button.
        static GameObject Dialog(GameObject scene, string name)
        {
            GameObject step = Step(scene, name);
            TutorialConfiguration config = step.GetComponent<TutorialConfiguration>();
            config.disable3DTouch = true;
            config.targetTexture = Child(step, "Picture").AddComponent<UITexture>();
            Child(step, "Next").AddComponent<UIButtonMessage>();
            return step;
        }

        // A guide arrow: its background and the label that tells what to do.
        static GameObject MakeArrow(string direction)
        {
            GameObject arrow = new GameObject("GuideArrow" + direction);
            Child(arrow, "backbase").AddComponent<MeshRenderer>();
            Child(arrow, "Label").AddComponent<UILabel>();
            return arrow;
        }

        static GameObject Child(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }
    }
}
