using System;
using RenriVo.GUI;
using Start;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// What the job tests share on top of the village that StartTitleTests.Village brings up: the
    /// mode HUDs and windows a job reaches, made as their prefabs would hold them, and stepping the
    /// engine's frames until the program has done what a tap started.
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
        /// A window's prefab, registered in WindowManager as start/ registers its own; fill lets
        /// the test set the fields the job's path reads before it is instantiated.
        /// </summary>
        public static GameObject AddWindow<T>(string path, Action<T> fill = null) where T : RenriVo.GUI.BaseSystem.BaseWindow
        {
            GameObject prefab = StartScene.AddWindow<T>(path);
            T window = prefab.GetComponent<T>();
            StartScene.FillReferences(window);
            if (fill != null) fill(window);
            return prefab;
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
    }
}
