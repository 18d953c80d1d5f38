/*
 * Sets up an altar object on the map and forwards its inform, repair and upgrade commands to
 * helper objects that Init creates. Init also switches the child effect "Effect_Prefab" and the
 * map's cloud object by game mode and repair state. Every command method depends on Init having
 * run first.
 */
using UnityEngine;
using Player;
using Player.Bg;
using Player.Bg.Interface;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Manager;
using RenriVo.AssistantSystem.J;

namespace Player.Bg
{
	public sealed class CompBgCloudAltar : CompBgExternalObject, ICompBgInformable, ICompBgRepairable, ICompBgUpgradable
	{
		#region data

		/// <summary>
		/// The cast result is read in Init for the repair state, so bgObject must be a
		/// BgCloudAltar.
		/// </summary>
		private BgCloudAltar _bgCloudAltar;
		private GameObject _effectGo;
		private CompBgInformableObject _compBgInformableObject;
		private CompBgRepairableObject _compBgRepairableObject;
		private CompBgUpgradableObject _compBgUpgradableObject;

		#endregion

		#region public method

		public override void Init(BgObject bgObject)
		{
			_bgCloudAltar = bgObject as BgCloudAltar;

			base.Init(bgObject);

			// The helpers are created again on each Init and all wrap the same bgObject.
			_compBgInformableObject = new CompBgInformableObject(bgObject);
			_compBgRepairableObject = new CompBgRepairableObject(bgObject);
			_compBgUpgradableObject = new CompBgUpgradableObject(bgObject);

			// If this child is missing, _effectGo stays null and the cloud flag is left unchanged.
			Transform transEffect = resourceGo.transform.Find("Effect_Prefab");
			if (transEffect != null)
			{
				_effectGo = transEffect.gameObject;

				// 건축 모드 일 때
				if (Main.instance.gameMode == Main.GameModeType.BUILD)
				{
					// 이팩트에서 구름이 나오기 때문에 구름을 끄고 보상 못받음 이팩트를 활성화 시킴
					if (_bgCloudAltar.isRepaired == true)
					{
						// In build mode a repaired altar hides the map's cloud object and shows
						// its own effect in its place.
						Main.instance.quarterMapSubController.activeCloudGo = false;
						activeCloudAltarEffect = true;
					}
					// 활성화 되지 않았으면 이팩트를 꺼준다.
					else
					{
						activeCloudAltarEffect = false;
					}
				}
				// 건축 모드가 아닌 곳에서 해당 값이 켜져있을 경우를 방지 하기 위해 코드 추가
				else
				{
					// Outside build mode both the cloud object and the effect are switched off.
					Main.instance.quarterMapSubController.activeCloudGo = false;
					activeCloudAltarEffect = false;
				}
			}
		}

		/// <summary>
		/// This property is write-only; setting it does nothing when the effect child was not
		/// found.
		/// </summary>
		public bool activeCloudAltarEffect
		{
			set
			{
				if (_effectGo != null)
				{
					_effectGo.SetActive(value);
				}
			}
		}

		public void Inform()
		{
			_compBgInformableObject.Inform();
		}

		public void Repair()
		{
			_compBgRepairableObject.Repair();
		}

		public void CancelRepair()
		{
			_compBgRepairableObject.CancelRepair();
		}

		public void FinishRepairNow()
		{
			_compBgRepairableObject.FinishRepairNow();
		}

		public void Upgrade()
		{
			_compBgUpgradableObject.Upgrade();
		}

		public void CancelUpgrade()
		{
			_compBgUpgradableObject.CancelUpgrade();
		}

		public void FinishUpgradeNow()
		{
			_compBgUpgradableObject.FinishUpgradeNow();
		}

		public void HideBgUpgradableSign()
		{
			_compBgUpgradableObject.HideBgUpgradableSign();
		}

		public void CheckBgUpgradableSign()
		{
			_compBgUpgradableObject.CheckBgUpgradableSign();
		}

		#endregion

		#region protected method

		/// <summary>
		/// Releases the cached references before the base class runs its own cleanup.
		/// </summary>
		protected override void OnDestroy()
		{
			_bgCloudAltar = null;
			_effectGo = null;
			_compBgInformableObject = null;
			_compBgRepairableObject = null;
			_compBgUpgradableObject = null;
			base.OnDestroy();
		}
		#endregion
	}
}
