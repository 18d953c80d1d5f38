/*
 * Fills a troop info window for one troop level: name and level, picture, description, DPS, hit
 * points and training cost shown as bars against a reference level of the same troop type, plus
 * attack and movement properties. Init and Close add nothing to the base window, so content
 * appears only when a caller passes a TroopProductTable to SetTroopInfo. SetTroopInfo computes the
 * reference values and hands each value to its own setter.
 */
using System.Linq;

using UnityEngine;
using Player.Troop;
using RenriVo.Base;
using RenriVo.GUI.BaseSystem;
using RenriVo.AssistantSystem.J;

namespace RenriVo.GUI.Windows
{
	public class TroopInfoWindow : RenriVo.GUI.BaseSystem.BaseWindow
	{
		#region Content
		
		private const int HOUR = 3600;
		private const int MINUTE = 60;
		
		#endregion
		
		#region UI Component
		public UILabel infoTitle;
		public UITexture troopPose;
		public UILabel troopDesc;
		public UILabel dpsLabel;
		public UISlider dpsProgressBar;
		public UILabel hpLabel;
		public UISlider hpProgressBar;
		public UISprite trainingCostTypeSprite;
		public UILabel trainingCostLabel;
		public UISlider trainingCostProgressBar;
		public UILabel favoriteTarget;
		public UILabel damageType;
		public UILabel target;
		public UILabel housingSpace;
		public UILabel trainingTime;
		public UILabel movementSpeed;
		
		#endregion
		
		#region Variables
		private float _maxBarScale;
		#endregion
		
		#region Implementation of BaseWindow
		
		#endregion
		
		#region Instance Methods
		
		public override void Init(object windowInitArg)
		{
			base.Init(windowInitArg);
		}
		
		public override void Close()
		{
			base.Close();
		}
		
		#endregion
		
		#region UI Handlers
		
		#endregion
		
		#region Button Actions
		
		[Beebyte.Obfuscator.SkipRename]
		void OnClickCloseButton()
		{
			WindowManager.instance.PopWindow(null);
		}
		
		#endregion
		
		#region Set Troop Infos
		
		public void SetTroopInfo(TroopProductTable currentTroopProductTable)
		{
			// A null table leaves the window's previous content untouched.
			if (currentTroopProductTable == null)
				return;
			
			// Collects every level of the same troop type from the troop table; the last one in
			// that enumeration serves as the maximum for all three bars.
			var productInfos = from troopInfos in TroopTable.instance.troopProductTables
				where (troopInfos.Value.troopResourceTable.troopType == currentTroopProductTable.troopResourceTable.troopType)
					select troopInfos.Value;
			
			var productInfo = productInfos.ToList();
			
			// DPS is attack damage divided by attack interval, rounded: 30 damage with an interval
			// of 1.5 gives 20.
			int maximumDps = Mathf.RoundToInt(productInfo[productInfo.Count - 1].attackDamage
			                                                / productInfo[productInfo.Count - 1].attackInterval);
			int maximumHp = productInfo[productInfo.Count - 1].hp;
			// Only the larger of nectar and aether is compared, both for the reference level and
			// for the current level.
			int maximumTrainingCost = Mathf.Max(productInfo[productInfo.Count - 1].trainNectar,
			                                    productInfo[productInfo.Count - 1].trainAether);

            int currentTrainingCost = Mathf.Max(currentTroopProductTable.trainNectar, currentTroopProductTable.trainAether);

            // Any positive nectar cost makes this a nectar troop; aether is chosen only when
            // trainNectar is 0 or less.
            NguiController.CostType costType = (currentTroopProductTable.trainNectar > 0 ?
                NguiController.CostType.NECTAR : NguiController.CostType.AETHER);
            if (costType == NguiController.CostType.NECTAR)
			{
				trainingCostTypeSprite.name = "CommonIcon_Resource_Nectar";
			}
			else
			{
				trainingCostTypeSprite.name = "CommonIcon_Resource_Aether";
			}
			
			SetTroopPose(currentTroopProductTable);
            SetTitle(currentTroopProductTable.name, 
                     currentTroopProductTable.level);
			SetTroopDesc(currentTroopProductTable.desc);
			SetDps(Mathf.RoundToInt(currentTroopProductTable.attackDamage / currentTroopProductTable.attackInterval), maximumDps);
			SetHp(currentTroopProductTable.hp, maximumHp);
			SetTrainingCost(currentTrainingCost, maximumTrainingCost, costType);
			SetProperty(currentTroopProductTable);
		}
		
		public void SetTroopPose(TroopProductTable currentTroopProductTable)
		{
			troopPose.mainTexture = currentTroopProductTable.troopPose;
		}
		
		public void SetTroopDesc(string desc)
		{
			troopDesc.text = desc;
		}
		
		public void SetTitle(string name, int level)
		{
			infoTitle.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Title_NameLevel),
			                               name,
			                               level);
		}
		
		public void SetDps(int currentDps, int maxDps)
		{
			dpsLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.TroopInfoWindow_Dps),
			                              currentDps);
			// The bar fills by current over reference: 20 DPS against a reference of 40 fills half
			// the bar.
			dpsProgressBar.sliderValue = currentDps / (float)maxDps;
		}
		
		public void SetHp(int currentHp, int maxHp)
		{
			hpLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.TroopInfoWindow_Hp),
			                             currentHp);
			hpProgressBar.sliderValue = currentHp / (float)maxHp;
		}
		
		public void SetTrainingCost(int currentTrainingCost, int maxTrainingCost, NguiController.CostType costType)
		{
			// The icon follows the cost type chosen in SetTroopInfo, not the raw cost values.
			if (costType == NguiController.CostType.NECTAR)
			{
				trainingCostTypeSprite.spriteName = "CommonIcon_Resource_Nectar";
			}
			else
			{
				trainingCostTypeSprite.spriteName = "CommonIcon_Resource_Aether";
			}
			trainingCostLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.TroopInfoWindow_TrainingCost),
			                                       currentTrainingCost);
			// A cost of 250 against a reference of 1000 gives a fill of 0.25.
			trainingCostProgressBar.sliderValue = currentTrainingCost / (float)maxTrainingCost;
		}
		
		public void SetProperty(TroopProductTable currentTroopProductTalbe)
		{
            favoriteTarget.text = currentTroopProductTalbe.localizedFavoriteTarget;
			

            // Chain attack takes precedence: a troop with a positive chainCount is labelled as
            // chain even if it is also a splash attacker.
            if (currentTroopProductTalbe.chainCount > 0)
            {
                damageType.text = LocalizationSystem.LocalizationTable.instance.GetString(
                    LocalizationSystem.LocalizationType.InfoWindow_ChainAttack);
            }
            else
            {
                damageType.text = currentTroopProductTalbe.isSplashAttack ?
                    LocalizationSystem.LocalizationTable.instance.GetString(
                        LocalizationSystem.LocalizationType.InfoWindow_TypeSplash) :
                    LocalizationSystem.LocalizationTable.instance.GetString(
                        LocalizationSystem.LocalizationType.InfoWindow_TypeSingle);
            }


			// Air and ground together give the both label and air alone gives the air label;
			// anything without air, including a troop with neither flag, gets the ground label.
			target.text = currentTroopProductTalbe.isAttackAir ? currentTroopProductTalbe.isAttackGround ? LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.InfoWindow_TypeBoth):
				LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.InfoWindow_TypeAir):
					LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.InfoWindow_TypeGround);
			housingSpace.text = currentTroopProductTalbe.housingSpace.ToString();
			// trainTime is turned into a short time string by the server timestamp helper.
			trainingTime.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(currentTroopProductTalbe.trainTime);

            movementSpeed.text = currentTroopProductTalbe.movementSpeed.ToString();
        }
		#endregion
	}
}
