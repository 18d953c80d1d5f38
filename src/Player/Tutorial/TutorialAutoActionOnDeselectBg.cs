/*
 * Tutorial step that, in build mode only, leaves move-selection mode and closes the background
 * menu; in every mode it then completes one frame later.
 */
using UnityEngine;
using System.Collections;

using RenriVo.Controller;

namespace Player.Tutorial
{
	public class TutorialAutoActionOnDeselectBg : TutorialAction 
	{
	    public override void TutorialStart()
		{
			base.TutorialStart();
			
			StartCoroutine(DeselectBg());
		}

		
		private IEnumerator DeselectBg()
		{
			if (Main.instance.gameMode == Main.GameModeType.BUILD)
			{
				Main.instance.buildController.QuitSelectMoveMode();
				
				Main.instance.buildController.CloseBgMenu();			
			}
			
			yield return null;
			
			Main.instance.tutorialController.TutorialActionComplete();
		}
	}
}
