/*
 * Represents the Trojan horse as a BgArmy whose rebuild state lives in a BgRebuildableObject
 * created in Init for TroopType.TROJANHORSE. Every rebuild property and call forwards to that
 * helper. Rebuild actions are then mirrored onto the view component when it implements
 * ICompBgRebuildable. The helper also runs after the base class in ArrangeData, ResetGamePlayData,
 * Serialize and Deserialize, so Init must run before any of those.
 */
using UnityEngine;
using System.Collections.Generic;

using Player.Bg.Interface;
using Player.Troop;

using RenriVo.AssistantSystem;
using Player.DailyMission;

namespace Player.Bg
{
	/// <summary>
	/// 트로이 목마를 나타내는 클래스
	/// </summary>
	public sealed class BgTrojanHorse : BgArmy,
		IBgRebuildable
	{
		public CompBgTrojanHorse compBgTrojanHorse;

		// 트로이 목마 재건 관련 데이터
		private BgRebuildableObject _bgRebuildableObject;

		public static BgObject CreateBgObject()
		{
			return new BgTrojanHorse();
		}

		#region IGamePlayData

		public override void ArrangeData(bool isMine)
		{
			base.ArrangeData(isMine);
			_bgRebuildableObject.ArrangeData();
		}

		public override void ResetGamePlayData()
		{
			base.ResetGamePlayData();
			_bgRebuildableObject.ResetGamePlayData();
		}

		#endregion IGamePlayData

		public override void Init(string id, BgProductTable bgProductTable, BgData bgData)
		{
			base.Init(id, bgProductTable, bgData);
			// Created after base.Init. ArrangeData, ResetGamePlayData, Serialize, Deserialize and
			// the rebuild members all dereference this field, so none of them may be used before
			// Init.
			_bgRebuildableObject = new BgRebuildableObject(this, TroopType.TROJANHORSE);
		}

		public override void CreateBgObjectGo() {
			base.CreateBgObjectGo();
			compBgTrojanHorse = this.compBgObject as CompBgTrojanHorse;
		}

		#region IBgRebuildable

		public bool isRebuilt
		{
			get{ return _bgRebuildableObject.isRebuilt; }
			set{ _bgRebuildableObject.isRebuilt = value; }
		}

		public bool isRebuilding
		{
			get{ return _bgRebuildableObject.isRebuilding; }
		}

		public long rebuildStartTime
		{
			get{ return _bgRebuildableObject.rebuildStartTime; }
			set{ _bgRebuildableObject.rebuildStartTime = value; }
		}

		public string remainingRebuildTimeString
		{	
			get{ return _bgRebuildableObject.remainingRebuildTimeString; }
		}

		public long remainingBuildTime
		{
			get{ return _bgRebuildableObject.remainingBuildTime; }
		}

		public float progressRebuild
		{
			get{ return _bgRebuildableObject.progressRebuild; }
		}
		
		public bool Rebuild()
		{
			// The view is told to rebuild only when the helper reports success, so a failed
			// rebuild leaves the visual state unchanged and returns false.
			bool isScceded = _bgRebuildableObject.Rebuild();
			
			if(isScceded && compBgObject != null)
			{
				ICompBgRebuildable compBgRebuildable = compBgObject as ICompBgRebuildable;
				if(compBgRebuildable != null)
				{
					compBgRebuildable.Rebuild();
				}
			}
			
			return isScceded;
		}
		
		public void CancelRebuild()
		{
			// Unlike Rebuild, the view is told to cancel whenever it implements
			// ICompBgRebuildable, without waiting for any result from the helper.
			_bgRebuildableObject.CancelRebuild();
			
			if(compBgObject != null)
			{
				ICompBgRebuildable compBgRebuildable = compBgObject as ICompBgRebuildable;
				if(compBgRebuildable != null)
				{
					compBgRebuildable.CancelRebuild();
				}
			}
		}
		
		public void FinishRebuildNow()
		{
			_bgRebuildableObject.FinishRebuildNow();
			
			if(compBgObject != null)
			{
				ICompBgRebuildable compBgRebuildable = compBgObject as ICompBgRebuildable;
				if(compBgRebuildable != null)
				{
					compBgRebuildable.FinishRebuildNow();
					// The REBUILDTROJAN daily mission count rises by one only when a view
					// implementing ICompBgRebuildable is attached. Without such a view the rebuild
					// still finishes in data, but no mission progress is recorded.
					RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.dailyMissionData.AddDailyMissionCount(DailyMissionType.REBUILDTROJAN, 1);
				}
			}
		}

		public TroopProductTable GetTroopProductTableForRebuild()
		{
			return _bgRebuildableObject.GetTroopProductTableForRebuild();
		}

		#endregion IBgRebuildable

		#region IRecordable

		public override Dictionary<string, object> Serialize()
		{
			Dictionary<string, object> ret = base.Serialize();

			// The helper writes its rebuild fields into the dictionary the base class produced, so
			// both sets of keys end up in one record.
			_bgRebuildableObject.Serialize(ret);

			return ret;
		}

		public override void Deserialize(Dictionary<string, object> bgObjectInfo)
		{
			base.Deserialize(bgObjectInfo);
			_bgRebuildableObject.Deserialize(bgObjectInfo);
		}

		#endregion IRecordable

		protected override CompBgObject AddComponent(GameObject bgGo)
		{
			CompBgObject compBgTrojanHorse = bgGo.GetComponent<CompBgTrojanHorse>();
			if(compBgTrojanHorse == null)
				return bgGo.AddComponent<CompBgTrojanHorse>();
			else
				return compBgTrojanHorse;
		}

		public override void OnDoubleTouched()
		{
			// The donation window opens on its shipping tab only when bgData holds a cached Trojan
			// horse; otherwise the double touch does nothing.
			if(bgData.cachedTrojanHorse != null)
			{
				RenriVo.GUI.Windows.DonationWindow.InitArguments args = new RenriVo.GUI.Windows.DonationWindow.InitArguments();
				args.trojanHorse = bgData.cachedTrojanHorse;
				args.startWithShippingWindowTab = true;
				RenriVo.GUI.BaseSystem.WindowManager.instance.PushWindow<RenriVo.GUI.Windows.DonationWindow>(args);
			}
		}
	}
}
