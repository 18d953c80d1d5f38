/*
 * Models a troop-training building. Troop types wait in a queue of per-type counts, and the front
 * type trains on a server-time timer keyed by GetTimerID; when that timer expires, TrainComplete
 * deploys one troop, removes it from the queue and starts the timer for the next. Enqueueing
 * spends Nectar and Aether and cancelling refunds them; both shift this barrack's and the
 * all-barracks housing totals and record per-product counts in bgData for action logs. A troop is
 * deployed only while the army's housing plus that troop fits bgData.totalTroopCapacity; otherwise
 * training pauses with isStoped set. Time carried between timers flows through
 * stopTrainElapsedTime and adjustingStartTime, which StartTrain subtracts from the next timer and
 * then clears.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LocalizationSystem;

namespace Player.Bg
{
	public sealed class BgBarrack : BgBuilding, Interface.IBgTrainable
	{
		/// <summary>
		/// Added to the queue total in GetTotalTrainingTime as the front troop's time left;
		/// FinishNow sets it to 0.
		/// </summary>
		public long remainingTrainTime = 0;
		public long oldRemainTrainTime = 0;
		/// <summary>
		/// oldTotalCapacity and oldTotalTroopObjectHousingSpace are snapshots taken in
		/// InitWindowData; nothing in this class reads them back.
		/// </summary>
		public int oldTotalCapacity = 0;
		/// <summary>
		/// Housing used by troops queued in this barrack; CanEnqueue compares it against this
		/// building's capacity.
		/// </summary>
		public int currentHousingSpace = 0;
		/// <summary>
		/// Housing queued across all barracks, seeded from bgData in InitWindowData and shifted by
		/// the same amounts as currentHousingSpace.
		/// </summary>
		public int totalHousingSpace = 0;
		public int oldTotalTroopObjectHousingSpace = 0;
		public int oldHousingSpace = 0;
		
		/// <summary>
		/// One queue entry: a troop type and how many units of it are waiting.
		/// </summary>
		public class TrainningTroopTypeInfo
		{
			public Troop.TroopType troopType { get; set; }
			public int count { get; set; }
		}
		
		/// <summary>
		/// Training order, with index 0 being the entry in training. Enqueueing merges a repeated
		/// type into its existing entry, so enqueuing A, B, A yields [A×2, B×1] and the second A
		/// trains before B.
		/// </summary>
		public List<TrainningTroopTypeInfo> trainningTroopTypeInfos = new List<TrainningTroopTypeInfo>();
		
		public Troop.TroopType firstTroopToTrain;
		public float totalTrainTime = 0.0f;
		/// <summary>
		/// Time already spent toward the next troop, carried from an overrun timer or rebuilt from
		/// elapsed time; StartTrain subtracts it from the next timer and resets it to 0.
		/// </summary>
		public long adjustingStartTime = 0;
		
		/// <summary>
		/// Units waiting across all entries; [A×2, B×1] gives 3.
		/// </summary>
		public int totalTrainingTroopCount
		{
			get
			{
				int count = 0;
				foreach(TrainningTroopTypeInfo trainningInfo in this.trainningTroopTypeInfos)
				{
					count += trainningInfo.count;
				}
				return count;
			}
		}
		
		public long trainStartTime { get; set; }
		
		/// <summary>
		/// Set only by InitWindowData in BUILD mode; most methods here dereference it, so they need
		/// that call to have run.
		/// </summary>
		public Player.Troop.TroopData troopData
		{
			get; private set;
		}
		
		/// <summary>
		/// Set to true whenever the queue, housing or completion state changes; nothing in this
		/// class sets it back to false.
		/// </summary>
		public bool isDirtyBarrack
		{
			get; set;
		}
		
		// 큐에 가장 첫 번쨰로 들어온 TroopType 반환
		public Troop.TroopType troopType
		{
			get
			{
				// Most methods act on this front type, and it changes as soon as the front entry
				// is removed, which is why TrainComplete reads it before dequeuing.
				if(trainningTroopTypeInfos.Count > 0)
					return trainningTroopTypeInfos[0].troopType;
				return Troop.TroopType.NONE;
			}
		}
		
		public CompBgBarrack compBgBarrack;
		/// <summary>
		/// Hides the base factory with new and returns a fresh barrack; Init must run before it is
		/// used.
		/// </summary>
		public static new BgObject CreateBgObject()
		{
			return new BgBarrack();
		}
		
		public override void Init(string id, BgProductTable bgProductTable, BgData bgData)
		{
			// InitWindowData reads this.bgData, so it follows the base call.
			base.Init(id, bgProductTable, bgData);
			
			InitWindowData();
		}
		
		public override void CreateBgObjectGo()
		{
			base.CreateBgObjectGo();
			
			// The as-cast leaves compBgBarrack null if the component is of another type; it is
			// also null until this runs, which is why many methods test it first.
			compBgBarrack = compBgObject as CompBgBarrack;
		}
		
		public void InitWindowData()
		{
			// Outside BUILD mode nothing here is set and troopData stays null.
			if(RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.BUILD)
			{
				troopData = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.troopData;
				oldTotalTroopObjectHousingSpace = troopData.totalTroopObjectHousingSpace;
				oldTotalCapacity = this.bgData.totalTroopCapacity;
				
				// currentHousingSpace is recomputed from this queue; totalHousingSpace comes from
				// bgData and covers all barracks.
				currentHousingSpace = GetTotalTroopHousingSpace();
				totalHousingSpace = this.bgData.GetTotalTroopHousingSpaceInAllBarracks();
				
				isDirtyBarrack = true;
			}
		}

		/// <summary>
		/// Sums count × current-level housing per entry: A×2 at 5 plus B×1 at 10 gives 20.
		/// </summary>
		public int GetTotalTroopHousingSpace()
		{
			int housingSpace = 0;
			
			foreach(var item in this.trainningTroopTypeInfos)
			{
				housingSpace += item.count*troopData.GetCurrentLevelTroopProductTable(item.troopType).housingSpace;
			}
			return housingSpace;
		}
		
		/// <summary>
		/// Formatted time left on the front troop's timer; it falls back to "0s" when the queue is
		/// empty, training is off, no timer exists or the time has run out.
		/// </summary>
		public string remainingTrainTimeString
		{
			get
			{
				if(hasTroopsInQueue == true && 
				   isTraining == true &&
				   RenriVo.Base.TimerManager.instance.IsTimerExist(GetTimerID()) == true)
				{
					long remainingTime = RenriVo.Base.TimerManager.instance.GetRemainingTime(GetTimerID());
					if(remainingTime > 0)
						return RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainingTime, false);
				}

				return "0s";
			}
		}
		/// <summary>
		/// Fraction of the front troop's training done, from the timer's remaining time over the
		/// full train time: 15 left of 60 gives 1 - 15/60 = 0.75. Unlike remainingTrainTimeString
		/// it does not check isTraining; it returns 0 when no timer exists.
		/// </summary>
		public float progressTrain
		{
			get
			{
				if(hasTroopsInQueue == true && 
				   RenriVo.Base.TimerManager.instance.IsTimerExist(GetTimerID()) == true)
				{
					long remainingTime = RenriVo.Base.TimerManager.instance.GetRemainingTime(GetTimerID());
					if(remainingTime > 0)
						return 1f - (float)remainingTime/(float)troopData.GetCurrentLevelTroopProductTable(troopType).trainTime;
				}
				return 0f;
			}
		}
		
		// Target되면 부대원을 교육하여 큐에 하나씩 차곡차곡 쌓는다.
		public void Train()
		{
			// Only forwards to the component's ICompBgTrainable.Train; no queue or timer state
			// changes here.
			if(compBgObject != null)
			{
				var compTrainable = compBgObject as Interface.ICompBgTrainable;
				if(compTrainable != null) 
					compTrainable.Train(); // visual update
				
			}	
		}

		public TrainningTroopTypeInfo GetTrainningTroopTypeInfo(Player.Troop.TroopType troopType)
		{
			foreach(var item in trainningTroopTypeInfos)
			{
				if(item.troopType == troopType)
					return item;
			}
			
			return null;
		}

		/// <summary>
		/// Adds one unit of a type, spends its Nectar and Aether cost, and adds its housing to both
		/// totals. It makes no capacity or resource check of its own; those live in CanEnqueue.
		/// </summary>
		public void EnqueueTroopTypeForTraining(Player.Troop.TroopType troopType)
		{
			TrainningTroopTypeInfo found = this.GetTrainningTroopTypeInfo(troopType);
			if(found != null)
			{
			    found.count ++;
			}
			else
			{
				found = new TrainningTroopTypeInfo();
				found.troopType = troopType;
				found.count = 1;
			
				trainningTroopTypeInfos.Add(found);
				// Training starts only when this new entry is the sole one, meaning the queue was
				// empty; otherwise the front entry keeps its running timer. Zeroing
				// stopTrainElapsedTime stops leftover pause time from shortening the new timer.
				if(trainningTroopTypeInfos.Count == 1)
				{
					// startTrain
					this.stopTrainElapsedTime = 0;
					StartTrain();
				}	
			}
			
			Player.Troop.TroopProductTable troopProductTable = troopData.GetCurrentLevelTroopProductTable(troopType);
			
			//ActionLog를 위해서 Enqueue시 등록 
			if(bgData.enqueueTrainTroopList.ContainsKey(troopProductTable.id.ToString()))
			{
				// Log counts are stored as object, so the existing value is converted before it is
				// incremented.
				int count = System.Convert.ToInt32(bgData.enqueueTrainTroopList[troopProductTable.id.ToString()]);
				bgData.enqueueTrainTroopList[troopProductTable.id.ToString()] = ++count;
			}
			else
			{
				bgData.enqueueTrainTroopList.Add(troopProductTable.id.ToString(), 1);
			}
			
			IncreaseTrainingHousingSpace(troopProductTable.housingSpace);
			 
			// spend Nectar
			if(troopData.GetCurrentLevelTroopProductTable(troopType).trainNectar > 0)
			{
				RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.SpendNectar(troopData.GetCurrentLevelTroopProductTable(troopType).trainNectar);
			}
			
			// spend Aether
			if(troopData.GetCurrentLevelTroopProductTable(troopType).trainAether > 0)
			{
				RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.SpendAether(troopData.GetCurrentLevelTroopProductTable(troopType).trainAether);
			}
		}


		public void CancelTrain(Player.Troop.TroopType troopType)
		{
			// 큐에 아무것도 없는 상태에서 InfoBar를 열고 닫으면서 Delete를 누르면 horList에서 null에 대해 cach하게 됨.
			if(trainningTroopTypeInfos.Count <= 0)
				return;
			
			// Cancelling the last unit of the front entry removes that entry, so the next entry
			// must then start from scratch.
			bool isCanceledFirstTroop = false;
			if(troopType == trainningTroopTypeInfos[0].troopType && trainningTroopTypeInfos[0].count == 1)
				isCanceledFirstTroop = true;
			
			// Null means the type was not queued; nothing is then refunded or logged.
			Player.Troop.TroopProductTable troopProductTable = DequeueTroopType(troopType);
			
			if(troopProductTable == null)
				return;
			
			// StartTrain does nothing while isTraining is still true. That holds when a non-front
			// unit, or one of several front units, was cancelled, so the running timer continues.
			if(hasTroopsInQueue == true && ((isStoped == false) || isCanceledFirstTroop == true))
			{
				// 처음 것을 뺀 경우라면
				// 두 번째 troopType으로 StartTrain
				// 또는 첫 번째 것을 뺐는데 그게 Train 중이면  처음부터 Start
				StartTrain();
			}
			else if(compBgBarrack != null)
			{
				// Reached when the queue is now empty, or when training is paused and the front
				// unit was kept; only the component is told that training ended.
				compBgBarrack.TrainComplete();
			}
			
			// 액션 로그를 위해서 캔슬한 troop를 Map에 등록
			if(bgData.dequeueTrainTroopList.ContainsKey(troopProductTable.id.ToString()))
			{
				int count = System.Convert.ToInt32(bgData.dequeueTrainTroopList[troopProductTable.id.ToString()]);
				bgData.dequeueTrainTroopList[troopProductTable.id.ToString()] = ++count;				
			}
			else
			{
				bgData.dequeueTrainTroopList.Add(troopProductTable.id.ToString(), 1);
			}					  

			// Refunds the full cost into this.bgData; whatever does not fit in storage is added to
			// the overflow totals.
			int reminderNectar = 0;
			this.bgData.StoreNectar(troopData.GetCurrentLevelTroopProductTable(troopType).trainNectar, out reminderNectar);
			this.bgData.overflowedNectar += reminderNectar;
			
			int reminderAether = 0;
			this.bgData.StoreAether(troopData.GetCurrentLevelTroopProductTable(troopType).trainAether, out reminderAether);
			this.bgData.overflowedAether += reminderAether;
		}		


		/// <summary>
		/// Removes one unit of a type and subtracts its housing from both totals. Removing the last
		/// unit of the front entry also clears isTraining and stopTrainElapsedTime and cancels the
		/// timer; decrementing a larger count leaves training state alone.
		/// </summary>
		public Troop.TroopProductTable DequeueTroopType(Player.Troop.TroopType troopType)
		{
			TrainningTroopTypeInfo found = this.GetTrainningTroopTypeInfo(troopType);
			if(found == null)
				return null;

			Troop.TroopProductTable troopProductTable = troopData.GetCurrentLevelTroopProductTable(troopType);
			
			IncreaseTrainingHousingSpace(-troopProductTable.housingSpace);
			
			if(found.count == 1)
			{
				if(this.trainningTroopTypeInfos[0] == found)
				{
					this.isTraining = false;
					this.stopTrainElapsedTime = 0;
					RemoveTroopTimer();
				}
				
				this.trainningTroopTypeInfos.Remove(found);
			}
			else
			{
				found.count--;
			}	
			
			return troopProductTable;
		}

		// Troop timer가 완료되어 큐에 있는 부대 하나하나를 배치
		public void TrainComplete(object bgId)
		{
			// Timer callback registered by RegisterTroopTimer; bgId is not used.
			if(hasTroopsInQueue == true && canDeploy == true)
			{
				// 배치
				// deploy
				DeployTroop();
			
				// Computed before dequeuing, since troopType then moves to the next entry. Started
				// at 1000 with trainTime 60 and completing at 1065 gives 5, which the next timer
				// counts as already spent.
				long exceededTime = RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() - trainStartTime - troopData.GetCurrentLevelTroopProductTable(troopType).trainTime;
	
				// dequeue
				DequeueTroopType(troopType);
				
				// DequeueTroopType resets isTraining only when it removes the entry, so it is
				// cleared here too; otherwise StartTrain would skip the next unit of the same
				// type.
				isTraining = false;
				// restart Queue timer
				if(hasTroopsInQueue == true)
				{
					adjustingStartTime = exceededTime;
					
					this.StartTrain();
				}
				else if(compBgBarrack != null)
				{
					compBgBarrack.TrainComplete();
				}
			}
			else
			{
				// No room for the front troop: warn and pause, keeping it queued.
				RenriVo.GUI.NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NeedArmyCamp), 5f);	
				StopTrain();
			}
			isDirtyBarrack = true;
		}
		
		/// <summary>
		/// Completes the queue at once, deploying front troops until the queue empties or army
		/// capacity runs out. No new timer is started; troops left behind stay queued with isStoped
		/// set.
		/// </summary>
		public void FinishNow()
		{
			// timer remove
			RenriVo.Base.TimerManager.instance.RemoveTimerItem(GetTimerID());
			// set Remaining time
			this.remainingTrainTime = 0;
			
			// 큐에 있는 부대들을 troop으로 만들어 deploy하고 큐를 비워야 함.
			while(hasTroopsInQueue == true)
			{
				if(canDeploy == false)
				{
					RenriVo.GUI.NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NeedArmyCamp), 5f);	
					
					isStoped = true;
					this.stopTrainElapsedTime = 0;
					isTraining = false;
					break;
				}
				
				// deploy
				DeployTroop();
				
				// dequeue
				DequeueTroopType(troopType);
			}

			if(compBgObject != null)
			{
				var compTrainable = compBgObject as Interface.ICompBgTrainable;
				if(compTrainable != null) 
                    compTrainable.TrainComplete(); // visual update
				
			}	
		}

		// 큐에 장부대가 있기만 하면 true, 하나도 없으면 false 반환
		public bool hasTroopsInQueue 
		{
			get
			{
				return (this.trainningTroopTypeInfos.Count > 0) ? true : false; 
			}
		}
		
		// Train중이면 true, Timer가 돌고 있지 않으면 false 반환
		public bool isTraining 
		{
			get;
			set;
		}
		
		// 큐에 가장 첫 번쨰로 들어온 Troop를 Deploy할 수 있으면 true, 불가능 하면 false 반환
		public bool canDeploy
		{
			get
			{
				// 18 housing in use, a front troop needing 5 and capacity 20 give 23 > 20, so
				// false; an empty queue is false as well.
				if (troopType != Troop.TroopType.NONE)
				{
					if ( (troopData.totalTroopObjectHousingSpace + 
					      troopData.GetCurrentLevelTroopProductTable(troopType).housingSpace) <= 
						bgData.totalTroopCapacity)
					{
						return true;
					}
				}
				return false;
			}
		}
		
		// 일시 정지 되었으면 true, 그렇지 않으면 false 반환
		public bool isStoped 
		{
			get;
			set;
		}
		
		
		
		// 얼마나 경과되었는가.
		public long stopTrainElapsedTime 
		{
			// Time credited toward the front troop at the next StartTrain; StopTrain fills it and
			// StartTrain consumes it.
			get;
			set;
		}

		// 부대들(troopType, count)을 생산하기 시작한다.
		
		public void StartTrain()
		{
			// Acts only when something is queued and isTraining is false, so repeated calls do not
			// restart a troop already in training.
			if(hasTroopsInQueue == true && isTraining == false)
			{
				if(compBgBarrack != null)
				{
					compBgBarrack.infoUiType = CompBgObject.InfoUiType.NONE;
				}
				
				isStoped = false;
				
				var production = troopData.GetCurrentLevelTroopProductTable(troopType);
				// The paused and overrun times are both subtracted from this timer, then cleared
				// so they apply only once.
				RegisterTroopTimer(production.trainTime, this.stopTrainElapsedTime + adjustingStartTime);
				stopTrainElapsedTime = 0;
				adjustingStartTime = 0;
				
				if(compBgBarrack != null)
				{
					// Train Seq 시작.
					compBgBarrack.EnqueueTroopTypeForTraining(production.troopResourceTable.thumnailName);
				}
			}
		}
		
		/// <summary>
		/// Pauses training. While upgrading it keeps the time elapsed since the start; otherwise it
		/// keeps the full train time, so the next StartTrain leaves that timer no time left to run.
		/// </summary>
		public void StopTrain()
		{
			isStoped = true;
			if(isTraining == true)
			{
				if(isBeingUpgraded)
				{
					stopTrainElapsedTime = RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetDuration(trainStartTime);
				}
				else
				{
					stopTrainElapsedTime = troopData.GetCurrentLevelTroopProductTable(troopType).trainTime;
				}
				
				RenriVo.Base.TimerManager.instance.RemoveTimerItem(GetTimerID());
				isTraining = false;
			}
			
			if(compBgBarrack != null)
				compBgBarrack.TrainStop();
		}

		/// <summary>
		/// Shifts both housing totals by the same signed amount and flags the barrack dirty;
		/// negative values remove housing.
		/// </summary>
		private void IncreaseTrainingHousingSpace(int housingSpace)
		{
			isDirtyBarrack = true;
			
            currentHousingSpace += housingSpace;
			totalHousingSpace += housingSpace;
        }
		
		/// <summary>
		/// Deploys the front troop outside the timer path and removes one unit from its entry.
		/// Unlike DequeueTroopType it leaves isTraining and any timer untouched.
		/// </summary>
		public void RefreshTroopQueue(bool fromBarrack = true)
		{
			if(CanDequeue() == true)
			{
				stopTrainElapsedTime = 0;
				isStoped = false;
				DeployTroop(fromBarrack);

				var production = troopData.GetCurrentLevelTroopProductTable(troopType);
				IncreaseTrainingHousingSpace(-production.housingSpace);
				
				// dequeue
				var info = GetTrainningTroopTypeInfo(troopType);
				if(info != null)
				{
					if(info.count == 1)
					{
						trainningTroopTypeInfos.Remove(info);
					}
					else
					{
						info.count--;
					}
				}
			}
		}

        /// <summary>
        /// Also marks the barrack paused when the front troop does not fit, so a failed refresh
        /// leaves isStoped set.
        /// </summary>
        private bool CanDequeue()
        {
            if (hasTroopsInQueue == false)
            {
                return false;
            }

            if (canDeploy == false)
            {
                isStoped = true;
                return false;
            }

            return true;
        }
		
		// 주어진 troopType에 대해 totalTrain Time이후에 이 함수가 자동 호출됨.
		// TrainComplete는 큐에 들어있던 순서대로 취합
		public void RegisterTroopTimer(long trainTime, long adjustTime)
		{	
			// Outside BUILD mode no timer is registered and isTraining is not set.
			if(RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.BUILD)
			{
				// Backdates the start by adjustTime and shortens the duration by the same amount:
				// trainTime 60 and adjustTime 5 at 2000 give trainStartTime 1995 and a 55 timer.
				trainStartTime = RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() - adjustTime;
				trainTime -= adjustTime;
				
				// Removed first so one ID never holds two timers.
				if(RenriVo.Base.TimerManager.instance.IsTimerExist(GetTimerID()) == true)
					RenriVo.Base.TimerManager.instance.RemoveTimerItem(GetTimerID());
			
				RenriVo.Base.TimerManager.instance.AddTimerItem(RenriVo.Base.TimerManager.TimerType.ServerTime,
			                                        GetTimerID(),
			                                        TrainComplete,
			                                        null,
			                                        trainTime);
				
				isTraining = true;
			}
		}
		
		
		// timerMannager 에 등록 된 것을 취소 시킴.
		public void RemoveTroopTimer()
		{	
 			if(RenriVo.Base.TimerManager.instance.IsTimerExist(GetTimerID()) == true)
				RenriVo.Base.TimerManager.instance.RemoveTimerItem(GetTimerID());
		}
		
		/// <summary>
		/// Reports the front troop as fully trained when the barrack is paused, not upgrading, has
		/// no timer and has troops queued.
		/// </summary>
		public void GetStoppedTroop(List<TrainningTroopInfo> trainningTroopInfoList)
		{
			if(isStoped == true && 
				isBeingUpgraded == false && 
				RenriVo.Base.TimerManager.instance.IsTimerExist(GetTimerID()) == false && 
				hasTroopsInQueue == true)
			{
				TrainningTroopInfo info = new TrainningTroopInfo();
				info.bgBarrack = this;
				info.troopType = this.troopType;
				info.elapsedTime = troopData.GetCurrentLevelTroopProductTable(troopType).trainTime;
				trainningTroopInfoList.Add(info);
			}
		}
		
		/// <summary>
		/// Rebuilds progress from the time since trainStartTime, walking units in queue order. Each
		/// unit whose cumulative train time fits is reported as done, and the leftover goes to
		/// adjustingStartTime. With 100 elapsed and [A×2 at 30, B×1 at 50], A ends at 30 and 60
		/// while B would end at 110, so two A are reported and 40 is carried.
		/// </summary>
		public void GetTranningTroopInfos(List<TrainningTroopInfo> outTrainningTroopInfos)
		{
			// While a timer exists, the timer drives completion and nothing is reported.
			if(RenriVo.Base.TimerManager.instance.IsTimerExist(GetTimerID()) == true)
			{
				return;
			}
			
			long duration = RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetDuration(trainStartTime);
			
			long troopTrainTime = 0;
			long elapsedTime = 0;
			
			foreach(var item in this.trainningTroopTypeInfos)
			{
				troopTrainTime = troopData.GetCurrentLevelTroopProductTable(item.troopType).trainTime;
				
				for(int i = 0 ; i < item.count ; ++i)
				{
					elapsedTime += troopTrainTime;
								
					if(duration - elapsedTime >= 0)
					{
                        this.adjustingStartTime = duration - elapsedTime;

                        TrainningTroopInfo info = new TrainningTroopInfo();
						info.bgBarrack = this;
						info.troopType = item.troopType;
						info.elapsedTime = elapsedTime;
						outTrainningTroopInfos.Add(info);
					}
					else
					{
						if(i == 0)
						{
							// If no troop of this entry fits, the time left after earlier entries
							// carries over. After an earlier fit, the leftover is already set.
							this.adjustingStartTime = duration - (elapsedTime - troopTrainTime);
						}
						
						return;
					}
						
				}
			}
		}
		
		/// <summary>
		/// Returns false once the front troop's train time has passed since trainStartTime.
		/// Otherwise it stores the elapsed time in adjustingStartTime and returns true; an empty
		/// queue returns true and leaves adjustingStartTime alone.
		/// </summary>
		public bool isTranningTroopAndHousingSpaceFull()
		{
			
			long duration = RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetDuration(trainStartTime);
			
			// 해당 트룹하우스의 트룹 타입 (큐 첫번쨰 주인공)
			if(trainningTroopTypeInfos.Count > 0)
			{	
				Player.Troop.TroopType troopType = trainningTroopTypeInfos[0].troopType;
				long troopTrainTime = troopData.GetCurrentLevelTroopProductTable(troopType).trainTime;
			
				if(duration - troopTrainTime >= 0)
				{
					return false;
				}
				else
				{
					this.adjustingStartTime = duration;
				}
			}
			return true;
		}
		
		
		// Deploy 된 troop은 troopData에서 관리됨
		private void DeployTroop(bool fromBarrack = true)
		{
			// Creates one troop of the front type at a random point inside the barrack. Only the
			// fromBarrack path hands the troop to the component through AddNewTroop; the other
			// path passes true instead of false for the last two creation flags.
			Troop.TroopProductTable production = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.troopData.GetCurrentLevelTroopProductTable(troopType);
			
			Vector3 initialPosition = compBgBarrack.GetRandomInnerPosition();
					
			if ( fromBarrack )
			{
				Troop.TroopObject troopObject = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.troopData.CreateNewTroopObject(production
						                                                                                                               , true
						                                                                                                               , true
																																	   , initialPosition
						                                                                                                               , false
						                                                                                                               , false);
				if(compBgBarrack != null)
				{
					compBgBarrack.AddNewTroop = troopObject;
				}
			}
			else
			{
				RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.troopData.CreateNewTroopObject(production
																								        , true
						                                                                                , true
																										, initialPosition
				                                                                           			    , true
					                                                                                    , true);	   
			}		
		}
		
		// remote Timer 이후의 Timer를 구별 짓기 위함
		public string GetTimerID()
		{
			// The ID is built from this barrack's id, so registering, checking and removing all
			// address the same timer.
			return "Barrack" + this.id;
		}
		
		
		/// <summary>
		/// Checks housing, Nectar, then Aether, and returns the first failure. A short resource
		/// gives INSUFFICIENT_RESOURCECAPACITY when the cost exceeds even storage capacity, else
		/// INSUFFICIENT_RESOURCE: a cost of 500 with 200 stored gives the latter at capacity 1000
		/// and the former at capacity 400.
		/// </summary>
		public TrainResultType CanEnqueue(Player.Troop.TroopType troopType)
		{
			// 조건 하나 하나 체크
			TrainResultType result = TrainResultType.SUCCESS;
			
			// 1. 수송 부대 용량 체크
			if(currentHousingSpace + troopData.GetCurrentLevelTroopProductTable(troopType).housingSpace > bgProductTable.capacity)
			{
				result = TrainResultType.INSUFFICIENT_CAPACITY;
				return result;
			}

			// 2. Nectar 체크
			if(troopData.GetCurrentLevelTroopProductTable(troopType).trainNectar > RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalNectar)
			{
				if(troopData.GetCurrentLevelTroopProductTable(troopType).trainNectar > RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity)
					result = TrainResultType.INSUFFICIENT_RESOURCECAPACITY;
				else
					result = TrainResultType.INSUFFICIENT_RESOURCE;
				
				return result;
			}

			// 3. Aether 체크
			if(troopData.GetCurrentLevelTroopProductTable(troopType).trainAether > RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalAether)
			{
				// 3.1. 용량 체크
				if(troopData.GetCurrentLevelTroopProductTable(troopType).trainAether > RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalAetherCapacity)
					result = TrainResultType.INSUFFICIENT_RESOURCECAPACITY;
				else
					result = TrainResultType.INSUFFICIENT_RESOURCE;
					
				return result;
			}

			return result;
		}
		
		// 총 시간
		public long GetTotalTrainingTime()
		{
			// Sums count × train time for the whole queue, then replaces the front troop's full
			// time with remainingTrainTime: [A×2 at 30, B×1 at 50] with 12 remaining gives 110 -
			// 30 + 12 = 92.
			long time = 0;
			
			if(hasTroopsInQueue == false)
				return time;
			
			foreach(var item in this.trainningTroopTypeInfos)
			{
				time += item.count*troopData.GetCurrentLevelTroopProductTable(item.troopType).trainTime;
			}
			// 처음 주인인 트레인타임을 빼준다.
			time -= troopData.GetCurrentLevelTroopProductTable(troopType).trainTime;
			// 현재 주인 트레인의 remainingTime을 준다.
			time += this.remainingTrainTime;
			
			return time;
		}
		
		/// <summary>
		/// Like GetTotalTrainingTime but counts only units that still fit army capacity when
		/// deployed in queue order; the front troop's full time is subtracted whether or not it
		/// fitted.
		/// </summary>
		public long GetTotalTrainingTimeBelowCapacity()
		{
			long time = 0;
			
			if(hasTroopsInQueue == false)
				return time;
			
			// This local shadows the field and starts from troops already deployed. With 15 used,
			// capacity 20 and three A at housing 2, the totals 17 and 19 count but 21 does not.
			int totalHousingSpace = troopData.totalTroopObjectHousingSpace;
			foreach(var item in this.trainningTroopTypeInfos)
			{
				for(int i = 0 ; i < item.count ; ++i )
				{
					totalHousingSpace += troopData.GetCurrentLevelTroopProductTable(item.troopType).housingSpace;
					if(totalHousingSpace <= bgData.totalTroopCapacity)
					{
						time += troopData.GetCurrentLevelTroopProductTable(item.troopType).trainTime;
					}
				}
			}
			// 처음 주인인 트레인타임을 빼준다.
			time -= troopData.GetCurrentLevelTroopProductTable(troopType).trainTime;
			// 현재 주인 트레인의 remainingTime을 준다.
			time += this.remainingTrainTime;
			
			return time;
		}
		
		// actionLog에 호출되는 함수
		public override Dictionary<string, object> SerializeActionLog(RenriVo.Manager.ActionLogType actionLogType)
		{
			// Only the TROOP_CURRNET_STATE log adds a barrack entry. It is keyed by id and holds
			// the queue layout Serialize writes, plus UID.
			var map = base.SerializeActionLog(actionLogType);
			
			if (actionLogType == RenriVo.Manager.ActionLogType.TROOP_CURRNET_STATE)
			{
				var barrackInfoMap = new Dictionary<string, object>();
				barrackInfoMap.Add("TRAIN_START_TIME", trainStartTime);
				barrackInfoMap.Add("TRAIN_ELAPSED_TIME", stopTrainElapsedTime);
				
				var trainningTroopTypeInfoList = new List<object>();
				foreach(var item in this.trainningTroopTypeInfos)
				{
					var traininngTroopTypeInfoList = new List<object>();
					traininngTroopTypeInfoList.Add(item.troopType.ToString());
					traininngTroopTypeInfoList.Add(item.count);
					trainningTroopTypeInfoList.Add(traininngTroopTypeInfoList);
				}
				barrackInfoMap.Add("TROOP_QUEUE", trainningTroopTypeInfoList);
				barrackInfoMap.Add("TRAIN_STOP", isStoped);
				barrackInfoMap.Add("UID", id);
				map.Add(this.id, barrackInfoMap);
			}

			return map;
		}
		
		// 배럭 버전별 deserializer가 여러 개 구성되어 있음
		public override Dictionary<string, object> Serialize()
		{
			// TROOP_QUEUE is a list of [type name, count] pairs in queue order, the layout the
			// version 101 branch of Deserialize reads.
			Dictionary<string , object> bgObjectInfoMap = base.Serialize();
			
			bgObjectInfoMap.Add("TRAIN_START_TIME", trainStartTime);
			bgObjectInfoMap.Add("TRAIN_ELAPSED_TIME", stopTrainElapsedTime);
			var trainningTroopTypeInfoList = new List<object>();
			foreach(var item in this.trainningTroopTypeInfos)
			{
				var traininngTroopTypeInfoList = new List<object>();
				traininngTroopTypeInfoList.Add(item.troopType.ToString());
				traininngTroopTypeInfoList.Add(item.count);
				trainningTroopTypeInfoList.Add(traininngTroopTypeInfoList);
			}
			bgObjectInfoMap.Add("TROOP_QUEUE", trainningTroopTypeInfoList);
			bgObjectInfoMap.Add("TRAIN_STOP", isStoped);

			return bgObjectInfoMap;
		}
		
		/// <summary>
		/// Picks the layout by bgData.version: 100 reads flat TROOP_QUEUE_TROOPTYPE_i /
		/// TROOP_QUEUE_COUNT_i keys, 101 the nested list; any other version restores only base
		/// fields. Entries are appended to the current queue, and Enum.Parse throws on an unknown
		/// type name.
		/// </summary>
		public override void Deserialize(Dictionary<string, object> bgObjectInfo)
		{
			var version = bgData.version;
			if (version == 100)
			{
				if(bgObjectInfo.ContainsKey("TROOP_QUEUE_COUNT") == true)
				{
					int count = DictionaryExtension.GetInt(bgObjectInfo, "TROOP_QUEUE_COUNT");
					
					// In this layout the elapsed time is read only when TRAIN_STOP is present.
					if(bgObjectInfo.ContainsKey("TRAIN_STOP") == true)
					{
						isStoped = DictionaryExtension.GetBool(bgObjectInfo, "TRAIN_STOP");
						if(bgObjectInfo.ContainsKey("TRAIN_ELAPSED_TIME") == true)
						{
							stopTrainElapsedTime = DictionaryExtension.GetLong(bgObjectInfo, "TRAIN_ELAPSED_TIME");
						}
					}
					
					if(bgObjectInfo.ContainsKey("TRAIN_START_TIME") == true)
					{
						trainStartTime = DictionaryExtension.GetLong(bgObjectInfo, "TRAIN_START_TIME");
					}


					for(int count_i = 0 ; count_i < count ; ++count_i)
					{						
						string str = DictionaryExtension.GetString(bgObjectInfo , "TROOP_QUEUE_TROOPTYPE_" + count_i.ToString());	
						Troop.TroopType troopType = (Troop.TroopType)Enum.Parse(typeof(Troop.TroopType) , str);
						
						// A type without its matching count key is skipped.
						if(bgObjectInfo.ContainsKey("TROOP_QUEUE_COUNT_" + count_i) == true)
						{
							int troopCount = DictionaryExtension.GetInt(bgObjectInfo, "TROOP_QUEUE_COUNT_" + count_i);
							TrainningTroopTypeInfo info = new TrainningTroopTypeInfo();
							
							info.troopType = troopType;
							info.count = troopCount;
							
							this.trainningTroopTypeInfos.Add(info);
						}
					}
				}
			}
			else if(version == 101)
			{
				if(bgObjectInfo.ContainsKey("TRAIN_STOP") == true)
				{
					isStoped = DictionaryExtension.GetBool(bgObjectInfo, "TRAIN_STOP");
				}
				if(bgObjectInfo.ContainsKey("TRAIN_ELAPSED_TIME") == true)
				{
					stopTrainElapsedTime = DictionaryExtension.GetLong(bgObjectInfo, "TRAIN_ELAPSED_TIME");
				}
				if(bgObjectInfo.ContainsKey("TRAIN_START_TIME") == true)
				{
					trainStartTime = DictionaryExtension.GetLong(bgObjectInfo, "TRAIN_START_TIME");
				}
				if(bgObjectInfo.ContainsKey("TROOP_QUEUE") == true)
				{
					var trainningTroopTypeInfoList = DictionaryExtension.GetObject(bgObjectInfo, "TROOP_QUEUE") as List<object>;
					List<object> trainningTroopTypeInfo = null;
					for(int i = 0 ; i < trainningTroopTypeInfoList.Count ; ++i)
					{
						trainningTroopTypeInfo = trainningTroopTypeInfoList[i] as List<object>;
						if(trainningTroopTypeInfo != null)
						{
							string str = System.Convert.ToString(trainningTroopTypeInfo[0]);
							Troop.TroopType troopType = (Troop.TroopType)Enum.Parse(typeof(Troop.TroopType) , str);
							int troopCount = System.Convert.ToInt32(trainningTroopTypeInfo[1]);
							
							TrainningTroopTypeInfo info = new TrainningTroopTypeInfo();
							info.troopType = troopType;
							info.count = troopCount;
							trainningTroopTypeInfos.Add(info);
						}
					}
				}
			}
			// Base fields are restored after the barrack's own.
			base.Deserialize(bgObjectInfo);
		}
		/// <summary>
		/// Reuses a CompBgBarrack already on the GameObject and adds one only when none exists.
		/// </summary>
		protected override CompBgObject AddComponent(GameObject bgGo)
		{
			CompBgObject compBgObject = bgGo.GetComponent<CompBgBarrack>();
			
			if (compBgObject == null) 
			{
				return bgGo.AddComponent<CompBgBarrack>();
			}
			
			return compBgObject;
		}
		
		public override void OnDoubleTouched()
		{
			// Opens the barrack window with this barrack as its argument.
			RenriVo.GUI.BaseSystem.WindowManager.instance.PushWindow<RenriVo.GUI.Windows.BarrackWindow>(this, true);
		}
	}
}
