/*
 * Tutorial step that adds an AutoCenter component to a GUI object found by path under the NGUI
 * root. One frame later it switches that component to permanent centering, and it completes after
 * one more frame. If no object is found, the step returns without reporting completion.
 */
using UnityEngine;
using System.Collections;

using RenriVo.Controller;
using RenriVo.GUI;
using RenriVo.GUI.Components;

namespace Player.Tutorial
{
	public class TutorialAutoActionOnAutoCenter : TutorialAction
	{
		public string dynamicButtonPath;
		
		private string _guiPath;
		private GameObject _guiComponent;

		public void Init(string guiPath)
		{
			// An empty path leaves _guiPath at its earlier value, which is null before the first
			// valid call.
			if (string.IsNullOrEmpty(guiPath))
			{
				return;
			}
		
			_guiPath = guiPath;
		}
	
		public override void TutorialStart()
		{
			base.TutorialStart();

			Init (dynamicButtonPath);
			
			Transform guiTransform = NguiController.instance.transform.FindChild(_guiPath);
			if (guiTransform == null)
			{
				return;
			}
			
			_guiComponent = guiTransform.gameObject;
			
			AutoCenter autoCenter = _guiComponent.AddComponent<AutoCenter>();
			if (autoCenter == null)
			{
				return;
			}
			
			StartCoroutine(WaitAutoCenter());
		}
		
		/// <summary>
		/// The first yield gives the new component a frame before its flag is set; the second lets
		/// centering run before the step completes.
		/// </summary>
		private IEnumerator WaitAutoCenter()
		{
			yield return null;
			
			_guiComponent.GetComponent<AutoCenter>().centerNowPermanently = true;

			yield return null;
			
			Main.instance.tutorialController.TutorialActionComplete();
		}

		public override void TutorialEnd()
		{
			base.TutorialEnd();
		}
	}
}
