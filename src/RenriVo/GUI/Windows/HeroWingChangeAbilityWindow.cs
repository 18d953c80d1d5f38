/*
 * Shows a wing equipment item with one ability row per stat it carries, plus the player's current
 * gem total. Init fills the grade sprite, thumbnail and name and hides every ability component. It
 * then initializes components in order for each stat flag the item has, and shows the upgrade
 * level when it is above zero. Update keeps the gem label in step with player data, and
 * ShowUpEffect replays the upgrade effect object.
 */
using UnityEngine;

using RenriVo.Base;
using Player.Hero;
using System;

namespace RenriVo.GUI.Windows {
public class HeroWingChangeAbilityWindow : RenriVo.GUI.BaseSystem.BaseWindow {
	public struct InitArguments
	{
		public Player.Hero.HeroEquipmentObject selectedEquipmentObject;
		public string heroId;
		public string InvenId;
	}

	public UISprite itemBackgroundSprite;
	public UITexture itemThumbnailTexture;
	public UILabel itemNameLabel;
	public UILabel totalGemLabel;
	public RenriVo.GUI.Components.HeroWingChangeAbilityComponent[] abilityComponents;
	public GameObject upEffectGo;
    public GameObject upgradeLevelGo;
    public UILabel upgradeLevelLabel;
	
	/// <summary>
	/// Kept from Init and passed to each ability component.
	/// </summary>
	HeroWingChangeAbilityWindow.InitArguments _initArgs;
	/// <summary>
	/// Holds the last gem value written to the label. It starts at 0, so the label is first written
	/// on the first frame the balance is not 0.
	/// </summary>
	private int lastGem;

	public HeroWingChangeAbilityWindow()
	{
	}

	public override void Init(object windowInitArg)
	{
		base.Init(windowInitArg);
		
		if (windowInitArg is HeroWingChangeAbilityWindow.InitArguments == false)
		{
			return;
		}
		HeroWingChangeAbilityWindow.InitArguments initArg = (HeroWingChangeAbilityWindow.InitArguments)windowInitArg;
		_initArgs = initArg;
		
		itemBackgroundSprite.spriteName = Player.Hero.HeroWing.GetGradeSpriteName(_initArgs.selectedEquipmentObject);
		itemThumbnailTexture.mainTexture = _initArgs.selectedEquipmentObject.heroEquipmentProductTable.thumbnail;
		itemNameLabel.text = _initArgs.selectedEquipmentObject.heroEquipmentProductTable.name;

		for (int i=0; i<abilityComponents.Length; i++)
		{
			abilityComponents[i].gameObject.SetActive(false);
		}

		int count = 0;
		// Enum values are walked in order, skipping the zero value and any flag not fully set in
		// the item's flags. For example, if A and C are set out of A, B, C, component 0 gets A and
		// component 1 gets C. Flags beyond the component count are dropped.
		foreach (Player.Hero.HeroWing.StatFlag statFlag in Enum.GetValues(typeof(Player.Hero.HeroWing.StatFlag)))
		{
			if (abilityComponents.Length <= count)
			{
				break;
			}

			Player.Hero.HeroWing.StatFlag itemStatFlag = Player.Hero.HeroWing.GetStatFlags(_initArgs.selectedEquipmentObject);

			if ((int)statFlag == 0 || (itemStatFlag & statFlag) != statFlag)
			{
				continue;
			}
			
			abilityComponents[count].Init (new RenriVo.GUI.Components.HeroWingChangeAbilityComponent.InitArguments() { equipmentObject = _initArgs.selectedEquipmentObject, statFlag = statFlag, heroId = _initArgs.heroId, invenId = _initArgs.InvenId });
			count++;
		}


		// 강화수치
		if(_initArgs.selectedEquipmentObject.upgradeLevel <= 0) 
		{
			// An upgrade level of 3 shows "+3"; zero or below hides the badge.
			upgradeLevelGo.SetActive(false);
		}
		else {
			upgradeLevelGo.SetActive(true);
			upgradeLevelLabel.text = "+" + _initArgs.selectedEquipmentObject.upgradeLevel.ToString();
		}

		upEffectGo.SetActive(false);
	}

	protected override void Update()
	{
		base.Update();

		int gemCur = Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem;

		if(lastGem != gemCur)
		{
			lastGem = gemCur;
			// "#,0" adds group separators: 12345 becomes 12,345 under a culture that groups with
			// commas.
			totalGemLabel.text = gemCur.ToString("#,0");
		}
	}
	
	public override void Close()
	{
		base.Close();
	}

	[Beebyte.Obfuscator.SkipRenameAttribute]
	private void OnClickCloseButton()
	{
		RenriVo.GUI.BaseSystem.WindowManager.instance.PopWindow();
	}

	public void ShowUpEffect()
	{
		// Turning the object off and then on restarts the effect, even if it was already active.
		upEffectGo.SetActive (false);
		upEffectGo.SetActive (true);
	}
}
}
