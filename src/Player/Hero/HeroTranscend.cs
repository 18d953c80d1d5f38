/*
 * Decides whether a hero may break past its level cap, works out what the next break costs, and
 * carries out the break through a server round trip. GetLevelInfo turns the hero's grade and
 * transcendStep into the current and next level caps from the max-level table. GetMaxLevel and
 * CanTranscendBaseHero build on it, and CanTranscendHero adds hero-state checks before
 * RequestTranscendHero sends the request. ResponseTranscendHero then writes the server's new step
 * into player data, rebuilds the hero's effect, records the spent resource and deletes the
 * material hero. The cost helpers pick one resource per step and check it against, or deduct it
 * from, the local player data.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Player.Hero
{
	public class HeroTranscend
	{
		/// <summary>
		/// Resource paid for a transcend step; UNKNOWN marks that no matching cost row, or no
		/// positive cost in it, was found.
		/// </summary>
		public enum CostType
		{
			UNKNOWN,
			GOLD,
			NECTAR,
			AETHER,
			GEM,
		}

		/// <summary>
		/// Base resource path; CreateHeroTranscendEffectGo appends an optional "_Small" and then
		/// the step number.
		/// </summary>
		private static readonly string transcendEffectPathPrefix = "Effect/Hero_Transcend/Hero_Transcend";

		public const int MaxStep = 3;

		/// <summary>
		/// Returns only the current cap; when the grade has no transcend list, GetLevelInfo leaves
		/// it at the grade's base max level.
		/// </summary>
		public static int GetMaxLevel(BaseHeroObject heroObject)
		{
			int currentMaxLevel, nextMaxLevel;
			GetLevelInfo(heroObject, out currentMaxLevel, out nextMaxLevel);
			return currentMaxLevel;
		}

		/// <summary>
		/// Returns null whenever no effect should show: the quality setting disables it, the step
		/// is 0, the hero has no model, or the effect is for UI. Otherwise it returns a new
		/// instance that belongs to the caller.
		/// </summary>
		public static GameObject CreateHeroTranscendEffectGo(BaseHeroObject heroObject, bool forUI)
		{
			RenriVo.Base.GameQualityTable.GameQuailityRecord gameQuality = RenriVo.Base.GameQualityTable.instance.GetGameQualityRecordByType(RenriVo.Base.Settings.instance.gameQualityType);
			if (!gameQuality.transcendEffect) {
				return null;
			}

			if (heroObject.transcendStep <= 0 || heroObject.heroObjectGo == null) {
				return null;
			}

			if (forUI) {
				return null;
			}

			else {
				string path = transcendEffectPathPrefix;
				
				// Hero types containing "_man" (which also covers "_woman") use the smaller effect
				// variant; for example, step 2 on such a hero loads
				// "Effect/Hero_Transcend/Hero_Transcend_Small2".
				if (heroObject.heroProductTable.heroType.Contains("_man") || heroObject.heroProductTable.heroType.Contains("_woman")) {
					path += "_Small";
				}

				path += heroObject.transcendStep.ToString();
				
				GameObject originalGo = RenriVo.Manager.ResourceManager.instance.LoadResource<GameObject>(path);
				
				// A missing prefab for this step yields no effect rather than an error.
				if (originalGo == null) {
					return null;
				}
				
				GameObject go = UnityEngine.Object.Instantiate(originalGo) as GameObject;
				Transform rootBone = heroObject.compHeroObject.animatorBones[0];
				Transform parent = rootBone.parent;
				// Setting parent keeps the world pose, so the effect is first zeroed on the root
				// bone's parent and then moved under the root bone. It keeps that alignment while
				// following the bone's motion.
				go.transform.parent = parent;
				go.transform.localPosition = Vector3.zero;
				go.transform.localRotation = Quaternion.identity;
				go.transform.localScale = Vector3.one;
				go.transform.parent = rootBone;
				
				return go;
			}
		}

		/// <summary>
		/// True only when the hero type is transcendable, the hero sits exactly at its current cap,
		/// a higher cap exists for the next step, and HeroTable's unlock cap for this type reaches
		/// that next cap. Example: with caps [30,40,50], step 0, level 30 and unlock 40 this
		/// returns true; with unlock 35 it returns false.
		/// </summary>
		public static bool CanTranscendBaseHero(BaseHeroObject heroObject)
		{
			if (!heroObject.heroProductTable.heroTypeInfoTable.transcendable) {
				return false;
			}

			int currentMaxLevel, nextMaxLevel;
			GetLevelInfo(heroObject, out currentMaxLevel, out nextMaxLevel);
			
			int unlockMaxLevel;
			// A hero type missing from heroTypeToMaxLevel can never transcend.
			if (!HeroTable.instance.heroTypeToMaxLevel.TryGetValue(heroObject.heroProductTable.heroType, out unlockMaxLevel) || unlockMaxLevel < nextMaxLevel) {
				return false;
			}
			
			// At the last step the next cap repeats the current one, so the strict less-than stops
			// any further transcending.
			return (heroObject.level == currentMaxLevel && currentMaxLevel < nextMaxLevel);
		}

		/// <summary>
		/// Adds the state filters for owned heroes: limited, term-type and ship heroes are refused
		/// before the level checks run.
		/// </summary>
		public static bool CanTranscendHero(HeroObject heroObject)
		{
			if (heroObject.isLimited || heroObject.isTermHeroType || heroObject.state == HeroState.HERO_SHIP) {
				return false;
			}
			return CanTranscendBaseHero(heroObject);
		}

		/// <summary>
		/// Finds the cost row for the next step (transcendStep + 1) at the hero's grade and reports
		/// a single resource from it. Returns false with UNKNOWN and 0 when no row matches or the
		/// row has no positive cost.
		/// </summary>
		public static bool GetTranscendingCost(HeroObject heroObject, out CostType costType, out int costValue)
		{
			costType = CostType.UNKNOWN;
			costValue = 0;
			HeroTranscendCostTable costTable = null;
			// If several rows match both grade and step, the first one enumerated from the
			// dictionary is used.
			foreach (HeroTranscendCostTable table in HeroTable.instance.heroTranscendCostTables.Values) {
				if (table.grade == heroObject.heroProductTable.grade && table.step == (heroObject.transcendStep + 1)) {
					costTable = table;
					break;
				}
			}
			
			if (costTable == null) {
				return false;
			}
			
			// Only one resource is charged: gold wins over nectar, nectar over aether, and aether
			// over gem, so a row with gold 100 and gem 5 reports GOLD 100.
			if (0 < costTable.goldCost) {
				costType = CostType.GOLD;
				costValue = costTable.goldCost;
			}
			
			else if (0 < costTable.nectarCost) {
				costType = CostType.NECTAR;
				costValue = costTable.nectarCost;
			}
			
			else if (0 < costTable.aetherCost) {
				costType = CostType.AETHER;
				costValue = costTable.aetherCost;
			}
			
			else if (0 < costTable.gemCost) {
				costType = CostType.GEM;
				costValue = costTable.gemCost;
			}
			
			else {
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// Icon names for the cost display; UNKNOWN maps to an empty name.
		/// </summary>
		public static string GetTranscendingCostSpriteName(CostType costType)
		{
			switch (costType) {
				case CostType.GOLD: return "CommonIcon_Resource_Gold";
				case CostType.NECTAR: return "CommonIcon_Resource_Nectar";
				case CostType.AETHER: return "CommonIcon_Resource_Aether";
				case CostType.GEM: return "CommonIcon_Resource_Gem";
				default: return string.Empty;
			}
		}

		// 현재 영웅이 돌파하였을 떄와 돌파하지 못했을 때 각각 도달 가능한, 돌파 최대 레벨을 반환
		public static bool GetLevelInfo(BaseHeroObject heroObject, out int currentMaxLevel, out int nextMaxLevel)
		{
			// Both caps start at the grade's base max level and stay there, with false returned,
			// when the grade has no transcend list. Otherwise index transcendStep gives the
			// current cap and transcendStep + 1 gives the next, each clamped to the last entry.
			HeroProductTable productTable = heroObject.heroProductTable;
			HeroMaxLevelTable maxLevelTable = HeroTable.instance.heroMaxLevelTable;
			currentMaxLevel = nextMaxLevel = HeroTable.instance.GetHeroMaxLevel(productTable.grade);
			
			List<int> transcendMaxLevels;
			if (!maxLevelTable.transcendMaxLevelsDictionary.TryGetValue(heroObject.heroProductTable.grade, out transcendMaxLevels)) {
				return false;
			}
			
			// Example: with the list [30,40,50] and step 2, the current cap is 50. Step 3 is past
			// the end, so the next cap is also 50, which CanTranscendBaseHero reads as no further
			// step.
			currentMaxLevel = heroObject.transcendStep < transcendMaxLevels.Count ? transcendMaxLevels[heroObject.transcendStep] : transcendMaxLevels[transcendMaxLevels.Count - 1];
			int nextTranscendStep = heroObject.transcendStep + 1;
			nextMaxLevel = nextTranscendStep < transcendMaxLevels.Count ? transcendMaxLevels[nextTranscendStep] : transcendMaxLevels[transcendMaxLevels.Count - 1];
			
			return true;
		}
		//heroType에 해당하는 영웅 최대 transcentStep 반환
		public static int GetMaxTranscendStep(BaseHeroObject heroObject) 
		{
			// Returns zero for non-transcendable types and for grades without a transcend list.
			if (!heroObject.heroProductTable.heroTypeInfoTable.transcendable) {
				return 0;
			}
			HeroMaxLevelTable maxLevelTable = HeroTable.instance.heroMaxLevelTable;
			List<int> transcendMaxLevels;
			if (!maxLevelTable.transcendMaxLevelsDictionary.TryGetValue(heroObject.heroProductTable.grade, out transcendMaxLevels)) {
				return 0;
			}
			// Counts the non-zero caps and subtracts one for the untranscended entry; for example,
			// [30,40,50,0] gives 2. A list of only zeros gives -1.
			return System.Linq.Enumerable.Count(transcendMaxLevels, (int transcendLevel) => { return transcendLevel != 0; }) - 1;
		}

		/// <summary>
		/// Returns true once the request is sent, not when transcending succeeds; the outcome
		/// arrives later through callback via ResponseTranscendHero. Null heroes, or a target that
		/// fails CanTranscendHero, send nothing.
		/// </summary>
		public static bool RequestTranscendHero(HeroObject target, HeroObject materialHeroObject, System.Action<HeroObject> callback)
		{
			if (target == null) {
				return false;
			}
			
			if (materialHeroObject == null) {
				return false;
			}
			
			if (!CanTranscendHero(target)) {
				return false;
			}
			

			
			// 서버한테 요청
			RenriVo.Manager.NetworkManager.instance.RequestTranscedHero(target.id, materialHeroObject.id, (ServerErrorType errorType, Dictionary<string, object> dic) => {
				ResponseTranscendHero(errorType, dic, callback, target, materialHeroObject);
			});
			return true;
		}

		/// <summary>
		/// Returns true when the player cannot pay costValue. If storage capacity is below the
		/// cost, a system message shows regardless of showPopup, since that amount can never be
		/// held. Otherwise a shortfall opens a purchase popup for the difference, but only when
		/// showPopup is set. UNKNOWN returns false.
		/// </summary>
		public static bool CheckNotEnoughResource(CostType costType, int costValue, bool showPopup, RenriVo.AssistantSystem.J.JWWW.DelegateCallbackNoParam popupCallback)
		{
			PlayerData playerData = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData;
			switch (costType) {
				case CostType.GOLD: {
					if (playerData.bgData.totalGoldCapacity < costValue) {
						RenriVo.GUI.NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NotEnoughGold2), 5);
						return true;
					}
					else if (playerData.bgData.totalGold < costValue) {
						if (showPopup) {
							// Shortfall example: a cost of 500 gold with 300 on hand and a
							// capacity of 1000 asks for 200.
							RenriVo.GUI.Popup.PopupHelper.instance.NeedResourcePopup(costValue - playerData.bgData.totalGold, ToNguiControllerCostType(costType), popupCallback);
						}
						return true;
					}
				}
				break;
				case CostType.NECTAR: {
					if (playerData.bgData.totalNectarCapacity < costValue) {
						RenriVo.GUI.NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NotEnoughNectar2), 5);
						return true;
					}
					else if (playerData.bgData.totalNectar < costValue) {
						if (showPopup) {
							RenriVo.GUI.Popup.PopupHelper.instance.NeedResourcePopup(costValue - playerData.bgData.totalNectar, ToNguiControllerCostType(costType), popupCallback);
						}
						return true;
					}
				}
				break;
				case CostType.AETHER: {
					if (playerData.bgData.totalAetherCapacity < costValue) {
						RenriVo.GUI.NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NotEnoughAetherCapacity), 5);
						return true;
					}
					else if (playerData.bgData.totalAether < costValue) {
						if (showPopup) {
							RenriVo.GUI.Popup.PopupHelper.instance.NeedResourcePopup(costValue - playerData.bgData.totalAether, ToNguiControllerCostType(costType), popupCallback);
						}
						return true;
					}
				}
				break;
				// Gems have no capacity limit here, and the gem popup takes no amount or callback.
				case CostType.GEM: {
					if (playerData.basicData.gem < costValue) {
						if (showPopup) {
							RenriVo.GUI.Popup.PopupHelper.instance.NeedGemPopup();
						}
						return true;
					}
				}
				break;
			}

			return false;
		}

		/// <summary>
		/// Deducts from the local player data only; the server is not contacted here. UNKNOWN
		/// deducts nothing.
		/// </summary>
		public static void SpendResource(CostType costType, int costValue)
		{
			PlayerData playerData = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData;
			switch (costType) {
				case CostType.GOLD: playerData.bgData.SpendGold(costValue); break;
				case CostType.NECTAR: playerData.bgData.SpendNectar(costValue); break;
				case CostType.AETHER: playerData.bgData.SpendAether(costValue); break;
				case CostType.GEM: playerData.basicData.UseGem(costValue); break;
			}
		}
		
		/// <summary>
		/// Maps to the GUI's cost enum used by the popups; UNKNOWN becomes NONE.
		/// </summary>
		private static RenriVo.GUI.NguiController.CostType ToNguiControllerCostType(CostType costType)
		{
			switch (costType) {
				case CostType.GOLD: return RenriVo.GUI.NguiController.CostType.GOLD;
				case CostType.NECTAR: return RenriVo.GUI.NguiController.CostType.NECTAR;
				case CostType.AETHER: return RenriVo.GUI.NguiController.CostType.AETHER;
				case CostType.GEM: return RenriVo.GUI.NguiController.CostType.GEM;
			}
			return RenriVo.GUI.NguiController.CostType.NONE;
		}
		/// <summary>
		/// Hides the progress dialog first, so every path, including failures, releases it. Errors
		/// and missing data invoke the callback with null.
		/// </summary>
		private static void ResponseTranscendHero(ServerErrorType errorType, Dictionary<string, object> dic, System.Action<HeroObject> transcendCallback, HeroObject targetHeroObject, HeroObject materialHeroObject) 
		{
			RenriVo.GUI.NguiController.instance.HideProgressDialog(false);
			if (errorType != ServerErrorType.SUCCESS) {
				if (transcendCallback != null) {
					transcendCallback(null);
				}
				return;
			}
			
			Dictionary<string, object> dicData = dic;
			if (dicData == null) {
				if (transcendCallback != null) {
					transcendCallback(null);
				}
				return;
			}
			
			// update data
			HeroObject resultHeroObject = null;
			// Without the updated step key the hero is left unchanged and nothing is logged, but
			// the material hero is still removed below.
			if (dicData.ContainsKey("updated_transcend_step")) {
				resultHeroObject = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(targetHeroObject.id);
				// The server's step replaces the local one, and the effect is rebuilt to match it.
				resultHeroObject.transcendStep = System.Convert.ToInt32(dicData["updated_transcend_step"]);
				resultHeroObject.InitTranscendEffect(false);
			}
			
			// FiveRocks Logging
			if (resultHeroObject != null) {
				CostType costType;
				int costValue;
				// Looks up the cost from targetHeroObject's step as it stands at this point; an
				// UNKNOWN type falls to the default case and is logged as GEM.
				GetTranscendingCost(targetHeroObject, out costType, out costValue);
				RenriVo.Manager.FiveRocksManager.RESOURCE_TYPE resourceType = RenriVo.Manager.FiveRocksManager.RESOURCE_TYPE.NONE;
				switch (costType) {
				case CostType.GOLD:
					resourceType = RenriVo.Manager.FiveRocksManager.RESOURCE_TYPE.GOLD;
					break;
				case CostType.NECTAR:
					resourceType = RenriVo.Manager.FiveRocksManager.RESOURCE_TYPE.NECTAR;
					break;
				case CostType.AETHER:
					resourceType = RenriVo.Manager.FiveRocksManager.RESOURCE_TYPE.AETHER;
					break;
				default:
					resourceType = RenriVo.Manager.FiveRocksManager.RESOURCE_TYPE.GEM;
					break;
				}
				RenriVo.Manager.FiveRocksManager.instance.TrackTranscendHero(materialHeroObject.heroProductTable.heroTypeInfoTable.heroType, resultHeroObject.transcendStep, resourceType, costValue);
				
				// Term-type heroes do not count toward the transcend achievement.
				if (!resultHeroObject.isTermHeroType) {
					RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.achievementData.AccumulateAchievementTargetCount("count_transcendHero", 1);
				}
			}
			
			// The material hero is removed from local data on every successful response.
			materialHeroObject.heroData.DestroyHeroObject(materialHeroObject.id);
			
			RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.ResetHeroRankingListConnectedTime();
			
			if (transcendCallback != null) {
				// The callback receives the target that was passed in, not the object fetched by
				// id.
				transcendCallback(targetHeroObject);
			}
		}
	}
}
