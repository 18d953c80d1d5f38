// The program's start on the engine stand-in: registers the scenes and prefabs, puts the Title scene up and steps the
// engine's frames in real time until Ctrl+C, or for the number of frames given as the first argument.
// The program's log lines go to stdout (errors to stderr); the start itself prints one line when the village is up, and
// the title and text of each system popup the program puts up (there is no screen to show them on).
using System;
using System.Diagnostics;
using System.Threading;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using UnityEngine;

namespace Start
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int frames = args.Length > 0 ? int.Parse(args[0]) : int.MaxValue;
            bool stop = false;
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop = true;
            };

            StartScene.Register();
            StartScene.LoadTitle();
            bool villageUp = false;
            BasePopup popupShown = null;
            Stopwatch clock = Stopwatch.StartNew();
            for (int frame = 0; frame < frames && !stop; frame++)
            {
                EngineLoop.Step();
                if (!villageUp && StartScene.VillageUp)
                {
                    villageUp = true;
                    Console.WriteLine("The village is up.");
                }
                BasePopup popup = PopupManager.instance != null && PopupManager.instance.IsPopupActive() ? PopupManager.instance.curPopup : null;
                if (popup != popupShown)
                {
                    popupShown = popup;
                    if (popup is SystemOneButtonPopup one) Console.WriteLine("Popup: " + one.titleLabel.text + ": " + one.descLabel.text.Replace("\n", " "));
                    if (popup is SystemTwoButtonPopup two) Console.WriteLine("Popup: " + two.titleLabel.text + ": " + two.descLabel.text.Replace("\n", " "));
                }
                int wait = (int)((frame + 1) * EngineLoop.FrameTime * 1000) - (int)clock.ElapsedMilliseconds;
                if (wait > 0) Thread.Sleep(wait);
            }
            return 0;
        }
    }
}
