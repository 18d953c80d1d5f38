/*
 * Shows one mission difficulty button. Init locks it unless the player's available difficulty
 * reaches this one; for example, available 1 and difficulty 2 stays locked. SetCheck never shows
 * the check mark on a locked button. PlayUnlockAnimation only swaps the visuals and leaves
 * _isLocked set, so clicks stay blocked until Init runs again. An unlocked click is passed to
 * MissionWindow if it is open.
 */
using UnityEngine;

using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;
using LocalizationSystem;

using Player;

namespace RenriVo.GUI.Components
{
	public class MissionDifficultyButton : MonoBehaviour
	{
		public GameObject checkMarkGo;
		public GameObject lockSpriteGo;
		public GameObject unlockEffectGo;
		
		public int difficulty;
		
		bool _isLocked;
		
		public void Init()
		{
			_isLocked = true;
			
			checkMarkGo.SetActive(false);
			
			MissionData data = Main.instance.myPlayerDataManager.playerData.missionData;
			
			if(data.availableDifficulty >= difficulty)
			{
				_isLocked = false;
			}
			
			lockSpriteGo.SetActive(_isLocked);
			unlockEffectGo.SetActive(false);
		}
		
		public void SetCheck(bool check)
		{
			checkMarkGo.SetActive(!_isLocked && check);
		}

		public void PlayUnlockAnimation()
		{
			unlockEffectGo.SetActive(true);
			lockSpriteGo.SetActive(false);
		}
		
		/// <summary>
		/// A locked button shows the localized difficulty-unavailable system message and stops
		/// before reaching MissionWindow.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		void OnClickMissionDifficultyButton()
		{
			if(_isLocked)
			{
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_DifficultyUnavailable), 5.0f);
				return;
			}
			
			MissionWindow missionWindow = WindowManager.instance.GetWindow<MissionWindow>();
			if(missionWindow != null)
			{
				missionWindow.OnClickMissionDifficultyButton(this);
			}
		}
	}
}
