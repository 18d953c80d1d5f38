/*
 * Shows the daily login reward as a grid of nine treasure boxes, of which the player may pick up
 * to three depending on the consecutive-login streak, and then grants the picked rewards to the
 * inbox. Init captures the arguments once per open, builds the box components, restores any boxes
 * already checked, and sets the key icons, description and button label. SetCheckMark updates the
 * key icons as boxes are picked. The OK button works in two phases keyed on the received flag: the
 * first press grants and reveals the rewards, the second closes. Both close paths clear the
 * captured arguments and destroy the boxes so the next open starts fresh.
 */
using UnityEngine;
using System.Collections.Generic;
using Beebyte.Obfuscator;

using RenriVo.Controller;
using RenriVo.Base;
using RenriVo.Manager;
using RenriVo.AssistantSystem.J;

using RenriVo.GUI.Components;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Hud;
using LocalizationSystem;
using Player.Inbox;
using Player.Vip;

namespace RenriVo.GUI.Windows
{
	public class DailyRewardWindow : BaseWindow
	{
		/// <summary>
		/// One reward entry: strID carries the voucher tid or the exp-stone grade depending on
		/// inboxItemType, and count is passed to the inbox item as its quantity.
		/// </summary>
		public class DailyReward
		{
			public InboxItemType inboxItemType;
			public string strID;
			public int count;

		}

		/// <summary>
		/// Arguments from the opener: continuous_cnt sets how many boxes can be picked, total_cnt
		/// drives the total-attendance badge, and received marks a reward that was already claimed.
		/// </summary>
		public class InitArguments
		{
			public bool view;
			public int total_cnt;
			public int maxSelectBox;
			public int continuous_cnt;
			public List<DailyReward> dailyRewardList;
			public int townhallLevel;
			public bool received;

		}
		
		private List<DailyReward> _dailyRewardList = new List<DailyReward>();
		private InitArguments _initArgs = null;

		private List<DailyRewardComponent> _dailyRewardComponents = new List<DailyRewardComponent>();
		
		public GameObject dailyTreasureBoxPrefab;
		/// <summary>
		/// Nine boxes are always built and revealed, and OpenTreasureBox reads one reward per box,
		/// so dailyRewardList must hold at least nine entries.
		/// </summary>
		private const int MAX_BOX_COUNT = 9;
		public int selectedCount{get;set;}
		
		public GameObject totalAttendanceRewardGo;
		public UILabel totalAttendanceCount;
		public string attendanceEnabledName;
		public string attendanceDisabledName;

		public UIGrid boxGrid; 

		public int maxSelectBox
		{
			get;
			private set;
		}

		private int _continuous_cnt
		{
			get;
			set;
		}
		
		private int _total_cnt
		{
			get;
			set;
		}
		
		
		public UILabel panDesc;
		public List<UITexture> KeyInfoList1 = new List<UITexture>();
		public List<UITexture> KeyInfoList2 = new List<UITexture>();
		public List<UITexture> KeyInfoList3 = new List<UITexture>();
		public UISprite[] checkBoxes;
		
		public UILabel okButtonLabel;
		public UILabel windowTitle;
		public UILabel noticeVIP;
		
		public override void Init (object windowInitArg)
		{
			base.Init (windowInitArg);
			
			if( !(windowInitArg is InitArguments) )
			{
				WindowManager.instance.PopWindow(null);
				return;
			}
			
			windowTitle.text = LocalizationTable.instance.GetString(LocalizationType.DailyRewardWindow_Title);
			VipRewardTable vipRewardTable = Player.Vip.VipTable.instance.GetVipRewardTable(Controller.Main.instance.myPlayerDataManager.playerData.vipData.grade);
			if(Controller.Main.instance.myPlayerDataManager.playerData.vipData.isVipEffectOn && (vipRewardTable != null && vipRewardTable.newDailyRewardTable))
			{
				windowTitle.text = LocalizationTable.instance.GetString(LocalizationType.VipInfo_DailyRewardWindow);
			}


			// Arguments are captured only once per open; Init can run again on the same window and
			// keeps the first set until a close clears _initArgs.
			if (_initArgs == null)
			{
				_initArgs = (InitArguments)windowInitArg;
				_dailyRewardList = _initArgs.dailyRewardList;
				_continuous_cnt = _initArgs.continuous_cnt;
				_total_cnt = _initArgs.total_cnt;
				// The streak is capped at three picks: continuous_cnt 5 gives 3, 2 gives 2, and 0
				// gives 0, in which case SetDailyKey touches no key set.
				maxSelectBox = _initArgs.continuous_cnt>3?3:_initArgs.continuous_cnt;
			}
			
			// The total-attendance badge shows only for counts 1 to 30; a count of 31 or 0 hides
			// it.
			if(_initArgs.total_cnt > 30 || _initArgs.total_cnt <= 0)
			{
				totalAttendanceRewardGo.SetActive (false);
			}
			else
			{
				totalAttendanceRewardGo.SetActive (true);
				totalAttendanceCount.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DailyRewardWindow_AttendCount), _initArgs.total_cnt);
			}

			if (attendanceEnabledName == string.Empty)
			{
				attendanceEnabledName = "CommonButton_checkboxColor";
			}

			if (attendanceDisabledName == string.Empty)
			{
				attendanceDisabledName = "CommonButton_checkbox";
			}

			// On a repeated Init the existing components are kept, because CreateRewardComponents
			// returns early while any exist.
			CreateRewardComponents();

			selectedCount = 0;
			// Rebuilds selectedCount from the boxes' own checked state and re-inits each checked
			// box as checked, so picks made before a repeated Init are kept.
			for (int i=0; i<_dailyRewardComponents.Count;++i)
			{
				if(_dailyRewardComponents[i].isBoxChecked)
				{
					selectedCount++;
					_dailyRewardComponents[i].Init(i, true);
					_dailyRewardComponents[i].GetComponent<JGameObject_TouchTrigger>().enabled = false;
					_dailyRewardComponents[i].GetComponent<UIButtonMessage>().enabled = true;
				}
			}
			
			// A claimed reward is shown already opened. Forcing selectedCount to the maximum lets
			// the next OK press pass its selection check and take the close branch, and
			// OpenTreasureBox skips granting because received is set.
			if(_initArgs.received)
			{
				okButtonLabel.text = LocalizationTable.instance.GetString(LocalizationType.DailyRewardWindow_Close);
				selectedCount = maxSelectBox;
				OpenTreasureBox();
			}
			else
			{
				okButtonLabel.text = LocalizationTable.instance.GetString(LocalizationType.DailyRewardWindow_Open);
			}

			
			SetDailyKey();

			SetPanDesc();

			SetCheckMark();
		}
		
		public override void Close ()
		{
			base.Close ();
		}
		
		private void DestroyRewardComponents()
		{
			int count = 0;
			
			// GetComponentsInChildren includes boxGrid's own transform, which comes first, so the
			// counter skips it and only the boxes are destroyed; passing true also reaches
			// inactive boxes.
			Transform[] transformList = boxGrid.GetComponentsInChildren<Transform>(true);
			
			foreach(Transform t in transformList)
			{
				count++;
				if(count == 1)
					continue;
				
				// Detaching first takes each box out of the grid right away, since Destroy only
				// takes effect at the end of the frame.
				t.parent = null;
				GameObject.Destroy(t.gameObject);
			}
			
			// Emptying the list lets CreateRewardComponents build a new set on the next open.
			_dailyRewardComponents.Clear ();
		}
		
		private void CreateRewardComponents()
		{
			// Components persist across repeated Init calls on the same window and are rebuilt
			// only after DestroyRewardComponents has cleared the list.
			if (_dailyRewardComponents.Count > 0) 
				return;

			for(int i=0;i<MAX_BOX_COUNT;++i)
			{
				GameObject dailyRewardComponentGo = (GameObject)GameObject.Instantiate(dailyTreasureBoxPrefab);
				dailyRewardComponentGo.transform.parent = boxGrid.transform;
				dailyRewardComponentGo.transform.localPosition = Vector3.zero;
				dailyRewardComponentGo.transform.localScale = new Vector3(135*1f,135*1f,1f);

				_dailyRewardComponents.Add (dailyRewardComponentGo.GetComponent<DailyRewardComponent>());
				// Every box starts unchecked; the check state is later read back through
				// isBoxChecked.
				_dailyRewardComponents [i].Init (i, false);
				_dailyRewardComponents[i].GetComponent<JGameObject_TouchTrigger>().enabled = false;
				_dailyRewardComponents[i].GetComponent<UIButtonMessage>().enabled = true;
			}

			// Asks the grid to lay out the newly parented boxes.
			boxGrid.repositionNow = true;
		}

		void SetPanDesc()
		{
			// Fills the description with the number of boxes to pick; for a non-negative streak
			// this equals maxSelectBox.
			panDesc.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DailyRewardWindow_Text), Mathf.Min(_continuous_cnt, maxSelectBox));
		}

		/// <summary>
		/// Shows only the key icon set that matches maxSelectBox and hides the other two; for any
		/// other value, such as 0, all three lists keep their current state.
		/// </summary>
		void SetDailyKey()
		{
			switch(maxSelectBox)
			{
			case 1:
				for (int i =0; i<KeyInfoList1.Count; ++i)
				{
					KeyInfoList1[i].gameObject.SetActive(true);			
				}
				for (int i =0; i<KeyInfoList2.Count; ++i)
				{
					KeyInfoList2[i].gameObject.SetActive(false);			
				}
				for (int i =0; i<KeyInfoList3.Count; ++i)
				{
					KeyInfoList3[i].gameObject.SetActive(false);			
				}
				break;
			case 2:
				for (int i =0; i<KeyInfoList1.Count; ++i)
				{
					KeyInfoList1[i].gameObject.SetActive(false);			
				}
				for (int i =0; i<KeyInfoList2.Count; ++i)
				{
					KeyInfoList2[i].gameObject.SetActive(true);			
				}
				for (int i =0; i<KeyInfoList3.Count; ++i)
				{
					KeyInfoList3[i].gameObject.SetActive(false);			
				}
				break;
			case 3:
				for (int i =0; i<KeyInfoList1.Count; ++i)
				{
					KeyInfoList1[i].gameObject.SetActive(false);			
				}
				for (int i =0; i<KeyInfoList2.Count; ++i)
				{
					KeyInfoList2[i].gameObject.SetActive(false);			
				}
				for (int i =0; i<KeyInfoList3.Count; ++i)
				{
					KeyInfoList3[i].gameObject.SetActive(true);			
				}
				break;
			}
		}

		/// <summary>
		/// Hides one key icon per picked box in the active set and leaves the rest visible. With
		/// maxSelectBox 3 and selectedCount 2, keys 0 and 1 are hidden and key 2 is shown; with
		/// maxSelectBox 1 any pick hides every key. When picks exceed the cap it returns false and
		/// changes nothing.
		/// </summary>
		public bool SetCheckMark()
		{	
			if(maxSelectBox < selectedCount)
				return false;

			switch(maxSelectBox)
			{
			case 1:
				if(selectedCount == 0)
				{
					for (int i=0;i < KeyInfoList1.Count; ++i)
					{
						KeyInfoList1[i].gameObject.SetActive(true);
					}
				}
				else
				{
					for (int i=0;i < KeyInfoList1.Count; ++i)
					{
						KeyInfoList1[i].gameObject.SetActive(false);
					}
				}
				break;
			case 2:
				if(selectedCount == 0)
				{
					for (int i=0;i < KeyInfoList2.Count; ++i)
					{
						KeyInfoList2[i].gameObject.SetActive(true);
					}
				}
				else
				{
					for (int i=0;i < KeyInfoList2.Count; ++i)
					{
						if(i <= (selectedCount -1) )
						{
							KeyInfoList2[i].gameObject.SetActive(false);
						}
						else{
							KeyInfoList2[i].gameObject.SetActive(true);
						}
					}
				}
				break;
			case 3:
				if(selectedCount == 0)
				{
					for (int i=0;i < KeyInfoList3.Count; ++i)
					{
						KeyInfoList3[i].gameObject.SetActive(true);
					}
				}
				else
				{
					for (int i=0;i < KeyInfoList3.Count; ++i)
					{
						if(i <= (selectedCount -1) )
						{
							KeyInfoList3[i].gameObject.SetActive(false);
						}
						else{
							KeyInfoList3[i].gameObject.SetActive(true);
						}
					}
				}
				break;
			}
			return true;
		}
		
		/// <summary>
		/// Unless the reward was already received, grants the first maxSelectBox rewards to the
		/// inbox, then reveals all nine boxes: checked boxes pop and unchecked ones show.
		/// </summary>
		private void OpenTreasureBox()
		{
			Player.PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
			InboxItemType inboxItemType = InboxItemType.NONE;
			InboxItem inboxItem = null;
			// Skipped when received is set, so reopening a claimed reward shows the boxes without
			// granting them again.
			if(_initArgs.received == false)
			{
				for(int i=0;i<maxSelectBox;++i)
				{
					inboxItemType = _dailyRewardList[i].inboxItemType;

					inboxItem = playerData.inboxData.CreateInboxItem(inboxItemType, false, true, _dailyRewardList[i].count);
					// A null item gets no title, message or expiry, and the loop moves on to the
					// next reward.
					if(inboxItem == null)
						continue;
					
					inboxItem.title = LocalizationType.DailyReward_Title.ToString();
					inboxItem.message = LocalizationType.DailyReward_Message.ToString();
					// The item expires after the configured daily reward lifetime, counted from
					// the current server time.
					inboxItem.expirationTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() + ConfigDataTable.instance.dailyRewardTime;
					
					// Only these three types take extra data from strID; other types carry only
					// the count passed to CreateInboxItem.
					if(inboxItemType == InboxItemType.WEAPON_VOUCHER)
					{
						(inboxItem as InboxItemWeaponVoucher).tid = _dailyRewardList[i].strID;
					}
					else if(inboxItemType == InboxItemType.ARMOR_VOUCHER)
					{
						(inboxItem as InboxItemArmorVoucher).tid = _dailyRewardList[i].strID;
					}
					else if(inboxItemType == InboxItemType.EXP_STONE)
					{
						(inboxItem as InboxItemExpStone).grade = _dailyRewardList[i].strID;
						(inboxItem as InboxItemExpStone).count = _dailyRewardList[i].count;
					}
				}
			}
			
			// Checked boxes take rewards from index 0 in grid order, so they show exactly the
			// rewards granted above. For example, with boxes 4 and 7 checked, box 4 shows reward 0
			// and box 7 shows reward 1.
			int num = 0;
			for(int i=0;i<MAX_BOX_COUNT;++i)
			{
				if(_dailyRewardComponents[i].isBoxChecked)
				{
					_dailyRewardComponents[i].SetBoxReward(_dailyRewardList[num]);
					_dailyRewardComponents[i].checkMark.gameObject.SetActive(false);
					_dailyRewardComponents[i].GetComponent<JGameObject_SetTrigger>().SetTrigger("Pop");
					num++;
				}	
			}
						
			// Unchecked boxes continue from num. In the example, boxes 0–3, 5, 6 and 8 show
			// rewards 2 through 8, so nine entries are read in total.
			for(int i=0;i<MAX_BOX_COUNT;++i)
			{
				if(_dailyRewardComponents[i].isBoxChecked)
					continue;
				
				_dailyRewardComponents[i].SetBoxReward(_dailyRewardList[num]);
				_dailyRewardComponents[i].GetComponent<JGameObject_SetTrigger>().SetTrigger("Show");
				num++;
			}
		}
		
		[SkipRename]
		private void OnClickOkButton()
		{	
			// Both branches need the exact count, so before claiming, the player must have picked
			// every allowed box.
			if(selectedCount != maxSelectBox)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_SelectBox), 5.0f);
				return;
			}
			
			if(_initArgs.received == false)
			{
				// open box
				OpenTreasureBox ();
				NetworkManager.instance.RequestActionLogRewardDailyBox ();

				if (okButtonLabel != null)
				{
					okButtonLabel.text = LocalizationTable.instance.GetString(LocalizationType.DailyRewardWindow_Close);
				}

				// Hides the HUD's daily reward button once the reward is claimed.
				BuildHud buildHud = NguiController.instance.buildHud.GetComponent<BuildHud>();
				if(buildHud != null)
				{
					if (buildHud.dailyRewardButton != null)
						buildHud.dailyRewardButton.SetActive(false);
				}

				// Stores the coming midnight in server time, which is the current time plus the
				// time left until midnight.
				Main.instance.myPlayerDataManager.dailyRewardReceiveTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() + JWWW.instance.serverTimestamp.GetRemainingMidnightTimestamp();

				if(Settings.instance.sound)
					AudioController.Play("OpenTreasureBox");
				
				// Switches the OK button to its close branch for the next press.
				_initArgs.received = true;
				return;

			}
			else
			{
				// close
				_initArgs = null;
				// Together with clearing _initArgs, this makes the next Init take fresh arguments
				// and build a new grid.
				DestroyRewardComponents();
				WindowManager.instance.PopWindow(null);
			}

		}
		
		[SkipRename]
		private void OnClickCloseButton()
		{
			// The same teardown as the OK button's close branch, without claiming anything.
			_initArgs = null;
			DestroyRewardComponents();
			WindowManager.instance.PopWindow(null);

		}
		
		[SkipRename]
		private void OnClickTotalAttendanceReward()
		{
			// Opens the attendance detail window on top, passing along this window's arguments
			// except received.
			DailyLoginRewardWindow.InitArguments dailyLoginRewardArgs;
			dailyLoginRewardArgs = new DailyLoginRewardWindow.InitArguments();
			dailyLoginRewardArgs.maxSelectBox = this.maxSelectBox;
			dailyLoginRewardArgs.continuous_cnt = _initArgs.continuous_cnt;
			dailyLoginRewardArgs.dailyRewardList = _initArgs.dailyRewardList;
			dailyLoginRewardArgs.total_cnt = _initArgs.total_cnt;
			dailyLoginRewardArgs.townhallLevel = _initArgs.townhallLevel;
			dailyLoginRewardArgs.view = _initArgs.view;
			
			WindowManager.instance.PushWindow<DailyLoginRewardWindow>(dailyLoginRewardArgs, true);
		}
		
	}
}
