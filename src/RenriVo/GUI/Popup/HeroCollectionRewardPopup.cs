/*
 * Shows the rewards of a hero's collection in up to seven reward rows. Init always fills the first
 * two rows. It shows the two equipment set rows only when the hero type has at least one non-empty
 * equipment list, and one transcend row for each step reached, up to three. It then lays out the
 * grid again and resets the scroll panel. checkEquipmentSlotMax reads the hero table to supply the
 * equipment check.
 */
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using Player.Hero;
using UnityEngine;

namespace RenriVo.GUI.Popup
{
	public class HeroCollectionRewardPopup : BasePopup
	{
		public UILabel popupTitleLabel;
		public GameObject[] rewardComponent;
		public GameObject fireWorkEffect;
		public UIDraggablePanel itemListPanel;
		public UIGrid itemGrid;

		public struct InitArguments
		{
			public string heroName;
			public HeroCollectionObject heroCollection;
			public int maxTranscendStep;
		}

		public override void Init(object arg)
		{
			base.Init(arg);

			// InitArguments is a struct, so the type is checked before unboxing. Any other
			// argument leaves the popup as it was.
			if (!(arg is InitArguments))
				return;
			InitArguments argument = (InitArguments)arg;

			popupTitleLabel.text = argument.heroName;

			// rewardComponent must hold at least seven entries: 0–1 always shown, 2–3 for
			// equipment sets, 4–6 for transcend steps.
			rewardComponent [0].GetComponent<HeroCollectionRewardComponent> ().init (argument.heroCollection, HeroCollectionObject.CompensateType.GET);
			rewardComponent [1].GetComponent<HeroCollectionRewardComponent> ().init (argument.heroCollection, HeroCollectionObject.CompensateType.MLV);
			rewardComponent [2].gameObject.SetActive (checkEquipmentSlotMax (argument.heroCollection.heroType) > 0);
			if (checkEquipmentSlotMax (argument.heroCollection.heroType) > 0)
				rewardComponent [2].GetComponent<HeroCollectionRewardComponent> ().init (argument.heroCollection, HeroCollectionObject.CompensateType.FSET);
			rewardComponent [3].gameObject.SetActive (checkEquipmentSlotMax (argument.heroCollection.heroType) > 0);
			if (checkEquipmentSlotMax (argument.heroCollection.heroType) > 0)
				rewardComponent [3].GetComponent<HeroCollectionRewardComponent> ().init (argument.heroCollection, HeroCollectionObject.CompensateType.ASET);
			// Each transcend row shows once maxTranscendStep reaches its step. For example, a
			// value of 2 shows rows 4 and 5 and hides row 6.
			if (argument.maxTranscendStep >= 1) {
				rewardComponent [4].SetActive (true);
				rewardComponent [4].GetComponent<HeroCollectionRewardComponent> ().init (argument.heroCollection, HeroCollectionObject.CompensateType.TRS1);
			} else
				rewardComponent [4].SetActive (false);
			if (argument.maxTranscendStep >= 2) {
				rewardComponent [5].SetActive (true);
				rewardComponent [5].GetComponent<HeroCollectionRewardComponent> ().init (argument.heroCollection, HeroCollectionObject.CompensateType.TRS2);
			} else
				rewardComponent [5].SetActive (false);
			if (argument.maxTranscendStep >= 3) {
				rewardComponent [6].SetActive (true);
				rewardComponent [6].GetComponent<HeroCollectionRewardComponent> ().init (argument.heroCollection, HeroCollectionObject.CompensateType.TRS3);
			} else
				rewardComponent [6].SetActive (false);

			fireWorkEffect.SetActive(false);

			// The grid is laid out again after rows are switched on or off, and the scroll view
			// returns to its start.
			itemGrid.Reposition ();
			itemListPanel.ResetPosition ();
		}

		public override void Close()
		{
			base.Close();
			fireWorkEffect.SetActive(false);
		}

		public override void BackButton()
		{
			OnClickCloseButton();
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickCloseButton()
		{
			PopupManager.instance.Dequeue();
		}

		/// <summary>
		/// Counts how many of the hero type's four equipment lists are non-empty, giving a value
		/// from 0 to 4. Init only checks whether the count is above 0.
		/// </summary>
		public int checkEquipmentSlotMax(string heroType)
		{
			HeroTypeInfoTable heroTypeAllTable = HeroTable.instance.GetHeroTypeInfoTable(heroType);
			int slotCount = 0;


			if (heroTypeAllTable.heroEquipmentList1.Count > 0)
				slotCount++;
			if (heroTypeAllTable.heroEquipmentList2.Count > 0)
				slotCount++;
			if (heroTypeAllTable.heroEquipmentList3.Count > 0)
				slotCount++;
			if (heroTypeAllTable.heroEquipmentList4.Count > 0)
				slotCount++;
			

			return slotCount;

		}
	}
}
