// The engine's part for what the village shows over its buildings: the build mode's effects prefab (at
// BuildController.jEffectResourcePath), the NguiHud scene's prefabs NguiController makes over buildings (touch action
// button, gold/nectar number, progress bar, a hero's level, a guild hall's guild and war marks) with their parents, the
// heroes' models, the HUD's atlas (blank sprites under the names the code reads), and the system popups the start path
// enqueues. Art stays blank.
using System.Collections.Generic;
using RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem.JTransform;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Popup;
using UnityEngine;

namespace Start
{
    public static partial class StartScene
    {
        public const string BuildEffectsPath = "Effect/JEffect_Build_Prefab";
        const string CollectGoldPath = "Effect/CollectGold";
        const string TouchActionButtonPath = "GUIPrefabs/Hud/TouchActionButton";
        const string GoldNectarNumberPath = "GUIPrefabs/Hud/UIGoldNectar";
        const string ProgressBarPath = "GUIPrefabs/Hud/UIProgressBar";
        const string HeroInfoPath = "GUIPrefabs/Hud/UIHeroInfo";
        const string GuildInfoPath = "GUIPrefabs/Hud/UIGuildInfo";
        const string GuildWarEffectPath = "Effect/GuildWarEffect";
        static readonly UILoadManager.WindowTypeInfo[] systemPopups =
        {
            new UILoadManager.WindowTypeInfo { path = "GUIPrefabs/Popups/SystemOneButtonPopup", typeName = typeof(SystemOneButtonPopup).Name },
            new UILoadManager.WindowTypeInfo { path = "GUIPrefabs/Popups/SystemTwoButtonPopup", typeName = typeof(SystemTwoButtonPopup).Name },
        };
        static UIAtlas hudAtlas;

        static void RegisterVillageHud()
        {
            hudAtlas = EngineLoop.MakeAsset(MakeHudAtlas);
            Resources.AddAsset(BuildEffectsPath, EngineLoop.MakeAsset(MakeBuildEffects));
            Resources.AddAsset(CollectGoldPath, EngineLoop.MakeAsset(() =>
            {
                JTransform_PositionYCurve coin = new GameObject("CollectGold").AddComponent<JTransform_PositionYCurve>();
                coin.autoPlay = false;
                return coin.gameObject;
            }));
            Resources.AddAsset(TouchActionButtonPath, EngineLoop.MakeAsset(MakeTouchActionButton));
            Resources.AddAsset(GoldNectarNumberPath, EngineLoop.MakeAsset(() =>
            {
                UIGoldNectarNumber number = new GameObject("UIGoldNectar").AddComponent<UIGoldNectarNumber>();
                number.label_number = Child(number.gameObject, "Number", true).AddComponent<UILabel>();
                return number.gameObject;
            }));
            Resources.AddAsset(ProgressBarPath, EngineLoop.MakeAsset(MakeProgressBar));
            Resources.AddAsset(HeroInfoPath, EngineLoop.MakeAsset(MakeHeroInfo));
            Resources.AddAsset(GuildInfoPath, EngineLoop.MakeAsset(() =>
            {
                UIGuildInfo info = new GameObject("UIGuildInfo").AddComponent<UIGuildInfo>();
                info.labelGuildName = Child(info.gameObject, "GuildName", true).AddComponent<UILabel>();
                info.textureGuildMark = Child(info.gameObject, "GuildMark", true).AddComponent<UITexture>();
                return info.gameObject;
            }));
            Resources.AddAsset(GuildWarEffectPath, EngineLoop.MakeAsset(() => new GameObject("GuildWarEffect")));
            foreach (string kind in new[] { "sm", "st" })
            {
                string bone = "heroani_" + kind + "_model";
                Resources.AddAsset("heroani/" + kind + "/" + bone, EngineLoop.MakeAsset(() => MakeHeroModel(bone)));
            }
            Resources.AddAsset(systemPopups[0].path, EngineLoop.MakeAsset(() => MakePopup<SystemOneButtonPopup>()));
            Resources.AddAsset(systemPopups[1].path, EngineLoop.MakeAsset(() => MakePopup<SystemTwoButtonPopup>()));
        }

        // NguiHud's references to them: the resource paths, the parents the pieces go under (the information UI's
        // panel fades the buttons) and the system popups in PopupManager's list.
        static void FillVillageHud(GameObject root, NguiController ngui, PopupManager popupManager)
        {
            ngui.informationUiParent.gameObject.AddComponent<UIPanel>();
            ngui.touchActionButtonRes = TouchActionButtonPath;
            ngui.uiGoldNectarRes = GoldNectarNumberPath;
            ngui.uiProgressbarRes = ProgressBarPath;
            ngui.uiHeroInfoRes = HeroInfoPath;
            ngui.uiGuildInfoRes = GuildInfoPath;
            ngui.guildWarEffectRes = GuildWarEffectPath;
            ngui.progressbarUIParent = Child(root, "Progressbars", true).transform;
            ngui.guildHeroInfoUIParent = Child(root, "GuildHeroInfoUi", true).transform;
            popupManager.WindowPrefabs.AddRange(systemPopups);
        }

        // The effects the build mode allocates: a gold mine's collect throws coins, each on a curve.
        static GameObject MakeBuildEffects()
        {
            JEffect effects = new GameObject("JEffect_Build_Prefab").AddComponent<JEffect>();
            effects.listEffects = new List<JEffect.Effect>();
            foreach (string name in new[] { "CollectGold01", "CollectGold02", "CollectGold03" })
                effects.listEffects.Add(new JEffect.Effect { name = name, goEffectRes = CollectGoldPath, lifeTime = 3f });
            return effects.gameObject;
        }

        // The HUD's atlas: a blank sprite for each name the code reads a size from.
        static UIAtlas MakeHudAtlas()
        {
            UIAtlas atlas = new GameObject("HudAtlas").AddComponent<UIAtlas>();
            foreach (string name in new[] { "HudBgMenuIcon_Gold", "HudBgMenuIcon_Nectar", "HudBgMenuIcon_Aether" })
                atlas.spriteList.Add(new UIAtlas.Sprite { name = name, outer = new Rect(0f, 0f, 64f, 64f), inner = new Rect(0f, 0f, 64f, 64f) });
            return atlas;
        }

        // The button over a building with something to collect: its background and its icon, the animator and collider
        // the touch plays and blocks.
        static GameObject MakeTouchActionButton()
        {
            GameObject go = new GameObject("TouchActionButton");
            TouchActionButton button = go.AddComponent<TouchActionButton>();
            go.AddComponent<Animator>();
            go.AddComponent<BoxCollider>();
            GameObject background = Child(go, "Background", true);
            button.background = background.AddComponent<UIImageButton>();
            button.background.target = background.AddComponent<UISprite>();
            button.background.target.atlas = hudAtlas;
            button.background.target.spriteName = button.background.normalSprite = "HudBgMenuButton";
            button.foreground1 = Child(go, "Foreground", false).AddComponent<UISprite>();
            button.foreground1.atlas = hudAtlas;
            go.SetActive(false);
            return go;
        }

        // The bar over a building at work (upgrade, training, research): its slider, the time left and an icon.
        static GameObject MakeProgressBar()
        {
            UIProgressInfo bar = new GameObject("UIProgressBar").AddComponent<UIProgressInfo>();
            bar.progressSlider = Child(bar.gameObject, "Slider", true).AddComponent<UISlider>();
            bar.progressSlider.foreground = Child(bar.progressSlider.gameObject, "Foreground", true).transform;
            bar.timeLabel = Child(bar.gameObject, "Time", true).AddComponent<UILabel>();
            bar.iconSprite = Child(bar.gameObject, "Icon", false).AddComponent<UISprite>();
            bar.iconSprite.atlas = hudAtlas;
            return bar.gameObject;
        }

        // The level and grade stars over a hero in the village (the first star is the one the others are copied from).
        static GameObject MakeHeroInfo()
        {
            UIHeroInfo info = new GameObject("UIHeroInfo").AddComponent<UIHeroInfo>();
            info.labelLevel = Child(info.gameObject, "Level", true).AddComponent<UILabel>();
            info.heroGradeComponent = Child(info.gameObject, "Grade", true).AddComponent<HeroGradeComponent>();
            info.heroGradeComponent.gradeGo = Child(info.heroGradeComponent.gameObject, "Stars", true);
            UISprite star = Child(info.heroGradeComponent.gradeGo, "Star", true).AddComponent<UISprite>();
            star.atlas = hudAtlas;
            info.heroGradeComponent.heroGradeSprite = new List<UISprite> { star };
            return info.gameObject;
        }

        // A hero's model (HeroResourceTable's bone, at heroani/sm|st/heroani_..._model): the root bone with the head and
        // the right hand under it, named as the program finds them, and the animator that plays them.
        static GameObject MakeHeroModel(string bone)
        {
            GameObject model = new GameObject(bone);
            model.AddComponent<Animator>();
            GameObject bip = Child(model, "Bip001", true);
            Child(bip, "Bip001 Head", true);
            Child(bip, "Bip001 R Hand", true);
            return model;
        }

        // A popup's prefab: the popup's class and a UIPanel, inactive, every reference a blank object of its type.
        static GameObject MakePopup<T>() where T : BasePopup
        {
            GameObject go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            FillReferences(go.AddComponent<T>());
            go.AddComponent<UIPanel>();
            return go;
        }
    }
}
