/*
 * Shows the outcome of an equipment upgrade. Init plays a sound, hides the result groups and
 * builds old-to-new texts for grade, damage, hit points and speed from the shared
 * HeroEquipmentObject. After one second, ShowEquipmentLabel reveals either the wing group or the
 * equipment group. The texts are built while upgradeLevel still holds the old level. Closing the
 * popup is where upgradeLevel is incremented and the equipment window is refreshed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Player.Hero;
using LocalizationSystem;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;
using RenriVo.Base;

namespace RenriVo.GUI.Popup {
	public class HeroEquipmentUpgradeResultPopup : BasePopup {

		public UILabel equiipmentNameLabel;
		public UISprite equipmentBg;
		public UITexture equipmentTexture;
		public UILabel equipmentUpgradeLeveLabel;
		public GameObject upgradeLevelGo;

		public GameObject equipmentGo;
		public GameObject wingGo;
		public UILabel equipmentGradeLabel;
		public UILabel equipmentDamageLabel;

		public UILabel wingGradeLabel;
		public UILabel wingDamageLabel;
		public UILabel wingHpLabel;
		public UILabel wingSpeedLabel;

		HeroEquipmentObject _heroEquipmentObject = null;

		HeroEquipmentUpgradePopup.InitArguments _initArgs;
		/// <summary>
		/// Texts are built in Init and read by the coroutine; hpText and speedText appear only in
		/// the wing group.
		/// </summary>
		string gradeText;
		string damageText;
		string hpText;
		string speedText;

		public override void Init (object arg)
		{
			base.Init (arg);

			_initArgs = (HeroEquipmentUpgradePopup.InitArguments)arg;

			// A null argument leaves every group as the prefab set it and starts no reveal
			// coroutine.
			if(_initArgs==null)
			{
				return;
			}
			if(Settings.instance.sound)
			{
				AudioController.Play("LevelUp");
			}
			_heroEquipmentObject = _initArgs.heroEquipmentObject;
			// All groups start hidden, so nothing shows until the one-second reveal.
			upgradeLevelGo.SetActive(false);
			equipmentGo.SetActive(false);
			wingGo.SetActive(false);

			if(_heroEquipmentObject!=null)
			{
				equiipmentNameLabel.text = _heroEquipmentObject.heroEquipmentProductTable.inboxName;
				equipmentTexture.mainTexture = _heroEquipmentObject.heroEquipmentProductTable.thumbnail;
				equipmentUpgradeLeveLabel.text = "+"+_heroEquipmentObject.nextUpgradeLevel.ToString();

				// Read before the close handler increments upgradeLevel, so the grade line reads,
				// for example, '2->3'.
				int prevUpgradeLevel = _heroEquipmentObject.upgradeLevel;
				int nextUpgradeLevel = _heroEquipmentObject.nextUpgradeLevel;


				int prevDamageValue=0;
				int nextDamageValue=0;
				int prevHpValue=0;
				int nextHpValue=0;
				float prevSpeedValue=0f;
				float nextSpeedValue=0f;

				if(_heroEquipmentObject.isWing)
				{//날개인경우
					prevDamageValue = _heroEquipmentObject.wingDamage;
					nextDamageValue = _heroEquipmentObject.nextWingDamage;
					prevHpValue = _heroEquipmentObject.wingHp;
					nextHpValue = _heroEquipmentObject.nextWingHp;

					prevSpeedValue = _heroEquipmentObject.wingSpeed;
					nextSpeedValue = _heroEquipmentObject.nextWingSpeed;

					// A wing stat with no current value (0 or less) gets an empty line instead of
					// a comparison.
					if(prevDamageValue > 0)
					{
						// The localized string supplies the leading part, and the appended ' ->
						// {1}' shows the new value in red, ended by NGUI's '[-]'.
						damageText = string.Format(LocalizationTable.instance.GetString(LocalizationType.Item_DmgIncrease)+" -> [FF0000]{1}[-]",prevDamageValue,nextDamageValue);
					}
					else
					{
						damageText = string.Empty;
					}

					if(prevHpValue > 0)
					{
						hpText = string.Format(LocalizationTable.instance.GetString(LocalizationType.Item_HpIncrease)+" -> [FF0000]{1}[-]",prevHpValue,nextHpValue);
					}
					else
					{
						hpText = string.Empty;
					}

					if(prevSpeedValue > 0f)
					{
						speedText = string.Format(LocalizationTable.instance.GetString(LocalizationType.Item_MoveIncrease)+" -> [FF0000]{1}[-]",prevSpeedValue,nextSpeedValue);
					}
					else
					{
						speedText = string.Empty;
					}

					equipmentBg.spriteName = _heroEquipmentObject.wingBgName;
				}
				else
				{//갑옷이나 밀리터리인 경우
					prevDamageValue = _heroEquipmentObject.GetFinalDamage(false);
					nextDamageValue = _heroEquipmentObject.GetNextUpgradeFinalDamage(false);
					prevHpValue = _heroEquipmentObject.GetFinalHp(false);
					nextHpValue = _heroEquipmentObject.GetNextUpgradeFinalHp(false);

					// Non-wing items show a single line in damageText: damage for weapons and hit
					// points for armor.
					if(_heroEquipmentObject.heroEquipmentProductTable.isWeapon)
					{
						damageText = string.Format(LocalizationTable.instance.GetString(LocalizationType.Item_DmgIncrease)+" -> [FF0000]{1}[-]",prevDamageValue,nextDamageValue);
					}
					else
					{
						damageText = string.Format(LocalizationTable.instance.GetString(LocalizationType.Item_HpIncrease)+" -> [FF0000]{1}[-]",prevHpValue,nextHpValue);
					}	
					equipmentBg.spriteName = _heroEquipmentObject.heroEquipmentProductTable.equipmentBgName;
				}
				// For example, upgradeLevel 2 and nextUpgradeLevel 3 give the star text followed
				// by ' 2->3', with the 3 in red.
				gradeText = string.Format(LocalizationTable.instance.GetString(LocalizationType.HeroInfoWindow_StarText)+" {0}->[FF0000]{1}[-]",prevUpgradeLevel,nextUpgradeLevel);

			}

			StartCoroutine(ShowEquipmentLabel());
		}

		IEnumerator ShowEquipmentLabel()
		{
			// WaitForSeconds counts scaled game time before revealing the labels.
			yield return new WaitForSeconds(1f);
			upgradeLevelGo.SetActive(true);

			// Wing results fill four labels, while other items fill only the grade and damage
			// labels.
			if(_heroEquipmentObject != null && _heroEquipmentObject.isWing )
			{
				wingGo.SetActive(true);

				wingGradeLabel.text = gradeText;
				wingDamageLabel.text = damageText;
				wingHpLabel.text = hpText;
				wingSpeedLabel.text = speedText;
			}
			else
			{
				equipmentGo.SetActive(true);
				equipmentGradeLabel.text = gradeText;
				equipmentDamageLabel.text = damageText;
			}
		}

		public override void Close ()
		{
			base.Close ();
		}

		public override void BackButton ()
		{
			OnClickCloseButton ();
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickOkButton(){
			OnClickCloseButton();
		}

		/// <summary>
		/// Both the OK button and back reach this, so either way of closing increments upgradeLevel
		/// once. A non-empty itemId means the upgrade started from a selected item and refreshes
		/// the item list; otherwise the equipped list is rebuilt.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickCloseButton(){
			HeroEquipmentManageWindow window = WindowManager.instance.GetWindow<HeroEquipmentManageWindow>();
			_heroEquipmentObject.upgradeLevel++;
			if(window!=null)
			{
				if(string.IsNullOrEmpty(_initArgs.itemId) == false)
				{//선택된 아이템 상황에서 업그레이드인 경우
					window.RefreshItemList();
				}
				else
				{//업그레이드 성공한 경우
					window.SetEquippedList();
				}
			}

			PopupManager.instance.Dequeue();
		}
	}
}
