/*
 * Completes a tutorial step once the game is in a target mode and that mode has finished loading.
 * BUILD waits for the zoom to complete, and every other mode waits for the load to complete. The
 * target comes from Init or, when the mode string is set, from parsing that string in upper case
 * at TutorialStart.
 */
using UnityEngine;

public class TutorialActionOnEnterMode : TutorialAction
{
    public string mode;
    Main.GameModeType _mode;

    public void Init(Main.GameModeType mode)
    {
        _mode = mode;
    }

    public override void TutorialStart()
    {
        base.TutorialStart();

        if (!string.IsNullOrEmpty(mode))
        {
            // Enum.Parse throws if the upper-cased text names no GameModeType value; "build"
            // becomes BUILD.
            _mode = (Main.GameModeType)System.Enum.Parse(typeof(Main.GameModeType), mode.ToUpper());
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (_mode == Main.instance.gameMode)
        {
            // BUILD is checked against ZOOM_COMPLETE, every other mode against LOAD_COMPLETE.
            if (_mode == Main.GameModeType.BUILD)
            {
                if (Main.instance.gameModeLoadingState == Main.GameModeLoadingState.ZOOM_COMPLETE)
                {
                    Main.instance.tutorialController.TutorialActionComplete();
                }
            }
            else
            {
                if (Main.instance.gameModeLoadingState == Main.GameModeLoadingState.LOAD_COMPLETE)
                {
                    Main.instance.tutorialController.TutorialActionComplete();
                }
            }
        }
    }
}
