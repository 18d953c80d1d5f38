/*
 * Lets the player pick guild war guardians from the guild's member list. Init stores the finish
 * callback and requests guild info only when a callback was given. The response refreshes the
 * shared guild data and builds one checkbox row for each member who joined no later than the
 * guild's registration time. A coroutine then pre-checks up to the maximum. Every check change
 * goes through one counter, which keeps the count label and the confirm button in step. Confirm
 * gathers the checked rows and sends the registration; on success it reports through the callback
 * and pops the window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components.GuildWar;
using RenriVo.Manager;
using LocalizationSystem;
using Player.Guild;
using UnityEngine;

namespace RenriVo.GUI.Windows
{
	public class GuildWarSelectUserWindow : BaseWindow
	{
		public GameObject guildWarSelectUserComponent; //길드원 개인정보 컴포넌트
		public GameObject guildWarSelectUserGrid;
		public UILabel selectedUserCountLabel;
		public UIImageButton confirmButton;
		
		public long _guildInfoConnectedTime = 0;

		private GuildWarSelectUserWindowData initArg;

		private long _guildUid;
		private int _guardianCount;
		/// <summary>
		/// Upper bound on selected guardians; the confirm button is enabled only when the count
		/// reaches exactly this value.
		/// </summary>
		private int _maxGuardianCount = 10;
		
		private List<GuildUserInfo> _guildUserInfoList = new List<GuildUserInfo>();

		public OnGuardianSelectFinished onGuardianSelectFinished = null;

		public struct GuildWarSelectUserWindowData
		{
			public OnGuardianSelectFinished onGuardianSelectFinished;
		}

		public delegate void OnGuardianSelectFinished(bool value);
		
		/// <summary>
		/// Set once the member list is built; confirm does nothing before that, so taps made while
		/// the request is pending send nothing.
		/// </summary>
		private bool isCreated = false;

		public override void Init(object windowInitArg)
		{
			// The counter is reset even when Init returns early below, so a repeated Init always
			// starts counting from zero.
			_guardianCount = 0;
			initArg = (GuildWarSelectUserWindowData)windowInitArg;
			onGuardianSelectFinished = initArg.onGuardianSelectFinished;
			
			// Without a callback no request is sent and the grid keeps whatever rows it had.
			if (onGuardianSelectFinished == null)
			{
				return;
			}

			isCreated = false;
			RequestMemberList();
		}

		public override void Close()
		{
			base.Close();
		}

		//멤버 리스트 요청
		public void RequestMemberList()
		{
			NetworkManager.instance.RequestGuildInfo(Main.instance.myPlayerDataManager.playerData.basicData.guildUid,
				new DelegateCallbackDictionary(DidOnRequestGuildInfo), true);
		}

		// 멤버 리스트 요청 리시브
		public void DidOnRequestGuildInfo(ServerErrorType errorType, object data)
		{
			if (errorType != ServerErrorType.SERVER_ERROR_NONE)
			{
				return;
			}

			Dictionary<string, object> guildInfoData = data as Dictionary<string, object>;
			Main.instance.guildDataManager.myGuildData.DeserializeGuildInfo(guildInfoData);
			Main.instance.myPlayerDataManager.playerData.basicData.SetGuildInfoConnectedTime(
				JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());
			
			//멤버 정보 리스트 생성
			CreateGuildInfoList();
			isCreated = true;
		}

		//멤버 정보 리스트 생성
		public void CreateGuildInfoList()
		{
			// Old rows are removed first because this also runs again when Init is re-run after a
			// failed registration.
			RenriVoUtility.DeleteChildObject(guildWarSelectUserGrid);
			GuildData guildData = Main.instance.guildDataManager.myGuildData;
			if (guildData.memberList != null)
			{
				// If the shared guild data has no member list, the previously stored list is kept
				// and used.
				_guildUserInfoList = guildData.memberList;

			}

			int passedPlayerCount = 0;
			for (int i = 0; i < _guildUserInfoList.Count; i++)
			{
				// Members who joined after the guild's registration time get no row but are
				// counted, so the auto-selection knows how many rows exist. Example: 12 members
				// with 3 late joiners give 9 rows and passedPlayerCount 3.
				if (guildData.registerTime < _guildUserInfoList[i].joinedTime)
				{
					passedPlayerCount++;
					continue;
				}
				
				GameObject Go = Instantiate(guildWarSelectUserComponent);
				GuildWarSelectedUserComponent userComponent = Go.GetComponent<GuildWarSelectedUserComponent>();
				userComponent.Init(_guildUserInfoList[i]);
				// Each row reports its checkbox changes to this handler and receives its accept or
				// refuse result.
				userComponent.onClickCheckboxHandler = OnClickUserSelectCheckBox;
				
				Go.transform.parent = guildWarSelectUserGrid.transform;
				Go.transform.localPosition = Vector3.zero;
				Go.transform.localScale = Vector3.one;
				
			}
			
			StartCoroutine(SelectGuardianAutomatically(passedPlayerCount));

			guildWarSelectUserGrid.GetComponent<UIGrid>().repositionNow = true;
		}

		private IEnumerator SelectGuardianAutomatically(int passedPlayerCount)
		{
			// Waits one frame before reading the grid's children.
			yield return null;

			int playerCount = _guildUserInfoList.Count - passedPlayerCount;
			// Example: 9 rows give 9 checks, a label of "9/10" and a disabled confirm button; 15
			// rows with none skipped give 10 checks, "10/10" and an enabled button.
			playerCount = Mathf.Min(playerCount, _maxGuardianCount);

			for (int i = 0; i < playerCount; i++)
			{
				// Rows are checked by child index, assuming the grid's first children are the rows
				// built above.
				guildWarSelectUserGrid.transform.GetChild(i).GetComponent<GuildWarSelectedUserComponent>().isChecked = true;
				OnClickUserSelectCheckBox(true);
			}
		}
		
		[Beebyte.Obfuscator.SkipRename]
		void OnClickCloseButton()
		{
			WindowManager.instance.PopWindow();
		}

		bool OnClickUserSelectCheckBox(bool isChecked)
		{
			int currentCount = _guardianCount;
			if (isChecked)
			{
				currentCount++;
			}
			else
			{
				currentCount--;
			}

			// An increase past the maximum is refused and leaves the count and label unchanged;
			// decreases are always applied.
			if (currentCount > _maxGuardianCount)
			{
				return false;
			}

			_guardianCount = currentCount;
			selectedUserCountLabel.text = _guardianCount + "/" + _maxGuardianCount;
			
			if (_guardianCount < _maxGuardianCount)
			{
				confirmButton.isEnabled = false;
			}
			else
			{
				confirmButton.isEnabled = true;
			}

			return true;
		}
		
		//컨펌 버튼
		[Beebyte.Obfuscator.SkipRename]
		void OnClickConfirmButton()
		{
			if (!isCreated)
			{
				return;
			}
			
			List<GuildUserInfo> selectedGuildUserInfoList = new List<GuildUserInfo>();
			// Selection is read from the rows themselves, so the list sent matches what is shown
			// as checked.
			for (int i = 0; i < guildWarSelectUserGrid.transform.childCount; i++)
			{
				GuildWarSelectedUserComponent userComponent = guildWarSelectUserGrid.transform.GetChild(i).GetComponent<GuildWarSelectedUserComponent>();
				if(userComponent.isChecked)
				{
					selectedGuildUserInfoList.Add(userComponent.GetGuildUserInfo());
				}
			}

			Main.instance.guildDataManager.myGuildData.RequestRegisterGuildWar(selectedGuildUserInfoList, ResponseRegisterGuildWarProtecter);
		}

		private void ResponseRegisterGuildWarProtecter(ServerErrorType errorType, Dictionary<string, object> p_Dic)
		{
			if (errorType != ServerErrorType.SERVER_ERROR_NONE)
			{
				NetworkManager.instance.ShowSystemMessageServerError(errorType);
				// After a server error the window re-runs Init with the stored argument, which
				// resets the counter and requests and rebuilds the member list.
				Init(initArg);
				return;
			}
			
			FiveRocksManager.instance.TrackGuildWarRegister(Main.instance.guildDataManager.myGuildData.memberList.Count); 
			
			//수호자 등록 하였습니다.
			NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GuildWarHud_GuildWarMasterApplied));
			
			if (onGuardianSelectFinished != null)
			{
				onGuardianSelectFinished(true);
			}
			
			WindowManager.instance.PopWindow();
		}
	}
}
