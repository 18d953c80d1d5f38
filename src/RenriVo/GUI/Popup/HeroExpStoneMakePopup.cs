/*
 * Crafts higher-grade crystals from crystals one grade lower. Init takes a HeroExpStoneComponent
 * whose table is the grade to make, finds the make recipe and the lower-grade crystal, and sets up
 * one craft. RefreshStoneCnt keeps _makeCnt within what the owned lower-grade crystals allow and
 * redraws the counts and cost; the next and previous buttons step _makeCnt and then call it.
 * OnClickOkButton checks crystals and spends the resource. Complete then swaps crystals in
 * playerData, logs and tracks the craft, refreshes the equipment window's crystal list and queues
 * HeroExpStoneResultPopup.
 */
using UnityEngine;
using Player;
using Player.Hero;
using LocalizationSystem;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.Manager;
using RenriVo.GUI.Windows;
using RenriVo.Controller;

namespace RenriVo.GUI.Popup {
	public class HeroExpStoneMakePopup : BasePopup {

		public UILabel prevExpStoneNameLable;
		public UILabel prevExpStoneRequiredCntLabel;
		public UITexture prevExpStoneTexture;

		public UILabel nextExpStoneNameLabel;
		public UILabel nextExpStoneCntLabel;
		public UITexture nextExpStoneTexture;


		public UILabel makeExpStoneCntLabel;

		public UILabel makeExpStoneRequiredResourceCntLabel;
		public UISprite makeExpStoneRequiredResourceType;


		HeroExpStoneComponent _heroExpStoneComponent;
		HeroExpStoneMakeTable _heroExpStoneMakeTable = null;
		HeroExpStoneTable _prevHeroExpStoneTable = null;
		HeroExpStoneTable _nextHeroExpStoneTable = null;

		/// <summary>
		/// _makeCnt is how many to craft, _requiredCnt is the number of lower-grade crystals each
		/// craft uses, and _currentCnt is how many of those the player owns.
		/// </summary>
		int _makeCnt=0;
		int _requiredCnt=0;
		int _currentCnt=0;

		bool isOnclick=false;

		int _expStoneGrade=0;

		FiveRocksManager.RESOURCE_TYPE _usedResourceType = FiveRocksManager.RESOURCE_TYPE.NONE;

		public override void Init (object arg)
		{
			base.Init (arg);

			isOnclick = false;
			_heroExpStoneMakeTable = null;
			_requiredCnt = 0;
			_makeCnt = 0;

			_heroExpStoneComponent = (HeroExpStoneComponent)arg;

			if(_heroExpStoneComponent == null)
			{
				return;
			}
							
			_nextHeroExpStoneTable = _heroExpStoneComponent.heroExpStoneTable;
			// Grade 1 is never crafted here, so Init stops before any label or cost is set.
			if(_nextHeroExpStoneTable.grade == 1)
			{//1로부터 생성될 수 없으면
				// An early return leaves _requiredCnt at 0, which RefreshStoneCnt treats as having
				// nothing to craft.
				return;
			}

			_expStoneGrade = _nextHeroExpStoneTable.grade;

			_heroExpStoneMakeTable = HeroTable.instance.GetHeroExpStoneMakeTable(_nextHeroExpStoneTable.grade);
			if(_heroExpStoneMakeTable == null)
			{//생성 정보가 없으면
				return;
			}

			// Only the icon and the tracked resource type are set here; RefreshStoneCnt draws the
			// cost label.
			switch(_heroExpStoneMakeTable.costType)
			{
			case NguiController.CostType.GOLD:
				makeExpStoneRequiredResourceType.spriteName = "CommonIcon_Resource_Gold";
				_usedResourceType = FiveRocksManager.RESOURCE_TYPE.GOLD;
				break;
			case NguiController.CostType.NECTAR:
				makeExpStoneRequiredResourceType.spriteName = "CommonIcon_Resource_Nectar";
				_usedResourceType = FiveRocksManager.RESOURCE_TYPE.NECTAR;
				break;
			case NguiController.CostType.AETHER:
				makeExpStoneRequiredResourceType.spriteName = "CommonIcon_Resource_Aether";
				_usedResourceType = FiveRocksManager.RESOURCE_TYPE.AETHER;
				break;
			case NguiController.CostType.GEM:
				makeExpStoneRequiredResourceType.spriteName = "CommonIcon_Resource_Gem";
				_usedResourceType = FiveRocksManager.RESOURCE_TYPE.GEM;
				break;
			}

			// Starts at one craft; RefreshStoneCnt clamps this to 0 if the owned crystals cannot
			// cover even one.
			_makeCnt=1;
			_requiredCnt = _heroExpStoneMakeTable.prevStoneCnt;

			// Crafting grade N consumes grade N-1; for example, making grade 3 looks up the key
			// "2".
			_prevHeroExpStoneTable = HeroTable.instance.GetHeroExpStoneTable((_nextHeroExpStoneTable.grade - 1).ToString());

			if(_prevHeroExpStoneTable == null)
			{//생성전 크리스탈 정보가 없으면
				return;
			}

			_currentCnt =Main.instance.myPlayerDataManager.playerData.expStonesData.GetExpStonesCount(_prevHeroExpStoneTable.grade);

			//크리스탈 엑스트라 정보 세팅
			prevExpStoneNameLable.text = _prevHeroExpStoneTable.name;
			// Max keeps the shown requirement at one batch or more even when _makeCnt is 0; for
			// example, 7 owned, 3 each and 0 crafts shows '7/3'.
			prevExpStoneRequiredCntLabel.text = _currentCnt.ToString() + "/" + Mathf.Max(_requiredCnt * _makeCnt,_requiredCnt);
			prevExpStoneTexture.mainTexture = _prevHeroExpStoneTable.thumbnail;

			nextExpStoneNameLabel.text = _nextHeroExpStoneTable.name;
			nextExpStoneTexture.mainTexture = _nextHeroExpStoneTable.thumbnail;

			RefreshStoneCnt();
		}

		void RefreshStoneCnt(){
			if(_heroExpStoneMakeTable == null || _requiredCnt <= 0)
			{
				return;
			}
			// The most crafts the owned crystals allow; for example, 7 owned at 3 each gives 2.
			int expStoneCnt = _currentCnt / _requiredCnt;

			// Stepping below 1 wraps to the maximum and stepping above it wraps to 1; with a
			// maximum of 2, Prev from 1 gives 2 and Next from 2 gives 1.
			if(_makeCnt <= 0)
			{
				_makeCnt = expStoneCnt;
			}
			else if(_makeCnt > expStoneCnt)
			{
				_makeCnt = 1;
			}
			// The clamp handles a maximum of 0: a _makeCnt of 1 exceeds 0 and is set to 1, then
			// clamped to 0.
			_makeCnt= Mathf.Clamp(_makeCnt,0,_currentCnt/_requiredCnt);

			makeExpStoneCntLabel.text = _makeCnt.ToString();
			nextExpStoneCntLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Item_Count),_makeCnt);


			prevExpStoneRequiredCntLabel.text = _currentCnt.ToString() + "/" + Mathf.Max(_requiredCnt * _makeCnt,_requiredCnt);


			///// 비용 정보 표시
			bool isNotEnough = false;
			// The cost scales with crafts (for example, 100 per craft times 2 gives 200) and is
			// compared with the balance for the recipe's cost type.
			int cost = _heroExpStoneMakeTable.cost* _makeCnt;
			PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
			switch(_heroExpStoneMakeTable.costType)
			{
			case NguiController.CostType.GOLD:
				if(playerData.bgData.totalGold < cost)
				{
					isNotEnough = true;
				}
				break;
			case NguiController.CostType.NECTAR:
				if(playerData.bgData.totalNectar < cost)
				{
					isNotEnough = true;
				}
				break;
			case NguiController.CostType.AETHER:
				if(playerData.bgData.totalAether < cost)
				{
					isNotEnough = true;
				}
				break;
			case NguiController.CostType.GEM:
				if(playerData.basicData.gem < cost)
				{
					isNotEnough = true;
				}
				break;
			}

			// Red NGUI markup when the balance cannot cover the total.
			if(isNotEnough)
			{
				makeExpStoneRequiredResourceCntLabel.text = "[FF0000]"+cost;
			}
			else
			{
				makeExpStoneRequiredResourceCntLabel.text = cost.ToString();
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

		/// <summary>
		/// Requires enough crystals and a non-zero count before calling UseResource, which gets the
		/// same total that RefreshStoneCnt shows; if it returns false, the crystals are untouched
		/// and isOnclick stays false.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickOkButton(){

			if(isOnclick)
			{
				return;
			}

			if(_currentCnt < _makeCnt * _requiredCnt || _makeCnt==0)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Item_InsufficientCrystal),5f);
				return;
			}

			if(PopupHelper.instance.UseResource(_heroExpStoneMakeTable.costType,_heroExpStoneMakeTable.cost * _makeCnt,OnClickOkButton))
			{
				isOnclick = true;

				Complete();
			}
		}

		/// <summary>
		/// Removes _makeCnt times _requiredCnt lower-grade crystals and adds _makeCnt crafted ones;
		/// for example, 2 crafts at 3 each removes 6 and adds 2.
		/// </summary>
		void Complete()
		{
			//크리스탈 필요량
			Main.instance.myPlayerDataManager.playerData.expStonesData.UseExpStone(_prevHeroExpStoneTable.grade, _makeCnt * _requiredCnt);
			Main.instance.myPlayerDataManager.playerData.expStonesData.AddExpStone(_nextHeroExpStoneTable.grade, _makeCnt);

			NetworkManager.instance.RequestActionLogMakeExpStone(_heroExpStoneMakeTable.makeStoneGrade, _makeCnt);

			
			Main.instance.myPlayerDataManager.playerData.achievementData.AccumulateAchievementTargetCount("count_craftCrystal",_makeCnt);

			FiveRocksManager.instance.TrackCraftCrystal(_expStoneGrade,_makeCnt,_usedResourceType,_heroExpStoneMakeTable.cost * _makeCnt);

			// Dequeues this popup, refreshes the crystal list if the equipment window is open,
			// then queues the result popup with the crafted grade and count.
			OnClickCloseButton();
			HeroEquipmentManageWindow window = WindowManager.instance.GetWindow<HeroEquipmentManageWindow>();

			if(window!=null)
			{
				window.CreateExpStoneList();
			}
			HeroExpStoneResultPopup.InitArgs initArgs;
			initArgs = new HeroExpStoneResultPopup.InitArgs();
			initArgs.heroExpStoneTable = _nextHeroExpStoneTable;
			initArgs.makeCnt = _makeCnt;
			PopupManager.instance.Enqueue<HeroExpStoneResultPopup>(initArgs, BasePopup.PopupType.NORMAL);
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickCloseButton(){
			PopupManager.instance.Dequeue();
		}

		/// <summary>
		/// Next and Prev only change _makeCnt; RefreshStoneCnt applies the wrap and the clamp.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickNextButton(){
			_makeCnt++;
			RefreshStoneCnt();
		}
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickPrevButton(){
			_makeCnt--;
			RefreshStoneCnt();
		}
	}
}
