/*
 * Defines a building that runs two research tracks, troop and multi-search, each handled by its
 * own helper. Init wires each helper to a level collection from player data. Research, finish and
 * add-slot calls pick the helper by ResearchType. Research and finish calls then notify the view,
 * while StopResearch and RestartResearch act on both tracks together. Serialize nests both tracks
 * under "RESEARCH", and Deserialize reads them back before the base does.
 */
using UnityEngine;
using System.Collections.Generic;
using Player.Common;
using Player.Common.Interface;
using Player.Bg.Interface;
using RenriVo.Controller;
using RenriVo.GUI.Windows;
using RenriVo.GUI.BaseSystem;
using Player.Troop;

namespace Player.Bg
{
	public sealed class BgLaboratory :  BgBuilding
	{
		public CompBgLaboratory compBgLaboratory;
		/// <summary>
		/// troopData and researchData are taken from bgData.playerData in Init; their level
		/// collections are handed to the two helpers.
		/// </summary>
		public TroopData troopData;
		public ResearchData researchData;

		public BgResearchableTroopObject bgResearchableTroopObject;
		public BgResearchableMultiSearchObject bgResearchableMultiSearchObject;

		/// <summary>
		/// isResearchable wraps a backing field that defaults to true.
		/// </summary>
		public bool isResearchable
		{
			get{return _isResearchable;}
			set{_isResearchable = value;}
		}

		private bool _isResearchable = true;

		/// <summary>
		/// isStoped reports the inherited upgradable helper's isBeingUpgraded, not any research
		/// state.
		/// </summary>
		public bool isStoped
		{
			get{return _bgUpgradableObject.isBeingUpgraded;}
		}


		/// <summary>
		/// Gets a value indicating whether this instance is researching.
		/// </summary>
		/// <value><c>true</c> if this instance is researching; otherwise, <c>false</c>.</value>
		public bool isResearching
		{
			get
			{
				// True when either track is researching. Both helpers must exist, so this needs
				// Init to have run.
				return (bgResearchableTroopObject.isResearching || bgResearchableMultiSearchObject.isResearching);
			}
		}


		#region inherited functions

		//create
		public static BgObject CreateBgObject()
		{
			return new BgLaboratory();
		}

		//init
		public override void Init(string id, BgProductTable bgProductTable, BgData bgData)
		{
			base.Init(id, bgProductTable, bgData);

			// Both helpers are built before their levelList is assigned. bgData.playerData must be
			// non-null here, or the lines that follow throw.
			bgResearchableTroopObject = new BgResearchableTroopObject(this);
			bgResearchableMultiSearchObject = new BgResearchableMultiSearchObject(this);

			this.troopData = bgData.playerData.troopData;
			this.researchData = bgData.playerData.researchData;
			bgResearchableTroopObject.levelList = this.troopData.troopLevels;
			bgResearchableMultiSearchObject.levelList = this.researchData.multiSearchResearchLevelDic;
		}

		//create Go
		public override void CreateBgObjectGo()
		{
			base.CreateBgObjectGo();
			compBgLaboratory = compBgObject as CompBgLaboratory;
		}

		//reset Game play data
		public override void ResetGamePlayData()
		{
			base.ResetGamePlayData();
		}

		public bool Research(ResearchType researchType)
		{
			// A ResearchType other than TROOP or MULTISEARCH reaches neither helper, yet the view
			// below is still told to research.
			switch(researchType)
			{
				case ResearchType.TROOP:
					this.bgResearchableTroopObject.Research(researchType);
					break;

				case ResearchType.MULTISEARCH:
					this.bgResearchableMultiSearchObject.Research(researchType);
					break;
			}

			if(compBgObject != null)
			{
				ICompBgResearchable compBgResearchable = compBgObject as ICompBgResearchable;
				if(compBgResearchable != null) compBgResearchable.Research(researchType);
			}

			// Always returns true; the helpers' results are not checked.
			return true;
		}

		public void ResearchMainSlotCompleteCallback(object sender)
		{
			// Unboxes the callback's sender; a null sender throws here.
			ResearchType researchType = (ResearchType)sender;
			FinishMainSlotResearch(researchType);
		}


		public void ResearchSubSlotCompleteCallback(object sender)
		{
			ResearchType researchType = (ResearchType)sender;
			FinishSubSlotResearch(researchType);
		}


		/// <summary>
		/// Both FinishMainSlotResearch and FinishSubSlotResearch end with the same view call,
		/// FinishResearchNow.
		/// </summary>
		public void FinishMainSlotResearch(ResearchType researchType)
		{
			switch(researchType)
			{
				case ResearchType.TROOP:
					this.bgResearchableTroopObject.FinishMainSlotResearch(researchType);
					break;
				case ResearchType.MULTISEARCH:
					this.bgResearchableMultiSearchObject.FinishMainSlotResearch(researchType);
					break;
			}

			if(compBgObject != null)
			{
				ICompBgResearchable compBgResearchable = compBgObject as ICompBgResearchable;
				if(compBgResearchable != null) compBgResearchable.FinishResearchNow(researchType);
			}
		}

		public void FinishSubSlotResearch(ResearchType researchType)
		{
			switch(researchType)
			{
				case ResearchType.TROOP:
					this.bgResearchableTroopObject.FinishSubSlotResearch(researchType);
					break;
				case ResearchType.MULTISEARCH:
					this.bgResearchableMultiSearchObject.FinishSubSlotResearch(researchType);
					break;
			}

			if(compBgObject != null)
			{
				ICompBgResearchable compBgResearchable = compBgObject as ICompBgResearchable;
				if(compBgResearchable != null) compBgResearchable.FinishResearchNow(researchType);
			}
		}


		/// <summary>
		/// Only routes the slot and its callback to the chosen helper; the view is not notified.
		/// </summary>
		public void AddResearchSlot(ResearchType researchType, CallbackBgObjectDelegate callback, BgObject callbackBgObject)
		{
			switch(researchType)
			{
				case ResearchType.TROOP:
					this.bgResearchableTroopObject.AddResearchSlot(callback, callbackBgObject);
					break;
				case ResearchType.MULTISEARCH:
					this.bgResearchableMultiSearchObject.AddResearchSlot(callback, callbackBgObject);
					break;
			}
		}

		/// <summary>
		/// This call does nothing unless a track is researching. When one is, both helpers receive
		/// the same delay, and the view is reached through compBgLaboratory rather than the
		/// interface.
		/// </summary>
		public void StopResearch(int delayTime)
		{
			if(isResearching)
			{
				bgResearchableTroopObject.StopResearch(delayTime);
				bgResearchableMultiSearchObject.StopResearch(delayTime);
			
				if(compBgLaboratory != null)
					compBgLaboratory.StopResearch();
			}
		}

		/// <summary>
		/// No isResearching guard: both helpers restart with adjustingTime, and the view is told to
		/// research both types.
		/// </summary>
		public void RestartResearch(long adjustingTime)
		{
			bgResearchableTroopObject.RestartResearch(adjustingTime);
			bgResearchableMultiSearchObject.RestartResearch(adjustingTime);
			if(compBgObject != null)
			{
				ICompBgResearchable compBgResearchable = compBgObject as ICompBgResearchable;
				if(compBgResearchable != null) 
				{
					compBgResearchable.Research(ResearchType.TROOP);
					compBgResearchable.Research(ResearchType.MULTISEARCH);
				}
			}
		}

		// serialize() && deserialize()
		public override Dictionary<string, object> Serialize()
		{
			// Serialize builds a layout like { ..., "RESEARCH": { "TROOP": {...}, "MULTI_SEARCH":
			// {...} } }.
			Dictionary<string, object> ret = base.Serialize();
			Dictionary<string, object> researchList = new Dictionary<string, object>();
			Dictionary<string, object> troopResearchObject = this.bgResearchableTroopObject.Serialize();
			researchList.Add("TROOP", troopResearchObject);
			Dictionary<string, object> multiSearchResearchObject = this.bgResearchableMultiSearchObject.Serialize();
			researchList.Add("MULTI_SEARCH", multiSearchResearchObject);

			// Dictionary.Add throws if the base dictionary already has a "RESEARCH" key.
			ret.Add("RESEARCH", researchList);
			return ret;
		}

		public override void Deserialize(Dictionary<string, object> bgObjectInfo)
		{
			// A missing key, or any entry that is not a dictionary, is skipped silently, and that
			// helper keeps its current state.
			if(bgObjectInfo.ContainsKey("RESEARCH"))
			{
				Dictionary<string, object> researchList = DictionaryExtension.GetObject<string, object>(bgObjectInfo, "RESEARCH") as Dictionary<string, object>;

				if(researchList != null)
				{
					Dictionary<string, object> troopResearchObject = DictionaryExtension.GetObject<string, object>(researchList, "TROOP") as Dictionary<string, object>;
					if( troopResearchObject != null)
					{
						this.bgResearchableTroopObject.Deserialize(troopResearchObject);
					}
					// BgMultiSearchObjects Deserialize
					Dictionary<string, object> multiSearchResearchObject = DictionaryExtension.GetObject<string, object>(researchList, "MULTI_SEARCH") as Dictionary<string, object>;
					if( multiSearchResearchObject != null)
					{
						this.bgResearchableMultiSearchObject.Deserialize(multiSearchResearchObject);
					}
				}
			}

			// The base is deserialized after the research tracks, the reverse of Serialize's
			// order.
			base.Deserialize(bgObjectInfo);
		}

		#endregion


		#region private functions

		//add component
		protected override CompBgObject AddComponent( GameObject bgGo)
		{
			//check if component exists
			CompBgObject ret = bgGo.GetComponent<CompBgLaboratory>();
			// Reuses an existing CompBgLaboratory rather than adding a second one.
			if (null == ret)
				return bgGo.AddComponent<CompBgLaboratory>();
			return ret;
		}

		#endregion


		#region touch event functions

		public override void OnDoubleTouched()
		{
			// The window is given this laboratory plus the laboratoryType value before it is
			// pushed.
			LaboratoryWindow.InitArguments args = new LaboratoryWindow.InitArguments();
			args.bgObject = this;
			args.laboratoryType = 1;
			WindowManager.instance.PushWindow<LaboratoryWindow>(args);
		}

		#endregion
	}
}
