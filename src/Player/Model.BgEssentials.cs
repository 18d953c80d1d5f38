/*
 * Gathers the shared vocabulary for buildings: callback delegate shapes, the building-type and
 * target-category enums, result codes for training, rebuilding, removing, repairing and upgrading,
 * and one interface per capability a building can have. Most timed capabilities pair a start
 * method with cancel and finish-now methods and expose a start time, a remaining time, a display
 * string and a progress value. A caller can therefore drive any of these timed actions the same
 * way. A building gains a capability by implementing the matching interface.
 */
using System.Collections.Concurrent;
using Beebyte.Obfuscator;
using Player.Bg;
using Player.Bg.Interface;
using Player.Common;
using Player.Common.Interface;
using Player.Hero;
using Player.Troop;
using RenriVo.AssistantSystem;
using RenriVo.AssistantSystem.J;
using UnityEngine;

namespace Player
{
	namespace Bg
	{
		#region -------------------------------------------------- DELEGATES -------------------------------------------------

		public delegate void CallbackDelegate();
		/// <summary>
		/// Callback that receives the building it concerns, so one handler can serve many building
		/// objects.
		/// </summary>
		public delegate void CallbackBgObjectDelegate(BgObject bgObject);
		#endregion

		#region -------------------------------------------------- ENUMS --------------------------------------------------
		/// <summary>
		/// NONE is the zero value, so an unset field of this type reads as no category.
		/// </summary>
		[Skip]
		public enum BgTargetCategoryType
		{
			NONE,
			NORMAL,
			DEFENSE,
			RESOURCE,
			WALL
		}

		/// <summary>
		/// Each member's value comes from its position in the list, as the trailing comments
		/// record. Inserting a member shifts every later value, including LENGTH and ALL. NONE is
		/// 0, so default(BgType) means no building.
		/// </summary>
		[Skip]
		public enum BgType
		{
			NONE, 							// 0

			//	Defense				 	// 1
			ARCHERTOWER, 					// 1
			CANNON,	 						// 2
			WIZARDHAND,						// 3
			AIRDEFENSE, 					// 4
			MORTAR, 						// 5
			TESLA,							// 6

			//	Resource 				// 7
			FARM,							// 7
			GOLDMINE,						// 8
			AETHERSPRING,					// 9

			//	Army 	  				// 10
			BARRACK,						// 10

			//	Tech 		  			// 11
			LABORATORY,						// 11
			HEROTEMPLE,						// 12

			//	Wall		  			// 13
			WALL,							// 13
			HEROSHIP,						// 14

			//	Storage					// 15
			GOLDSTORAGE,					// 15
			NECTARSTORAGE,					// 16
			AETHERSTORAGE,					// 17

			//	Obstacle				// 18
			TREE,							// 18
			ROCK,							// 19
			CHUSEOK,						// 20
			EVENTOBSTACLE,					// 21
			ADOBSTACLE,						// 22

			//	Trap					// 23
			ARMYSHIP, 						// 23
			TROJANHORSE,					// 24

			//  Overlimit System 		// 25
			HEROALTAR,						// 25
			HEROHIGHALTAR,					// 26
			BUILDERSHUT,					// 27
			TOMB,							// 28
			TOWNHALL,						// 29
			WATER,							// 30
			GUILDHALL,						// 31
			FACE,							// 32
			CLOUDALTAR,						// 33
			TOWER,							// 34
			PHOTOSTUDIO,					// 35
			HELLGATE,						// 36
			NOTICEBOARD,					// 37
			FLAGA,							// 38
			FLAGB,							// 39
			GODSTATUE1,						// 40
			STATUE1,						// 41
			STATUE2,						// 42
			STATUE3,						// 43
			STATUE4,						// 44
			STATUE5,						// 45
			STATUE6,						// 46
			STATUE7,						// 47
			STATUE8,						// 48
			STATUE9,						// 49
			STATUE10,						// 50
			STATUE11,						// 51
			STATUE12,						// 52
			STATUE13,						// 53
			STATUE14,						// 54
			STATUE15,						// 55
			STATUE16,						// 56
			STATUE17,						// 57
			STATUE18,						// 58
			STATUE19,						// 59
			STATUE20, 						// 60

			//	Trap					// 61
			BOMB,							// 61
			BIGBOMB,						// 62
			AIRBOMB,						// 63
			AIRBIGBOMB,						// 64
			CAMPFIRE,						// 65

			//	Mission					// 66
			MISSIONTOWNHALL,				// 66
			MISSIONCANNON,					// 67
			MISSIONARCHERTOWER,				// 68
			MISSIONBUILDERSHUT,				// 69
			MISSIONTREE,					// 70
			MISSIONROCK,					// 71
			MISSIONHEROTEMPLE,				// 72
			MISSIONWALL,					// 73

			//	Guild					// 74
			GUILDTOWNHALL,					// 74
			GUILDBUFFBARBARIAN,				// 75
			GUILDBUFFARCHER,				// 76
			GUILDBUFFBALLOON,				// 77
			GUILDBUFFGIANT,					// 78
			GUILDBUFFGOBLIN,				// 79
			GUILDBUFFWALLBREAKER,			// 80
			GUILDBUFFFAIRY,					// 81
			GUILDBUFFTROJANHORSE,			// 82
			GUILDBUFFBOMBER,				// 83
			GUILDBUFFGOLEM,					// 84
			GUILDBUFFGRIFFIN,				// 85
			GUILDALTAR,						// 86
			GUILDHIGHALTAR,					// 87
			GUILDSWORD,						// 88
			GUILDBUILDERSHUT,				// 89
			GUILDARCHERTOWER,				// 90
			GUILDCANNON,					// 91
			GUILDWIZARDHAND,				// 92
			GUILDAIRDEFENSE,				// 93
			GUILDMORTAR,					// 94
			GUILDTESLA,						// 95
			GUILDWALL,						// 96
			GUILDFORT,						// 97
			GUILDHEROTEMPLE,				// 98
			GUILDWATER,						// 99

			/// <summary>
			/// GUILDWATER is 99, so LENGTH is 100, the count of members from NONE up to it. An
			/// array of LENGTH entries covers every value in that range, and ALL falls outside it.
			/// </summary>
			LENGTH,							// 100 

			ALL,							// 101
		}

		/// <summary>
		/// SUCCESS is the zero value, so a default TrainResultType reads as success. Each other
		/// member names the limit that blocked training.
		/// </summary>
		[Skip]
		public enum TrainResultType
		{
			SUCCESS,
			INSUFFICIENT_CAPACITY, //#빈캐파부족
			INSUFFICIENT_RESOURCE, // 재화부족
			INSUFFICIENT_RESOURCECAPACITY
		}
		#endregion

		#region INTERFACE
		namespace Interface
		{
			/// <summary>
			/// Attack reports its outcome through a bool, separately from the settable
			/// isAttackAllowed flag.
			/// </summary>
			internal interface IBgAttackable
			{
				bool isAttackAllowed { get; set; }
				bool Attack();
			}

			internal interface IBgDoubleTouchable
			{
				void OnDoubleTouched();
			}

			internal interface IBgInformable
			{
				void Inform();
			}

			/// <summary>
			/// For each resource there is a ceiling and an amount taken so far. Plunder takes a
			/// ratio, and destroyedRatio has only a getter, so only the implementation derives it.
			/// </summary>
			internal interface IBgPlunderable
			{
				int maxPlunderableNectar { get; set; }
				int maxPlunderableGold { get; set; }
				int maxPlunderableAether { get; set; }
				int currentPlunderedNectar { get; set; }
				int currentPlunderedGold { get; set; }
				int currentPlunderedAether { get; set; }
				float plunderableRatio { get; set; }
				float destroyedRatio { get; }
				void Plunder(float plunderedRatio);
			}

			/// <summary>
			/// Rebuilding is timed from rebuildStartTime. The remaining time, its display string
			/// and progress are getters the implementation derives. Rebuild returns a bool, and
			/// CancelRebuild and FinishRebuildNow end the action early.
			/// </summary>
			internal interface IBgRebuildable
			{
				bool isRebuilt { get; set; }
				bool isRebuilding { get; }
				long rebuildStartTime { get; set; }
				string remainingRebuildTimeString { get; }
				long remainingBuildTime { get; }
				float progressRebuild { get; }
				bool Rebuild();
				void CancelRebuild();
				void FinishRebuildNow();
				TroopProductTable GetTroopProductTableForRebuild();
			}

			/// <summary>
			/// isFree defaults to false, so a call that omits it takes the non-free path.
			/// GetRechargeCost exposes a cost alongside that path.
			/// </summary>
			internal interface IBgRechargeable
			{
				bool isCharged { get; set; }
				bool Recharge(bool isFree = false);
				int GetRechargeCost();
				bool IsAutoRechargeOn();
			}

			/// <summary>
			/// Unlike the other finish-now methods, FinishRemoveNow returns an int. CompleteRemove
			/// takes an object sender in the event-handler style.
			/// </summary>
			internal interface IBgRemovable
			{
				int reward { get; }
				RemoveRewardType rewardType { get; }
				bool isBeingRemove { get; }
				bool isComplete { get; }
				long removeStartTime { get; set; }
				string remainingRemoveTimeString { get; }
				long remainingRemoveTime { get; }
				float progressRemove { get; }
				void Remove();
				void CompleteRemove(object sender);
				void CancelRemove();
				int FinishRemoveNow();
			}

			/// <summary>
			/// Repair takes a start time that defaults to 0, as Upgrade does, so a caller can pass
			/// an explicit start instead.
			/// </summary>
			internal interface IBgRepairable
			{
				BgProductTable nextRepairableBgProductTable { get; }
				bool repairable { get; }
				bool isRepaired { get; set; }
				bool isBeingRepaired { get; }
				long repairStartTime { get; set; }
				string remainingRepairTimeString { get; }
				long remainingRepairTime { get; }
				float progressRepair { get; }
				bool Repair(long startTime = 0);
				void CancelRepair();
				void FinishRepairNow();
			}

			/// <summary>
			/// Public, unlike most capability interfaces here. Research time is tracked per slot:
			/// main and sub slots report their remaining time separately and are finished
			/// separately.
			/// </summary>
			public interface IBgResearchable
			{
				int researchSlot { get; }
				long mainRemainingResearchTime { get; }
				long subRemainingResearchTime { get; }
				long remainingResearchTimeMin { get; }
				string remainingResearchTimeString { get; }
				float progressResearch { get; }
				bool isResearching { get; set; }
				bool isResearchable { get; set; }
				bool Research(ResearchType researchType);
				void FinishMainSlotResearch(ResearchType researchType);
				void FinishSubSlotResearch(ResearchType researchType);
			}

			/// <summary>
			/// Settable totals for nectar, gold, star and aether sit beside increase and decrease
			/// methods that each take an amount and return an int.
			/// </summary>
			internal interface IBgResource
			{
				int nectar { get; set; }
				int gold { get; set; }
				int star { get; set; }
				int aether { get; set; }
				int IncreaseNectar(int nectar);
				int DecreaseNectar(int nectar);
				int IncreaseGold(int gold);
				int DecreaseGold(int gold);
				int IncreaseStar(int star);
				int DecreaseStar(int star);
				int IncreaseAether(int aether);
				int DecreaseAether(int aether);
			}

			/// <summary>
			/// The refund comes back through two out parameters, one for nectar and one for gold,
			/// rather than a return value.
			/// </summary>
			internal interface IBgSellable
			{
				void Sell(out int nectar, out int gold);
			}

			/// <summary>
			/// Troop types are queued through EnqueueTroopTypeForTraining. TrainComplete takes the
			/// building id as a plain object, not a typed id.
			/// </summary>
			internal interface IBgTrainable
			{
				string remainingTrainTimeString { get; }
				float progressTrain { get; }
				TroopType troopType { get; }
				bool isTraining { get; set; }
				void Train();
				void EnqueueTroopTypeForTraining(TroopType troopType);
				void TrainComplete(object bgId);
				void FinishNow();
			}

			/// <summary>
			/// With no arguments, Upgrade starts at time 0 as a single, upgrade-only call.
			/// isUpgradeOnly and isMultiUpgrade select the variants, and FinishUpgradeNow takes the
			/// same isUpgradeOnly switch.
			/// </summary>
			internal interface IBgUpgradable
			{
				bool isBeingUpgraded { get; }
				long upgradeStartTime { get; set; }
				BgProductTable nextLevelBgProductTable { get; set; }
				string remainingUpgradeTimeString { get; }
				long remainingUpgradeTime { get; }
				float progressUpgrade { get; }
				BgUpgradableObject cachedBgUpgradableObject { get; }
				bool Upgrade(long startTime = 0, bool isUpgradeOnly = true, bool isMultiUpgrade = false);
				void CancelUpgrade();
				void FinishUpgradeNow(bool isUpgradeOnly = true);
			}

			/// <summary>
			/// In each result enum here SUCCESS is the first member and so the zero value; an
			/// unassigned result field therefore reads as success.
			/// </summary>
			[Skip]
			public enum RebuildResultType
			{
				SUCCESS,
				INSUFFICIENT_RESOURCE,
				ALREADY_REBUILT,
				REBUILD_IN_PROGRESS
			}

			[Skip]
			public enum RemoveRewardType
			{
				GEM,
				GOLD,
				NECTAR
			}

			[Skip]
			public enum RemoveResultType
			{
				SUCCESS,
				FAILED
			}

			[Skip]
			public enum RepairResultType
			{
				SUCCESS,
				ALREADY_REPAIRED,
				REPAIR_IN_PROGRESS,
				INSUFFICIENT_RESOURCE,
				INSUFFICIENT_BUILDERS,
				DATA_NOT_AVAILABLE
			}

			[Skip]
			public enum UpgradeResultType
			{
				SUCCESS,
				INSUFFICIENT_BUILDERS,
				INSUFFICIENT_TOWNHALL_LEVEL,
				INSUFFICIENT_RESOURCE,
				FAILED
			}

			/// <summary>
			/// Pairs a research type with a long time value, so a remaining research duration
			/// travels together with the research it belongs to.
			/// </summary>
			public struct remainingResearchInfo
			{
				public ResearchType type;
				public long time;
			}
		}
		#endregion
	}
}
