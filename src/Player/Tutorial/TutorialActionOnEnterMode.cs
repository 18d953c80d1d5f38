/*
 * Completes once the game is in the configured mode and that mode has finished loading: BUILD
 * waits for ZOOM_COMPLETE, every other mode for LOAD_COMPLETE. The mode comes from Init, or from
 * the mode string at TutorialStart when that string is set.
 */
using UnityEngine;
using RenriVo.Controller;

namespace Player.Tutorial {
public class TutorialActionOnEnterMode : TutorialAction
{
	public string mode;

	private Main.GameModeType _mode;
	
	public void 
	
	
	
	Init (Main.GameModeType mode)
	{
		_mode = mode;
	}
	
	public override void
	
	
	
	TutorialStart ()
	{
		base.TutorialStart ();
		
		if (!string.IsNullOrEmpty(mode))
		{
			// Upper-casing lets "build" match BUILD; a name not in GameModeType makes Enum.Parse
			// throw.
			_mode = (Main.GameModeType)System.Enum.Parse(typeof(Main.GameModeType), mode.ToUpper());
		}
		else
		{
		}
	}
	
	void
	
	
	
	Update ()
	{
		if (_mode == Main.instance.gameMode)
		{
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
			} // end if
		} // end if
	}
}

}
