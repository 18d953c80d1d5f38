// The engine's part of the program's start: the objects of the scenes (Title, NguiHud, and Reload for a restart) and of the prefabs the start
// path loads (Prefabs/Managers, Prefabs/ManagersAfterSysMsg, Prefabs/Main, JCurve, deploy/UndeployableArea), each with
// the program's own components and only the inspector references and values the start path reads; art stays blank.
// Register hands them to the engine stand-in (a prefab path's object to Resources, a scene's objects to the level
// loader), LoadTitle puts the first scene up, and the frames are stepped by the caller (Program, or a test).
using System;
using System.Collections.Generic;
using System.Reflection;
using Player.Component.Utilities;
using RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem.PathFinder;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Controller.MainController;
using RenriVo.Controller.SubController;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Hud;
using RenriVo.Manager;
using RenriVo.Manager.GameService;
using UnityEngine;

namespace Start
{
    public static partial class StartScene
    {
        // The windows and popups of the NguiHud scene's WindowManager and PopupManager: {path, typeName}.
        static readonly List<UILoadManager.WindowTypeInfo> windows = new List<UILoadManager.WindowTypeInfo>();
        /// <summary>
        /// AddWindow and AddPopup append to these lists. MakeNguiHud copies them into each new
        /// WindowManager and PopupManager, so entries added before that scene loads are still
        /// listed.
        /// </summary>
        static readonly List<UILoadManager.WindowTypeInfo> popups = new List<UILoadManager.WindowTypeInfo>();
        /// <summary>
        /// Guards Register, so a second call adds no asset or scene twice; Unload doesn't reset it.
        /// </summary>
        static bool registered;
        const string InformationIconPath = "GUIPrefabs/Hud/InformationIcon";
        const string IslandPath = "System/Bg/Island/Island";
        /// <summary>
        /// These paths are used both for registration and for the NguiController and quarter map
        /// fields that load them, so the two sides name the same asset.
        /// </summary>
        const string SystemMessagePath = "GUIPrefabs/Hud/SystemMessage";

        // Hands the prefabs to Resources and the scenes to the engine's level loader (once).
        public static void Register()
        {
            // The flag is set before any work is done, so even a call made during registration
            // returns at once.
            if (registered) return;
            registered = true;
            // Each path is registered with an object that MakeAsset builds from the given factory
            // method.
            Resources.AddAsset("Prefabs/Managers", EngineLoop.MakeAsset(MakeManagers));
            Resources.AddAsset("Prefabs/ManagersAfterSysMsg", EngineLoop.MakeAsset(MakeManagersAfterSysMsg));
            Resources.AddAsset("Prefabs/Main", EngineLoop.MakeAsset(MakeMain));
            Resources.AddAsset("JCurve", EngineLoop.MakeAsset(MakeJCurve));
            Resources.AddAsset("deploy/UndeployableArea", EngineLoop.MakeAsset(MakeUndeployableArea));
            Resources.AddAsset(InformationIconPath, EngineLoop.MakeAsset(MakeInformationIcon));
            Resources.AddAsset(SystemMessagePath, EngineLoop.MakeAsset(MakeSystemMessage));
            Resources.AddAsset(IslandPath, EngineLoop.MakeAsset(MakeIsland));
            // The island is registered twice, under its path and under the _halftexture variant,
            // and both are built by MakeIsland, so either lookup finds an island.
            Resources.AddAsset(IslandPath + "_halftexture", EngineLoop.MakeAsset(MakeIsland));
            // The tutorial prefabs and the village HUD are added before the scenes are added to
            // the loader.
            TutorialPrefab.Register();
            RegisterVillageHud();
            EngineLoop.AddScene("Title", MakeTitle);
            EngineLoop.AddScene("NguiHud", MakeNguiHud);
            // The Reload scene is a single object carrying the Reload component.
            EngineLoop.AddScene("Reload", () => new GameObject("Reload").AddComponent<Reload>());
        }

        // The first scene; it is up after the next frame.
        public static void LoadTitle() { Application.LoadLevel("Title"); }

        // Ends the start: every object it made is destroyed, the kept managers too, and the windows and popups added
        // since Register are no longer listed (the assets stay registered).
        public static void Unload()
        {
            // The lists are cleared as well because MakeNguiHud copies them into every new
            // WindowManager and PopupManager.
            EngineLoop.UnloadAll();
            windows.Clear();
            popups.Clear();
        }

        // The village is up: build mode, the zoom-in done, the build controller running, input allowed and the
        // town hall of the user data standing under the background objects.
        public static bool VillageUp
        {
            get
            {
                // Main.instance is read once, so every check sees the same object. The chain stops
                // at the first false or null, so a missing Main, controller or JGUI gives false
                // without an exception.
                Main main = Main.instance;
                return main != null && main.gameMode == Main.GameModeType.BUILD
                    && main.gameModeLoadingState == Main.GameModeLoadingState.ZOOM_COMPLETE
                    && main.currentController != null && main.currentController == main.buildController && main.buildController.enabled
                    && JGUI.instance != null && JGUI.instance.isGameInputAllowed && TownHall != null;
            }
        }

        // The town hall of the user data, when it stands under ResourceManager.bgObjectsParent.
        public static Transform TownHall
        {
            get
            {
                Main main = Main.instance;
                // Any missing link from Main to the player data gives null rather than an
                // exception.
                if (main == null || main.myPlayerDataManager == null || main.myPlayerDataManager.playerData == null) return null;
                Player.Bg.BgData bgData = main.myPlayerDataManager.playerData.bgData;
                // The cached town hall must have its compBgObject, because that holds the
                // transform that is checked.
                if (bgData == null || bgData.cachedBgTownHall == null || bgData.cachedBgTownHall.compBgObject == null) return null;
                Transform t = bgData.cachedBgTownHall.compBgObject.transform;
                // Walks every ancestor, not just the direct parent, so the town hall counts at any
                // depth below bgObjectsParent; with no ResourceManager, the loop doesn't run and
                // the result is null.
                for (Transform p = t.parent; p != null && ResourceManager.instance != null; p = p.parent)
                    if (p == ResourceManager.instance.bgObjectsParent) return t;
                // A town hall that exists but isn't under bgObjectsParent also yields null.
                return null;
            }
        }

        // A window: its prefab (the window's class and a UIPanel, inactive) at path, listed in WindowManager.
        public static GameObject AddWindow<T>(string path) where T : BaseWindow { return AddUi(typeof(T), path, windows, WindowManager.instance); }

        // A popup: its prefab (the popup's class and a UIPanel, inactive) at path, listed in PopupManager.
        public static GameObject AddPopup<T>(string path) where T : BasePopup { return AddUi(typeof(T), path, popups, PopupManager.instance); }

        /// <summary>
        /// Builds an inactive prefab holding the given class and a UIPanel, registers it at path,
        /// and records its {path, class name} in list. When the manager already exists, the entry
        /// also goes into the manager's own WindowPrefabs; otherwise only the list has it until
        /// MakeNguiHud copies it.
        /// </summary>
        static GameObject AddUi(Type type, string path, List<UILoadManager.WindowTypeInfo> list, UILoadManager manager)
        {
            GameObject prefab = EngineLoop.MakeAsset(() =>
            {
                GameObject go = new GameObject(type.Name);
                // The object is made inactive before AddComponent, so the window or popup class
                // doesn't start running on the prefab itself.
                go.SetActive(false);
                go.AddComponent(type);
                go.AddComponent<UIPanel>();
                return go;
            });
            Resources.AddAsset(path, prefab);
            // typeName is the bare class name, without its namespace.
            UILoadManager.WindowTypeInfo info = new UILoadManager.WindowTypeInfo { path = path, typeName = type.Name };
            list.Add(info);
            // A null manager (no NguiHud scene yet) leaves the entry only in list.
            if (manager != null) manager.WindowPrefabs.Add(info);
            return prefab;
        }

        // ---- scenes ----

        static void MakeTitle()
        {
            Title title = new GameObject("Title").AddComponent<Title>();
            // Both of Title's image references are blank inactive children.
            title.loadingImage = Child(title.gameObject, "LoadingImage", false);
            title.talvotorCi = Child(title.gameObject, "TalvotorCi", false);
        }

        /// <summary>
        /// Builds the HUD scene: a camera with UICamera, the hidden first loading screen and build
        /// HUD, NguiController and JGUI on the root with the resource paths NguiController loads,
        /// and the window and popup managers; the village HUD parts are added last.
        /// </summary>
        static void MakeNguiHud()
        {
            GameObject root = new GameObject("NguiHud");
            GameObject camera = Child(root, "Camera", true);
            camera.AddComponent<Camera>();
            UICamera uiCamera = camera.AddComponent<UICamera>();

            GameObject hud = Child(root, "Hud", true);
            // LoadingFirst starts inactive, while its slider and progress label are active
            // children, so they appear as soon as it is shown.
            GameObject loading = Child(hud, "LoadingFirst", false);
            LoadingUI loadingUi = loading.AddComponent<LoadingUI>();
            loading.AddComponent<UIPanel>();
            loadingUi.uiSlider = Child(loading, "Slider", true).AddComponent<UISlider>();
            loadingUi.labelProgress = Child(loading, "Progress", true).AddComponent<UILabel>();
            // The build HUD's start reads nearly every one of its references: each gets a blank object of its type.
            FillReferences(Child(hud, "BuildHud", false).AddComponent<BuildHud>());

            // NguiController and JGUI sit together on the scene's root object.
            NguiController ngui = root.AddComponent<NguiController>();
            root.AddComponent<JGUI>();
            ngui.uiCamera = uiCamera;
            ngui.menuHudRes = "GUIPrefabs/Hud/MenuHud";
            ngui.tooltipRes = "GUIPrefabs/Hud/Tooltip";
            ngui.tryActionButtonCancelRes = "GUIPrefabs/Hud/TryActionButtonCancel";
            ngui.tryActionButtonOkRes = "GUIPrefabs/Hud/TryActionButtonOk";
            ngui.tryActionButtonRotateRes = "GUIPrefabs/Hud/TryActionButtonRotate";
            ngui.tryActionButtonRemoveRes = "GUIPrefabs/Hud/TryActionButtonRemove";
            ngui.screenshotRes = "GUIPrefabs/Hud/Screenshot";
            ngui.guideRes = "GUIPrefabs/Hud/Guide";
            ngui.hintRes = "GUIPrefabs/Hud/Hint";
            // Uses the same constants as Register, so the system message and information icon
            // paths match registered assets.
            ngui.systemMessageRes = SystemMessagePath;
            ngui.systemMessagePoolCount = 4;
            ngui.informationIconRes = InformationIconPath;
            // The three UI parents are active children of the root, kept apart from the Hud
            // branch.
            ngui.informationUiParent = Child(root, "InformationUi", true).transform;
            ngui.tryActionButtonParent = Child(root, "TryActionButtons", true).transform;
            ngui.systemMessageParent = Child(root, "SystemMessages", true).transform;
            ngui.tutorialHudParent = hud.transform;

            // A single back collider object serves both managers.
            GameObject backCollider = EngineLoop.MakeAsset(() =>
            {
                GameObject go = new GameObject("BackCollider");
                go.AddComponent<UIPanel>();
                return go;
            });
            WindowManager windowManager = Child(root, "Windows", true).AddComponent<WindowManager>();
            windowManager.backColliderPrefab = backCollider;
            // These are copies, not the lists themselves: AddUi adds each later entry both to its
            // list and to the manager's list, which would put it in twice if the two were the same
            // list.
            windowManager.WindowPrefabs = new List<UILoadManager.WindowTypeInfo>(windows);
            // No window or popup is preloaded.
            windowManager.preloadWindowPrefabs = new List<UILoadManager.WindowTypeInfo>();
            PopupManager popupManager = Child(root, "Popups", true).AddComponent<PopupManager>();
            popupManager.backColliderPrefab = backCollider;
            popupManager.WindowPrefabs = new List<UILoadManager.WindowTypeInfo>(popups);
            popupManager.preloadWindowPrefabs = new List<UILoadManager.WindowTypeInfo>();
            // Runs last, once both managers exist.
            FillVillageHud(root, ngui, popupManager);
        }

        // ---- prefabs ----

        static GameObject MakeManagers()
        {
            // Each Prefab holds only the components listed; the prefabs given no type are bare
            // named objects.
            Managers managers = new GameObject("Managers").AddComponent<Managers>();
            managers.externalLoggerPrefab = Prefab("ExternalLogger");
            managers.networkSystemPrefab = Prefab("NetworkSystem", typeof(JWWW), typeof(NetworkManager), typeof(DontDestroyOnLoad));
            managers.tapjoyPrefab = Prefab("Tapjoy", typeof(FiveRocksManager));
            // Kernel, Settings, TableManager, ResourceManager and TimerManager share one object,
            // so GetComponent on it finds each of them; it and the network system carry
            // DontDestroyOnLoad.
            GameObject baseSystem = Prefab("BaseSystem", typeof(Kernel), typeof(Settings), typeof(TableManager), typeof(ResourceManager), typeof(TimerManager), typeof(DontDestroyOnLoad));
            // The periodic collection reads Main, which does not exist yet when the base system starts.
            baseSystem.GetComponent<Kernel>().garbageCollect = false;
            ResourceManager resourceManager = baseSystem.GetComponent<ResourceManager>();
            // The paths ResourceManager loads for the upgradable sign, the upgrade fences by
            // footprint size from 1x1 to 4x4, and the target point.
            resourceManager.bgUpgradableSignRes = "Bg/Common/UpgradableSign";
            resourceManager.bgUpgradeFence1x1Res = "Bg/Common/UpgradeFence1x1";
            resourceManager.bgUpgradeFence2x2Res = "Bg/Common/UpgradeFence2x2";
            resourceManager.bgUpgradeFence3x3Res = "Bg/Common/UpgradeFence3x3";
            resourceManager.bgUpgradeFence4x4Res = "Bg/Common/UpgradeFence4x4";
            resourceManager.targetPointRes = "Bg/Common/TargetPoint";
            managers.baseSystemPrefab = baseSystem;
            // The full name is needed because the namespace and the class are both called
            // WhiteInOut.
            GameObject whiteInOut = Prefab("WhiteInOut", typeof(RenriVo.GUI.WhiteInOut.WhiteInOut));
            // The cover widget is an active child, because WhiteInOut sets and fades its alpha.
            whiteInOut.GetComponent<RenriVo.GUI.WhiteInOut.WhiteInOut>().whiteWidget = Child(whiteInOut, "White", true).AddComponent<UIWidget>();
            managers.whiteInOutPrefab = whiteInOut;
            managers.eventManagerPrefab = Prefab("EventManager", typeof(EventManager));
            managers.tileRefreshManagerPrefab = Prefab("TileRefreshManager", typeof(TileRefreshManager));
            managers.gameServiceManagerPrefab = Prefab("GameServiceManager", typeof(GameServiceManager));
            managers.helpShiftPrefab = Prefab("HelpShift", typeof(HelpShiftManager));
            managers.pluginManagerPrefab = Prefab("UnityPluginManager", typeof(UnityPluginManager));
            managers.iapManagerPrefab = Prefab("IAPManager", typeof(IAPManager));
            managers.appsFlyerTrackerCallbacksPrefab = Prefab("AppsFlyerTrackerCallbacks");
            // This prefab carries no component; AdMobManager is a plain class reached through its
            // static instance.
            managers.adMobManagerPrefab = Prefab("AdMobManager");
            managers.automationManagerPrefab = Prefab("AutomationManager");
            return managers.gameObject;
        }

        static GameObject MakeManagersAfterSysMsg()
        {
            ManagersAfterSysMsg managers = new GameObject("ManagersAfterSysMsg").AddComponent<ManagersAfterSysMsg>();
            // A single prefab holding an EveryPlayManager component.
            managers.everyplayManager = Prefab("EveryplayManager", typeof(EveryPlayManager));
            return managers.gameObject;
        }

        static GameObject MakeMain()
        {
            Main main = new GameObject("Main").AddComponent<Main>();
            // The controllers start disabled: each mode's Activate enables its own.
            foreach (MonoBehaviour b in main.GetComponentsInChildren<MonoBehaviour>(true))
                if (b != main && !(b is AudioController)) b.enabled = false;
            // Added after the loop, so this component stays enabled.
            main.gameObject.AddComponent<DontDestroyOnLoad>();

            // The controllers found here are the ones the loop above disabled; their fields are
            // filled while they stay disabled.
            QuarterMapSubController quarterMap = main.GetComponent<QuarterMapSubController>();
            quarterMap.pathFinderPrefab = Prefab("PathFinder", typeof(PathFinder));
            GameObject cameraParent = Prefab("QuarterMapCamera");
            Child(cameraParent, "Camera", true).AddComponent<Camera>();
            quarterMap.quarterMapCameraParentPrefab = cameraParent;
            // The same constant that Register uses, so the quarter map finds the island built by
            // MakeIsland.
            quarterMap.islandInspectorGo = IslandPath;
            quarterMap.baseTileMaterialRes = "System/Bg/Tile/BaseTile";
            quarterMap.baseTileMaterialForEditModeRes = "System/Bg/Tile/BaseTileEdit";
            quarterMap.baseTileMaterialForEditGuildModeRes = "System/Bg/Tile/BaseTileEditGuild";
            quarterMap.baseTileBorderLMaterialRes = "System/Bg/Tile/BaseTileBorderL";
            quarterMap.baseTileBorderRMaterialRes = "System/Bg/Tile/BaseTileBorderR";
            quarterMap.baseTileGuildEditBorderMaterialRes = "System/Bg/Tile/BaseTileGuildEditBorder";

            BuildController build = main.GetComponent<BuildController>();
            build.sceneryResourcePath = "System/Bg/Scenery/Scenery_Sky";
            build.jEffectResourcePath = BuildEffectsPath;
            build.audioResourcePath = "Audio/AudioController_Build_Prefab";
            build.bgIslandCoverCloudNormalResourcePath = "System/Bg/Scenery/CoverCloud";
            build.guiTileRangeObjectPrefab = "System/Bg/GUITileGuide/GUITileRange_Prefab";
            build.guiTileNearRangeObjectPrefab = "System/Bg/GUITileGuide/GUITileNearRange_Prefab";
            build.guiTileGuide1x1Prefab = "System/Bg/GUITileGuide/GUITileGuide_1x1_Prefab";
            build.guiTileGuide2x2Prefab = "System/Bg/GUITileGuide/GUITileGuide_2x2_Prefab";
            build.guiTileGuide3x3Prefab = "System/Bg/GUITileGuide/GUITileGuide_3x3_Prefab";
            build.guiTileGuide4x4Prefab = "System/Bg/GUITileGuide/GUITileGuide_4x4_Prefab";
            build.guiTileGuide5x5Prefab = "System/Bg/GUITileGuide/GUITileGuide_5x5_Prefab";
            build.guiTileGuide6x6Prefab = "System/Bg/GUITileGuide/GUITileGuide_6x6_Prefab";
            // The ring the battle modes put under the selected hero.
            main.GetComponent<AttackController>().heroSelectionPrefabRes = "Effect/HeroSelection";
            main.GetComponent<HadesMissionController>().heroSelectionPrefabRes = "Effect/HeroSelection";
            // TutorialController gets its references from TutorialPrefab, which registered its
            // assets in Register.
            TutorialPrefab.SetReferences(main.GetComponent<TutorialController>());
            return main.gameObject;
        }

        static GameObject MakeJCurve()
        {
            JCurve curves = new GameObject("JCurve").AddComponent<JCurve>();
            // Each curve is named. All keyframes have flat tangents, so EaseInOut eases at both
            // ends from 0 to 1, BounceScaleA rises from 1 to 1.1 at 0.15 and is back at 1 by 0.3,
            // and CollectSpeed stays at 1 throughout.
            curves.animationCurves = new JCurve.Curve[]
            {
                new JCurve.Curve { name = "Linear", curve = AnimationCurve.Linear(0f, 0f, 1f, 1f) },
                new JCurve.Curve { name = "EaseInOut", curve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 0f), new Keyframe(1f, 1f, 0f, 0f)) },
                new JCurve.Curve { name = "BounceScaleA", curve = new AnimationCurve(new Keyframe(0f, 1f, 0f, 0f), new Keyframe(0.15f, 1.1f, 0f, 0f), new Keyframe(0.3f, 1f, 0f, 0f)) },
                new JCurve.Curve { name = "Shake", curve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 0f), new Keyframe(0.1f, 1f, 0f, 0f), new Keyframe(0.2f, -1f, 0f, 0f), new Keyframe(0.3f, 0f, 0f, 0f)) },
                new JCurve.Curve { name = "ShakeScale", curve = new AnimationCurve(new Keyframe(0f, 1f, 0f, 0f), new Keyframe(0.1f, 0.9f, 0f, 0f), new Keyframe(0.2f, 1f, 0f, 0f)) },
                new JCurve.Curve { name = "CollectGold", curve = AnimationCurve.Linear(0f, 0f, 1f, 1f) },
                new JCurve.Curve { name = "CollectNectar", curve = AnimationCurve.Linear(0f, 0f, 1f, 1f) },
                new JCurve.Curve { name = "CollectAether", curve = AnimationCurve.Linear(0f, 0f, 1f, 1f) },
                new JCurve.Curve { name = "CollectSpeed", curve = AnimationCurve.Linear(0f, 1f, 1f, 1f) },
            };
            return curves.gameObject;
        }

        // The icon over a building that asks for attention (a stopped barrack, a laboratory with research to do).
        static GameObject MakeInformationIcon()
        {
            InformationIcon icon = new GameObject("InformationIcon").AddComponent<InformationIcon>();
            icon.label = Child(icon.gameObject, "Label", true).AddComponent<UILabel>();
            return icon.gameObject;
        }

        // A line of text that fades in over the HUD and out again.
        static GameObject MakeSystemMessage()
        {
            SystemMessage message = new GameObject("SystemMessage").AddComponent<SystemMessage>();
            message.label = Child(message.gameObject, "Label", true).AddComponent<UILabel>();
            // Alpha rises from 0 to 1 over 0.3, holds until 4.5 and falls back to 0 at 5, while
            // scale grows from 0.8 to 1 over the first 0.3.
            message.alphaCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 0f), new Keyframe(0.3f, 1f, 0f, 0f), new Keyframe(4.5f, 1f, 0f, 0f), new Keyframe(5f, 0f, 0f, 0f));
            message.scaleCurve = new AnimationCurve(new Keyframe(0f, 0.8f, 0f, 0f), new Keyframe(0.3f, 1f, 0f, 0f));
            // Inactive in the prefab, so copies start hidden.
            message.gameObject.SetActive(false);
            return message.gameObject;
        }

        // The village's island: the docks where army ships lie, each with its builder's spot and a bridge to the shore.
        static GameObject MakeIsland()
        {
            GameObject island = new GameObject("Island");
            // Twelve rows 4 units apart along z, each with a dock at x -6, a builder spot at -4
            // and a bridge at -2; e.g. row 3 puts all three at z -12.
            for (int i = 0; i < 12; i++)
            {
                Child(island, "Dock" + i, true).transform.localPosition = new Vector3(-6f, 0f, -4f * i);
                Child(island, "Builder" + i, true).transform.localPosition = new Vector3(-4f, 0f, -4f * i);
                GameObject bridge = Child(island, "Bridge" + i, true);
                bridge.transform.localPosition = new Vector3(-2f, 0f, -4f * i);
                // Each bridge has a Step child.
                Child(bridge, "Step", true);
            }
            return island;
        }

        static GameObject MakeUndeployableArea()
        {
            GameObject go = new GameObject("UndeployableArea");
            go.AddComponent<MeshFilter>();
            // The material is requested by type Material from the same path this prefab is
            // registered under.
            go.AddComponent<MeshRenderer>().sharedMaterial = (Material)Resources.Load("deploy/UndeployableArea", typeof(Material));
            UndeployableArea area = go.AddComponent<UndeployableArea>();
            // An empty sprite list and a curve falling from 1 to 0 over one unit.
            area.spriteInfos = new List<JSprite.JSpriteInfo>();
            area.tileAnimationCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
            return go;
        }

        // ---- helpers ----

        // Gives each public reference field of script that is still empty a blank object of its type, as a prefab would hold one.
        public static void FillReferences(MonoBehaviour script)
        {
            // Only public instance fields are filled, and fields that already hold a value are
            // left alone, so references set by hand before the call are kept.
            foreach (FieldInfo f in script.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                Type t = f.FieldType;
                if (f.GetValue(script) != null) continue;
                // Each new object is an active child named after the field, e.g. a UIButton field
                // named closeButton gets a child closeButton with a new UIButton. Abstract
                // component types are skipped, arrays of engine objects get an empty array, and
                // every other field type stays null.
                if (t == typeof(GameObject)) f.SetValue(script, Child(script.gameObject, f.Name, true));
                else if (t == typeof(Transform)) f.SetValue(script, Child(script.gameObject, f.Name, true).transform);
                else if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract) f.SetValue(script, Child(script.gameObject, f.Name, true).AddComponent(t));
                else if (t.IsArray && typeof(UnityEngine.Object).IsAssignableFrom(t.GetElementType())) f.SetValue(script, Array.CreateInstance(t.GetElementType(), 0));
            }
        }

        /// <summary>
        /// A bare active root object with the given components added in order, with no parent.
        /// </summary>
        static GameObject Prefab(string name, params Type[] components)
        {
            GameObject go = new GameObject(name);
            foreach (Type t in components) go.AddComponent(t);
            return go;
        }

        /// <summary>
        /// With SetParent(..., false), the child keeps its zero local position and so sits at the
        /// parent's origin; active decides whether it starts shown.
        /// </summary>
        static GameObject Child(GameObject parent, string name, bool active)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.SetActive(active);
            return go;
        }
    }
}
