/*
 * Shows one mission button on the mission map. missionIds holds one id per difficulty, and Init
 * picks the current one, reads the player's progress and the mission table, clears the stars and
 * rings, then shows the locked, open or completed state. A special reward is shown either as an
 * atlas sprite (gem, aether) or as a thumbnail on a UITexture GameObject made at runtime, which
 * OnDestroy removes. Clicks go to MissionWindow, and SetSelected toggles the ring and open marker.
 */
using UnityEngine;
using System.Collections.Generic;

using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;

using Player;
using Player.Hero;
using Player.Mission;

using LocalizationSystem;
using RenriVo.AssistantSystem.J;

namespace RenriVo.GUI.Components
{
	public class MissionButton : MonoBehaviour
	{
		public GameObject lockStateGo;
		public GameObject openStateGo;
		public GameObject doneStateGo;
		public GameObject animationStateGo;
		
		public GameObject selectedRingGo;
		public GameObject mostProceededEffectGo;
		public GameObject mostProceededArrowGo;
		public GameObject starsGo;
		public GameObject starPresentGo;
		public GameObject specialRewardButtonGo;
		
		public UISprite specialRewardSprite;
		
		public UIPanel windowRefreshPanel;
		
		MissionType _missionType;
		
		/// <summary>
		/// Indexed by difficulty: entry i is this button's mission at difficulty i.
		/// </summary>
		public List<string> missionIds;
		
		public bool locked;
		public bool completed;
		public int starCount;
		
		/// <summary>
		/// Created on first need and reused by later refreshes.
		/// </summary>
		GameObject _specialRewardGameObjectForTexture = null;
		UITexture _specialRewardUITexture = null;
		
		int _currentDifficulty;
		
		/// <summary>
		/// For example, difficulty 2 reads missionIds[2]; an index past the end of the list throws.
		/// </summary>
		public string missionId
		{
			get
			{
				return missionIds[_currentDifficulty];
			}
		}
		
		/// <summary>
		/// Returns early, without touching visuals, when there is no progress record or no table
		/// entry. In the second case locked, completed and starCount are already updated.
		/// </summary>
		public void Init(int currentDifficulty)
		{
			_currentDifficulty = currentDifficulty;
			
			MissionData data = Main.instance.myPlayerDataManager.playerData.missionData;
			MissionProgressInfo progress = data.GetMissionProgressInfo(missionId);
			if(progress == null) return;
			
			locked = progress.isLocked;
			completed = progress.isComplete;
			starCount = progress.stars;
			
			Dictionary<string, MissionInfoTable> dic = MissionTable.instance.missionInfoTables;

			MissionInfoTable missionInfoTable = null;
			if(MissionTable.instance.missionInfoTables.ContainsKey(missionId))
			{
				missionInfoTable = dic[missionId];
			}
			else
			{
				return;
			}
			
			// All stars are cleared first so a refresh never keeps stars from an earlier state.
			for(int i = 0; i < starsGo.transform.childCount; ++i)
			{
				starsGo.transform.GetChild(i).gameObject.SetActive(false);
			}
			starPresentGo.SetActive(false);
			
			if(selectedRingGo != null)
			{
				selectedRingGo.SetActive(false);
			}

			if(openStateGo != null)
			{
				openStateGo.SetActive(false);
			}
			
			// Locked and completed together match no branch, so the state objects keep their
			// previous activity.
			if(locked && !completed)
			{
				lockStateGo.SetActive(true);
				doneStateGo.SetActive(false);
				animationStateGo.SetActive(false);
				
				SetSpecialRewardIcon(missionInfoTable);
			}
			else if(!locked && !completed)
			{
				lockStateGo.SetActive(false);
				doneStateGo.SetActive(false);
				animationStateGo.SetActive(false);
				
				SetSpecialRewardIcon(missionInfoTable);
			}
			else if(!locked && completed)
			{
				lockStateGo.SetActive(false);
				doneStateGo.SetActive(true);
				animationStateGo.SetActive(false);

				starPresentGo.SetActive(true);
				// Turns on the first starCount stars; for example, 2 stars activates children 0
				// and 1. starCount must not exceed the number of star children.
				for(int i = 0; i < starCount; ++i)
				{
					starsGo.transform.GetChild(i).gameObject.SetActive(true);
				}
				specialRewardButtonGo.SetActive(false);
			}
		}
		
		/// <summary>
		/// Makes the texture object once. Each call places it at the reward sprite's parent,
		/// position and scale so the thumbnail takes the sprite's slot, on the layer named 2DGUI.
		/// </summary>
		void CreateSpecialRewardTextureObject()
		{
			if(_specialRewardGameObjectForTexture == null)
			{
				_specialRewardGameObjectForTexture = new GameObject();
			}
			
			_specialRewardGameObjectForTexture.transform.parent = specialRewardSprite.gameObject.transform.parent;
			_specialRewardGameObjectForTexture.transform.localPosition = specialRewardSprite.gameObject.transform.localPosition;
			_specialRewardGameObjectForTexture.transform.localScale = specialRewardSprite.gameObject.transform.localScale;
			_specialRewardGameObjectForTexture.name = "SpecialRewardGO";
			_specialRewardGameObjectForTexture.SetActive(true);
			_specialRewardGameObjectForTexture.layer = LayerMask.NameToLayer("2DGUI");
			
			if(_specialRewardUITexture == null)
			{
				_specialRewardUITexture = _specialRewardGameObjectForTexture.AddComponent<UITexture>();
			}
			_specialRewardUITexture.shader = Shader.Find("Unlit/Transparent Colored");
		}

		/// <summary>
		/// The first positive field wins: gem, then aether, then equipment voucher, then exp stone
		/// grades 1 to 6. For example, gem 0 and aether 50 shows the aether sprite. Sprite branches
		/// hide the texture object, and texture branches hide the sprite. With no positive field,
		/// nothing changes.
		/// </summary>
		void SetSpecialRewardIcon(MissionInfoTable infoTable)
		{
			if(infoTable == null)
			{
				return;
			}
			
			if(infoTable.gemReward > 0)
			{
				specialRewardButtonGo.SetActive(true);
				specialRewardSprite.gameObject.SetActive(true);
				specialRewardSprite.spriteName = "CommonIcon_Resource_Gem";
				if(_specialRewardGameObjectForTexture != null) _specialRewardGameObjectForTexture.SetActive(false);
			}
			else if(infoTable.aetherReward > 0)
			{
				specialRewardButtonGo.SetActive(true);
				specialRewardSprite.gameObject.SetActive(true);
				specialRewardSprite.spriteName = "CommonIcon_Resource_Aether";
				if(_specialRewardGameObjectForTexture != null) _specialRewardGameObjectForTexture.SetActive(false);
			}
			else if(infoTable.equipmentVoucherCount > 0)
			{
				specialRewardButtonGo.SetActive(true);
				specialRewardSprite.gameObject.SetActive(false);
				CreateSpecialRewardTextureObject();
				// If no voucher table is found, the texture keeps whatever it showed before.
				HeroEquipmentVoucherTable equipmentVoucherTable = Player.Hero.HeroTable.instance.GetHeroEquipmentVoucherTable(infoTable.equipmentVoucherReward);
				if(equipmentVoucherTable != null)
				{
					_specialRewardUITexture.mainTexture = equipmentVoucherTable.thumbnail;
				}
			}
			else if(infoTable.heroExpStoneGrade1 > 0)
			{
				specialRewardButtonGo.SetActive(true);
				specialRewardSprite.gameObject.SetActive(false);
				CreateSpecialRewardTextureObject();
				// Grades are looked up by string key, "1" to "6", matching the field that fired.
				HeroExpStoneTable heroExpStoneTable = Player.Hero.HeroTable.instance.GetHeroExpStoneTable("1");
				if(heroExpStoneTable != null)
				{
					_specialRewardUITexture.mainTexture = heroExpStoneTable.thumbnail;
				}
			}
			else if(infoTable.heroExpStoneGrade2 > 0)
			{
				specialRewardButtonGo.SetActive(true);
				specialRewardSprite.gameObject.SetActive(false);
				CreateSpecialRewardTextureObject();
				HeroExpStoneTable heroExpStoneTable = Player.Hero.HeroTable.instance.GetHeroExpStoneTable("2");
				if(heroExpStoneTable != null)
				{
					_specialRewardUITexture.mainTexture = heroExpStoneTable.thumbnail;
				}
			}
			else if(infoTable.heroExpStoneGrade3 > 0)
			{
				specialRewardButtonGo.SetActive(true);
				specialRewardSprite.gameObject.SetActive(false);
				CreateSpecialRewardTextureObject();
				HeroExpStoneTable heroExpStoneTable = Player.Hero.HeroTable.instance.GetHeroExpStoneTable("3");
				if(heroExpStoneTable != null)
				{
					_specialRewardUITexture.mainTexture = heroExpStoneTable.thumbnail;
				}
			}
			else if(infoTable.heroExpStoneGrade4 > 0)
			{
				specialRewardButtonGo.SetActive(true);
				specialRewardSprite.gameObject.SetActive(false);
				CreateSpecialRewardTextureObject();
				HeroExpStoneTable heroExpStoneTable = Player.Hero.HeroTable.instance.GetHeroExpStoneTable("4");
				if(heroExpStoneTable != null)
				{
					_specialRewardUITexture.mainTexture = heroExpStoneTable.thumbnail;
				}
			}
			else if(infoTable.heroExpStoneGrade5 > 0)
			{
				specialRewardButtonGo.SetActive(true);
				specialRewardSprite.gameObject.SetActive(false);
				CreateSpecialRewardTextureObject();
				HeroExpStoneTable heroExpStoneTable = Player.Hero.HeroTable.instance.GetHeroExpStoneTable("5");
				if(heroExpStoneTable != null)
				{
					_specialRewardUITexture.mainTexture = heroExpStoneTable.thumbnail;
				}
			}
			else if(infoTable.heroExpStoneGrade6 > 0)
			{
				specialRewardButtonGo.SetActive(true);
				specialRewardSprite.gameObject.SetActive(false);
				CreateSpecialRewardTextureObject();
				HeroExpStoneTable heroExpStoneTable = Player.Hero.HeroTable.instance.GetHeroExpStoneTable("6");
				if(heroExpStoneTable != null)
				{
					_specialRewardUITexture.mainTexture = heroExpStoneTable.thumbnail;
				}
			}
		}

		/// <summary>
		/// Clears the texture, then destroys the GameObject that CreateSpecialRewardTextureObject
		/// made.
		/// </summary>
		void OnDestroy()
		{
			if(_specialRewardUITexture != null)
			{
				_specialRewardUITexture.mainTexture = null;
			}
			
			if(_specialRewardGameObjectForTexture != null)
			{
				Destroy(_specialRewardGameObjectForTexture);
			}
		}
		
		/// <summary>
		/// Passes this button to MissionWindow; nothing happens if that window is not open.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		void OnClickMissionButton()
		{
			MissionWindow missionWindow = null;
			missionWindow = WindowManager.instance.GetWindow<MissionWindow>();
			if(missionWindow == null) return;
			
			if(missionWindow != null)
			{
				missionWindow.OnClickMissionButton(this);
			}
		}
		
		[Beebyte.Obfuscator.SkipRename]
		void OnClickSpecialRewardButton()
		{
		}
		
		/// <summary>
		/// Removes the current popup from PopupManager; the argument is not used.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		void OnClickOkButtonOnPopup(object arg)
		{
			PopupManager.instance.Dequeue();
		}
		
		/// <summary>
		/// The open marker appears only when the button is selected and the mission is unlocked and
		/// not completed; deselecting always hides it.
		/// </summary>
		public void SetSelected(bool p_select = true)
		{
			if(selectedRingGo != null)
			{
				selectedRingGo.SetActive(p_select);
			}
			
			if(p_select)
			{
				if(openStateGo != null && locked == false && completed == false)
				{
					openStateGo.SetActive(true);
				}
			}
			else
			{
				if(openStateGo != null)
				{
					openStateGo.SetActive(false);
				}
			}
		}
		
		[Beebyte.Obfuscator.SkipRename]
		void AnimationIntervalCallback()
		{			
		}
	}
}
