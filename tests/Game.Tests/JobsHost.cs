using System;
using System.Collections.Generic;
using System.Reflection;
using RenriVo.AssistantSystem.J;
using RenriVo.Controller;
using RenriVo.Controller.MainController;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.BuildingMenu;
using RenriVo.GUI.Hud;
using RenriVo.Manager;
using Start;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// What the job tests share on top of the village that StartTitleTests.Village brings up: the
    /// mode HUDs, windows, popups and prefabs a job reaches, made as their prefabs would hold them,
    /// and stepping the engine's frames until the
    /// program has done what a tap started.
    /// </summary>
    static class JobsHost
    {
        /// <summary>
        /// A HUD of the NguiHud scene: an inactive child of its Hud under the name NguiController
        /// finds it by, with every reference field holding a blank object of its type.
        /// </summary>
        public static T AddHud<T>(string name) where T : MonoBehaviour
        {
            Transform hud = NguiController.instance.transform.Find("Hud");
            GameObject go = new GameObject(name);
            go.transform.SetParent(hud, false);
            go.SetActive(false);
            T script = go.AddComponent<T>();
            StartScene.FillReferences(script);
            return script;
        }

        /// <summary>
        /// A window's prefab, registered in WindowManager as start/ registers its own, its script
        /// filled as Fill fills it; fill lets the test set the fields the job's path reads before it
        /// is instantiated.
        /// </summary>
        public static GameObject AddWindow<T>(string path, Action<T> fill = null) where T : BaseWindow
        {
            GameObject prefab = StartScene.AddWindow<T>(path);
            T window = prefab.GetComponent<T>();
            Fill(window);
            if (fill != null) fill(window);
            return prefab;
        }

        /// <summary>
        /// A popup's prefab, registered in PopupManager as start/ registers its own, its script
        /// filled as Fill fills it; fill sets the fields the job's path reads.
        /// </summary>
        public static T AddPopup<T>(string path, Action<T> fill = null) where T : BasePopup
        {
            T popup = StartScene.AddPopup<T>(path).GetComponent<T>();
            Fill(popup);
            if (fill != null) fill(popup);
            return popup;
        }

        // A tap on the map at a world position, as JGUI hands it to the mode's controller: a finger
        // that has ended without dragging, its ray on the floor at pos. JGUI drops every finger no
        // device reported at the start of its own update, which the engine runs before the
        // controllers', so the controller is given its frame's update while the finger is there.
        public static void TapMap(Vector3 pos)
        {
            JGUI.instance.fingerInputs[0] = new JGUI.FingerInput { fingerId = 0, touchPhase = TouchPhase.Ended, isRayhit = true, beganRayhitPosition = pos, currentRayhitPosition = pos };
            typeof(BattleController).GetMethod("Update", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Main.instance.currentBattleController, null);
            EngineLoop.Step();
        }

        /// <summary>
        /// Steps the engine's frames (with a moment for the server stand-in's replies) until done
        /// holds or the frames run out; gives done's last value.
        /// </summary>
        public static bool StepUntil(Func<bool> done, int maxFrames = 900)
        {
            for (int frame = 0; frame < maxFrames && !done(); frame++)
            {
                EngineLoop.Step();
                System.Threading.Thread.Sleep(1);
            }
            return done();
        }

        /// <summary>
        /// The building menu HUD of the NguiHud scene ("Menu Hud", as NguiController finds it) with
        /// its BuildingMenuUi, filled as Fill fills it (made on the first call).
        /// </summary>
        public static BuildingMenuUi MenuHud()
        {
            GameObject menu = NguiController.instance.transform.Find("Menu Hud").gameObject;
            BuildingMenuUi ui = menu.GetComponent<BuildingMenuUi>();
            if (ui == null)
            {
                ui = menu.AddComponent<BuildingMenuUi>();
                Fill(ui);
            }
            return ui;
        }

        /// <summary>
        /// What a change of mode shows, as the NguiHud scene and the base system's prefab hold it: the
        /// building menu HUD, the loading screens under Hud that NguiController picks by name and the
        /// shakes of a hit building in a battle mode (one per footprint size). The bars over troops,
        /// heroes and buildings and the panel the buttons over them fade with are start/'s.
        /// </summary>
        public static void ModeScreens()
        {
            MenuHud();
            string[] names = { "LoadingBuild", "LoadingAttack", "LoadingCombineInfo", "LoadingEnhanceInfo", "LoadingEquipmentInfo",
                "LoadingMultiselectInfo", "LoadingCollectionbookInfo", "LoadingTrojanhorseInfo", "LoadingNectarInfo",
                "LoadingStrategyForVictoryInfo1", "LoadingStrategyForVictoryInfo2", "LoadingStrategyForVictoryInfo3", "LoadingStrategyForVictoryInfo4" };
            foreach (string name in names)
            {
                LoadingUI loading = AddHud<LoadingUI>(name);
                loading.gameObject.AddComponent<UIPanel>();
                loading.uiSlider.foreground = new GameObject("Foreground").transform;
                loading.uiSlider.foreground.SetParent(loading.uiSlider.transform, false);
            }
            ResourceManager resources = ResourceManager.instance;
            foreach (List<AnimationClip> shakes in new[] { resources.shakeFromEastSet, resources.shakeFromWestSet, resources.shakeFromSouthSet, resources.shakeFromNorthSet })
                while (shakes.Count < 6) shakes.Add(new AnimationClip());
        }

        /// <summary>
        /// A script as its prefab holds it: every empty reference a blank object of its type
        /// (StartScene.FillReferences), an empty list where a list is unset, and the program's
        /// components among its references filled the same way, depth levels down.
        /// </summary>
        public static void Fill(MonoBehaviour script, int depth = 3)
        {
            StartScene.FillReferences(script);
            foreach (FieldInfo f in script.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (f.GetValue(script) == null && f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                    f.SetValue(script, Activator.CreateInstance(f.FieldType));
                if (depth == 0) continue;
                MonoBehaviour inner = f.GetValue(script) as MonoBehaviour;
                if (inner != null && inner != script && inner.GetType().Assembly == typeof(Main).Assembly) Fill(inner, depth - 1);
            }
        }

        /// <summary>
        /// A prefab holding a T filled as Fill fills it (a list row or a button the program
        /// instantiates), named name (T's own name when none is given); fill sets what the job's
        /// path reads.
        /// </summary>
        public static GameObject Prefab<T>(string name = null, Action<T> fill = null) where T : MonoBehaviour
        {
            return EngineLoop.MakeAsset(() =>
            {
                GameObject go = new GameObject(name ?? typeof(T).Name);
                T script = go.AddComponent<T>();
                Fill(script);
                if (fill != null) fill(script);
                return go;
            });
        }

        /// <summary>
        /// n children of parent named name0, name1..., each holding a T filled as Fill fills it.
        /// </summary>
        public static T[] Many<T>(GameObject parent, string name, int n) where T : MonoBehaviour
        {
            T[] made = new T[n];
            for (int i = 0; i < n; i++)
            {
                GameObject go = new GameObject(name + i);
                go.transform.SetParent(parent.transform, false);
                made[i] = go.AddComponent<T>();
                Fill(made[i]);
            }
            return made;
        }

        /// <summary>
        /// n blank children of parent named name0, name1... (a prefab's stars, marks and slots).
        /// </summary>
        public static GameObject[] Objects(GameObject parent, string name, int n)
        {
            GameObject[] made = new GameObject[n];
            for (int i = 0; i < n; i++)
            {
                made[i] = new GameObject(name + i);
                made[i].transform.SetParent(parent.transform, false);
            }
            return made;
        }
    }
}
