/*
 * Declares component-side counterparts to most building capability interfaces, plus damage display
 * and garrison marks. Every method returns void and several take values the model side produces.
 * The int reward returned by IBgRemovable.FinishRemoveNow matches the reward parameter here, and
 * the nectar and gold that IBgSellable.Sell gives back match the parameters of Sell here.
 * Component calls can therefore follow the model operation and receive its outcome.
 */
#region USING

using RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem.PathFinder;
using Beebyte.Obfuscator;
using Player.Common.Interface;
using UnityEngine;
using Player.Guild;
using Player.Hero;

#endregion

namespace Player
{
	namespace Bg
	{
		namespace Interface
		{
			internal interface ICompBgDestructible
			{
				void Damage(int damage, Vector3 attackDirection);
				void Destruct();
				void OnSetTarget();
				void ShowResource();
				void RemoveWreckage();
				void ShowDamagedBgObject();
			}

			internal interface ICompBgInformable
			{
				void Inform();
			}

			internal interface ICompBgPlunderable
			{
				void Plunder(float plunderedRatio);
				void DestroyBgPlunderable();
			}

			internal interface ICompBgRebuildable
			{
				void Rebuild();
				void CancelRebuild();
				void FinishRebuildNow();
			}

			internal interface ICompBgRechargeable
			{
				void Recharge();
			}

			internal interface ICompBgRemovable
			{
				void Remove();
				void CancelRemove();
				void FinishRemoveNow(int reward);
			}

			internal interface ICompBgRepairable
			{
				void Repair();
				void CancelRepair();
				void FinishRepairNow();
			}

			internal interface ICompBgResearchable
			{
				void Research(ResearchType researchType);
				void FinishResearchNow(ResearchType researchType);
			}

			internal interface ICompBgSellable
			{
				void Sell(int nectar, int gold);
			}

			internal interface ICompBgTrainable
			{
				void Train();
				void TrainComplete();
				void TrainStop();
				/// <summary>
				/// Takes an image name string, where IBgTrainable takes a TroopType for the same
				/// step.
				/// </summary>
				void EnqueueTroopTypeForTraining(string imageName);
			}

			internal interface ICompBgUpgradable
			{
				void Upgrade();
				void CancelUpgrade();
				void FinishUpgradeNow();
				void HideBgUpgradableSign();
				void CheckBgUpgradableSign();
			}

			internal interface ICompBgGarrison
			{
				void ShowGarrisonMark();
				void RemoveGarrisonMark();
			}
		}
	}
}
