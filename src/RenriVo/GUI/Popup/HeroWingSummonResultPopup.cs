/*
 * Shows the wing equipment just summoned and lets the player summon again from the same popup.
 * Init fills the name, thumbnail and background at once and hides the upgrade level and wing
 * stats. It then starts a coroutine that reveals them one second later. A retry checks inventory
 * space and gems and sends the summon request. When the callback returns a wing, it restarts the
 * GameObject and calls Init again with the new item, keeping the voucher mode, while
 * _isSummonTried blocks further retries as long as a request is pending.
 */
using System.Collections;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;
using Player;
using Player.Hero;
using Player.Inbox;
using Player.Inventory;
using Player.Vip;
using RenriVo.GUI.Components;
using LocalizationSystem;
using UnityEngine;

namespace RenriVo.GUI.Popup
{
	public class HeroWingSummonResultPopup : BasePopup 
	{
		/// <summary>
		/// Adds the voucher flag to the equipment upgrade popup's arguments. The new modifier hides
		/// the inherited member of the same name.
		/// </summary>
		public new class InitArguments : HeroEquipmentUpgradePopup.InitArguments
		{
			public bool isVoucher;
		}
		
		public UILabel equiipmentNameLabel;
		public UISprite equipmentBg;
		public UITexture equipmentTexture;
		public UILabel equipmentUpgradeLeveLabel;

		public GameObject upgradeLevelGo;
		
		public GameObject wingGo;
		
		public UILabel wingStatusLabel;
		public UILabel gemPriceLabel;
		
		public GameObject normalButtonRoot;
		public GameObject voucherButtonRoot;
		public GameObject discountGo;
		public UILabel discountLabel;
		public GameObject vipGo;

        HeroEquipmentObject _heroEquipmentObject;
        InitArguments _initArgs;
        
        bool _isSummonTried;
		
        public override void Init (object arg)
		{
			base.Init (arg);
			// This is a class cast, so a null arg gives null and stops below, while an argument of
			// another type throws.
			_initArgs = (InitArguments)arg;
			
			if(_initArgs == null)
			{
                return;
			}
			
			//Sound
			if(Settings.instance.sound)
			{
				AudioController.Play("LevelUp");
			}
			
			_heroEquipmentObject = _initArgs.heroEquipmentObject;
			// 이미 소환한 장비가 들어오기 때문에 null체크 없이 활용해도 되겠지만
			// 서버에서 오류가 발생 시 null참조 에러가 날 수 있으므로 최소한 한 번은 null 체크를 통해 클라의 안정성을높여줍니다.
			if( null != _heroEquipmentObject )
			{
				equiipmentNameLabel.text = _heroEquipmentObject.heroEquipmentProductTable.inboxName;
				equipmentTexture.mainTexture = _heroEquipmentObject.heroEquipmentProductTable.thumbnail;
				
				equipmentBg.spriteName = _heroEquipmentObject.wingBgName;
				equipmentUpgradeLeveLabel.text = "+" + _heroEquipmentObject.upgradeLevel.ToString();
			}
			
			upgradeLevelGo.SetActive(false);
			
			wingGo.SetActive(false);
			
			gemPriceLabel.text = HeroWing.GetSummonCost().ToString();
			// The price turns red when the gem balance is below the summon cost.
			gemPriceLabel.color = Main.instance.myPlayerDataManager.playerData.basicData.gem < HeroWing.GetSummonCost() ? UnityEngine.Color.red : UnityEngine.Color.white;

			// Voucher mode swaps the button set. It shows a discount tag only while a summon event
			// reports a discount. It shows a VIP tag only when the VIP effect is on and the
			// grade's premium wing summon bonus is above zero.
			if(_initArgs.isVoucher)
			{
				normalButtonRoot.SetActive(false);
				voucherButtonRoot.SetActive(true);
				
				string productID;
				int eventDiscount;
                if(HeroWing.GetSummonEventInfo(out productID, out eventDiscount))
				{
					discountGo.SetActive(true);
					discountLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_Discount), eventDiscount);
				}
				else
				{
					discountGo.SetActive(false);
				}
				
				PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
				VipRewardTable vipRewardTable = VipTable.instance.GetVipRewardTable(playerData.vipData.grade);
				if(playerData.vipData.isVipEffectOn && 
				   vipRewardTable != null &&
				   vipRewardTable.premiumWingSummonCountBonus > 0)
				{
					vipGo.SetActive(true);
				}
				else
				{
					vipGo.SetActive(false);
				}
			}
			else
			{
				normalButtonRoot.SetActive(true);
				voucherButtonRoot.SetActive(false);
			}
			
			StartCoroutine(ShowEquipmentLabel());
		}
			
		IEnumerator ShowEquipmentLabel()
		{
			// After one second, the upgrade level appears only for levels above zero, and the wing
			// stats text is filled in.
			yield return new UnityEngine.WaitForSeconds(1f);
			
            if( null != _heroEquipmentObject )
            {
				if(_heroEquipmentObject.upgradeLevel > 0)
				{
					upgradeLevelGo.SetActive(true);
				}
				
				wingGo.SetActive(true);
				wingStatusLabel.text = _heroEquipmentObject.currentWingStatText;
			}
		}
		
		public override void Close ()
		{
			base.Close ();
		}
		
		public override void BackButton()
		{
			OnClickCloseButton();
		}
		
		[Beebyte.Obfuscator.SkipRenameAttribute]
		void OnClickOkButton()
		{
			OnClickCloseButton();
		}
		
		[Beebyte.Obfuscator.SkipRenameAttribute]
		void OnClickCloseButton()
		{
			PopupManager.instance.Dequeue();
        }
		
        [Beebyte.Obfuscator.SkipRenameAttribute]
        public void OnClickRetryButton()
        {
			// Ignores taps while a request is pending. RetrySummonWing clears the flag on every
			// path that sends no request, and SummonWingCallback clears it otherwise.
			if(_isSummonTried == true)
			{
				return;
			}
			
			_isSummonTried = true;
			RetrySummonWing();
        }

		void RetrySummonWing()
		{
			PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
            if(playerData.inventoryData.availableSpace > 0)
            {
                if(playerData.basicData.gem >= HeroWing.GetSummonCost())
                {
                    // 서버 요청 공간
                    HeroWing.RequestSummon(SummonWingCallback);
                    // Returns early, so the flag stays set until the callback arrives.
                    return;
                }
                else
                {
					// The counts in the wing window are refreshed before this popup closes and the
					// need-gem popup opens.
					HeroWingWindow window = RenriVo.GUI.BaseSystem.WindowManager.instance.GetWindow<HeroWingWindow>();
					window.RefreshEquipCount();
					
                    PopupManager.instance.Dequeue();
                    PopupHelper.instance.NeedGemPopup();
                }
            }
            else
            {
				// 인벤토리 칸이 마지막칸일 경우 팝업 안 뜨는 문제 수정
                if(playerData.inventoryData.inventorySlotCount >= ConfigDataTable.instance.equipmentLimitMaxCount)
                {
					// When the inventory cannot grow any further, only a five-second system
					// message shows and the popup stays open. Otherwise the popup closes and the
					// slot purchase prompt asks for one slot.
					NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MyHeroWindow_PurchaseInventorySlotMaxWarning), 5.0f);
                }
                else
                {
					HeroWingWindow window = RenriVo.GUI.BaseSystem.WindowManager.instance.GetWindow<HeroWingWindow>();
					window.RefreshEquipCount();
					
					PopupManager.instance.Dequeue();
                    NguiController.instance.ShowNotEnoughInvenSlotPopup(1, null);
                }
            }
			
			_isSummonTried = false;
		}

        void SummonWingCallback(InventoryItem summonedWing)
        {
			// The flag is cleared first, so a later retry works even when no wing came back.
			_isSummonTried = false;
			HeroWingWindow window = RenriVo.GUI.BaseSystem.WindowManager.instance.GetWindow<HeroWingWindow>();
			window.RefreshEquipCount();
			
            if(summonedWing == null)
            {
                return;
            }

            // 바로 Updated 메서드 불릴 수 있도록 
            gameObject.SetActive(false);
            // Deactivating also stops coroutines started on this object. A ShowEquipmentLabel
            // still waiting from the previous Init therefore cannot reveal the old item.
            gameObject.SetActive(true);
			
			InitArguments arg = new InitArguments();
			arg.heroEquipmentObject = summonedWing.heroEquipmentObject;
			arg.isVoucher = _initArgs.isVoucher;
			// Init plays the level-up sound again and restarts the delayed reveal for the new
			// wing.
			Init(arg);
        }
	}
}
