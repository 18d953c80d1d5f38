/*
 * Shows one friend row and runs the resource-boosting cycle with that friend. Init fills the
 * labels from a FriendInfo, loads this friend's completed and total boosting entries from the
 * player's social data, keeps the earliest entry for display, and starts CheckTime once a second.
 * CheckTime switches the row between a harvest button, the gold and nectar produce buttons, and a
 * progress bar. A produce click sends a boosting request whose callback restarts the timer through
 * SetBoostingTime. Harvesting collects through the social data, logs the collected entries and
 * re-runs Init.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FriendListComponent : MonoBehaviour
{
	//UI field.
	public GameObject						infoButton;
	public UILabel							levelLabel;
	public GameObject						boostingGoldBtn;
	public GameObject						boostingNectarBtn;
	public GameObject						boostingInfo;
	public UILabel							resourceValueLabel;
	public UISprite							goldImage;
	public UISprite							nectarImage;
	public UILabel							remainedTimeLabel;
	public UISlider							progressBar;
	public GameObject						harvestButton;
	public UILabel							nicknameLabel;
	public UILabel							guildnameLabel;
	public UITexture						guildSymbol;
	public UILabel							trophyLabel;
	public UILabel							lastInteractionLabel;
	public UILabel							goldLabel;
	public UILabel							nectarLabel;
	public UISprite							friendStateImage;
	
	/// <summary>
	/// Set by Init and read by the button handlers, which send its uid.
	/// </summary>
	public Player.Social.FriendInfo			friendInfo { get; private set; }
	
	//Private field.
	private long							_boostingTime = 0;
	/// <summary>
	/// Amount shown next to the gold or nectar icon during boosting. It comes from the earliest
	/// entry, or from the friend's resource when a produce button is clicked.
	/// </summary>
	private int								_resourceValue = 0;
	
	/// <summary>
	/// Entries for this friend that are ready to harvest. Init replaces this list with the one from
	/// social data, and any entry here makes CheckTime show the harvest button.
	/// </summary>
	private List<Player.Social.SocialBoostingData> _completedBoostingData = new List<Player.Social.SocialBoostingData>();
	public List<Player.Social.SocialBoostingData> completedBoostingData
	{
		get { return _completedBoostingData; }
	}
	/// <summary>
	/// All boosting entries for this friend, scanned for the earliest boostingTime.
	/// </summary>
	private List<Player.Social.SocialBoostingData> _totalBoostingData = new List<Player.Social.SocialBoostingData>();
	public  List<Player.Social.SocialBoostingData> totalBoostingData
	{
		get { return _totalBoostingData; }
	}
	/// <summary>
	/// Selects which icon, gold or nectar, CheckTime shows.
	/// </summary>
	private bool							_isGold = true;
	/// <summary>
	/// Start time of the earliest boosting entry; long.MaxValue means none has been found yet.
	/// </summary>
	private long							_minTime = long.MaxValue;
	
	/// <summary>
	/// Both OnDestroy and OnDisable cancel the repeating CheckTime, so the timer stops when the row
	/// is disabled or destroyed.
	/// </summary>
	void OnDestroy()
	{
		CancelInvoke("CheckTime");
	}
	
	void OnDisable()
	{
		CancelInvoke("CheckTime");
	}
	
	public void Init(Player.Social.FriendInfo info)
	{
		friendInfo = info;
		
		string fnick = friendInfo.nick;
		
		// Names of 8 or more characters keep their first 8 and get "..." appended, so "ABCDEFGHIJ"
		// becomes "ABCDEFGH...".
		if (fnick.Length >= 8)
		{
			fnick = friendInfo.nick.Substring(0,8)+"...";
		}
		
		nicknameLabel.text = fnick;
		levelLabel.text = info.level.ToString();
		
		goldLabel.text		= friendInfo.resourceGold.ToString();
		nectarLabel.text	= friendInfo.resourceNectar.ToString();
		trophyLabel.text	= friendInfo.trophy.ToString();
		
		_boostingTime = friendInfo.boostingTime;
		
		//Set lastInteraction.
		System.TimeSpan lastLogin = System.TimeSpan.FromMilliseconds(JWWW.instance.serverTimestamp.GetDuration(friendInfo.lastLoginTime));
		
		// Whole days since the friend's last login pick the face against two ConfigDataTable
		// thresholds. With thresholds of 3 and 7, 2 days gives the smile, 5 gives the default and
		// 7 or more gives the sad face.
		if(lastLogin.Days < ConfigDataTable.instance.timeSpanFrequentUser)	//UI_HappyFace
		{
			friendStateImage.spriteName = "CommonIcon_smile";
		}
		else if(lastLogin.Days < ConfigDataTable.instance.timeSpanLessFrequentUser)	//UI_DefaultFace
		{
			friendStateImage.spriteName = "CommonIcon_default";
		}
		else	//UI_SadFace
		{
			friendStateImage.spriteName = "CommonIcon_sad";
		}

		// Both lists are fetched fresh on every Init, so a call after harvesting shows the current
		// entries.
		_completedBoostingData = Main.instance.myPlayerDataManager.playerData.socialData.getCompleteSocialBoostingDataList(friendInfo.uid);
		_totalBoostingData = Main.instance.myPlayerDataManager.playerData.socialData.GetTotalBoostingDataByUid(friendInfo.uid);
		
		// Keeps the earliest boosting entry; its amount and type feed the timer display. _minTime
		// is reset here, so a repeated Init picks the earliest of the current entries.
		_minTime = long.MaxValue;
		// The strict comparison keeps the first of several entries with equal times.
		for (int i = 0; i < _totalBoostingData.Count; i++)
		{
			if (_minTime > _totalBoostingData[i].boostingTime)
			{
				_minTime = _totalBoostingData[i].boostingTime;
				_resourceValue = _totalBoostingData[i].resourceValue;
				
				// The entry's type name is compared case-insensitively to "gold", and any other
				// type is shown as nectar.
				if (_totalBoostingData[i].type.ToString().ToLower() == "gold")
				{
					_isGold = true;
				}
				else
				{
					_isGold = false;
				}
			}
		}
		
		if(info.guildUid > 0)
		{
			//Set guildname.
			string gname = info.guildName;
			
			// Guild names longer than 12 characters are cut to 12 plus "...".
			if(gname.Length > 12)
			{
				gname = gname.Substring(0, 12) + "...";
			}
			
			guildnameLabel.text = gname;
			
			//Set guildSymbol.
			Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(guildSymbol, info.guildTextureId);
		}
		else
		{
			// With a guild uid of 0 or less, the social basic data fills in the placeholder symbol
			// and name.
			Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(guildSymbol, guildnameLabel);
		}
		
		lastInteractionLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(
			LocalizationSystem.LocalizationType.FriendWindow_LastInteraction), 
			JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(
				JWWW.instance.serverTimestamp.GetDuration(
					friendInfo.relationTime)));
		
		//Change infoButton position.
		float btnScaleX = infoButton.transform.localScale.x * infoButton.transform.GetChild(0).localScale.x;
		// Places the info button just right of the nickname text. The position is the label's x,
		// plus its rendered width (scale times relativeSize), plus the button's scaled width. For
		// example, a label at 10 with width 120 and a button width of 30 gives 160.
		float posX = nicknameLabel.transform.localPosition.x + btnScaleX + (nicknameLabel.transform.localScale.x * nicknameLabel.relativeSize.x);
		infoButton.transform.localPosition = new Vector3(posX, infoButton.transform.localPosition.y, infoButton.transform.localPosition.z);
		
		//Set remainedTime.
		InvokeRepeating("CheckTime", 0, 1);
	}
	
	/// <summary>
	/// Called once a second. Completed entries take priority over everything else. Otherwise, the
	/// time left on this friend's own boosting window (boostingLimitTime minus the time since
	/// _boostingTime) decides between the produce buttons and the progress display. The first two
	/// branches cancel the timer, while the progress branch keeps it running.
	/// </summary>
	private void CheckTime()
	{
		if (completedBoostingData.Count > 0)
		{
			if (boostingGoldBtn.activeSelf)			{ boostingGoldBtn.SetActive(false); }
			if (boostingNectarBtn.activeSelf)		{ boostingNectarBtn.SetActive(false); }
			if (boostingInfo.activeSelf)			{ boostingInfo.SetActive(false); }
			if (!harvestButton.activeSelf)			{ harvestButton.SetActive(true); }
			
			WindowManager.instance.GetWindow<FriendsWindow>().RefreshCompletedResources();
			
			CancelInvoke("CheckTime");
			return;
		}
		
		// For example, with a limit of 3600000 and 3700000 elapsed since _boostingTime, limitTime
		// is -100000, so the produce buttons return and the timer stops.
		long limitTime = ConfigDataTable.instance.boostingLimitTime - JWWW.instance.serverTimestamp.GetDuration(_boostingTime);
		
		if (limitTime <= 0)
		{
			if (!boostingGoldBtn.activeSelf)		{ boostingGoldBtn.SetActive(true); }
			if (!boostingNectarBtn.activeSelf)		{ boostingNectarBtn.SetActive(true); }
			if (boostingInfo.activeSelf)			{ boostingInfo.SetActive(false); }
			if (harvestButton.activeSelf)			{ harvestButton.SetActive(false); }
			
			WindowManager.instance.GetWindow<FriendsWindow>().RefreshCompletedResources();
			
			CancelInvoke("CheckTime");
		}
		else
		{
			long needTime = JWWW.instance.serverTimestamp.GetDuration(_minTime);
			
			// Remaining time is measured from the earliest entry. With a limit of 3600000 and
			// 900000 elapsed, 2700000 remains and the bar reads 0.25.
			long remainedTime = ConfigDataTable.instance.boostingLimitTime - needTime;
			
			// A negative remainder changes nothing on this tick, and the timer keeps running.
			if(remainedTime >= 0)
			{
				if (boostingGoldBtn.activeSelf)		{ boostingGoldBtn.SetActive(false); }
				if (boostingNectarBtn.activeSelf)	{ boostingNectarBtn.SetActive(false); }
				if (!boostingInfo.activeSelf)		{ boostingInfo.SetActive(true); }
				if (harvestButton.activeSelf)		{ harvestButton.SetActive(false); }
				
				goldImage.gameObject.SetActive(_isGold);
				nectarImage.gameObject.SetActive(!_isGold);
				
				// The "#,0" format groups thousands, so 12500 shows as "12,500".
				resourceValueLabel.text = _resourceValue.ToString("#,0");
				remainedTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainedTime); 
				// Clamping keeps the fraction within 0 to 1 even if the elapsed time exceeds the
				// limit.
				progressBar.sliderValue = Mathf.Clamp((float)needTime / (float)ConfigDataTable.instance.boostingLimitTime, 0.0f, 1.0f);
			}
		}
	}
	
	/// <summary>
	/// Runs after a boosting request. It stamps the friend and this row with the current server
	/// time, re-reads the entries, and restarts CheckTime, which may have cancelled itself.
	/// </summary>
	private IEnumerator SetBoostingTime()
	{
		friendInfo.boostingTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
		
		_boostingTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
				
		// The scan starts from now and picks the earliest entry at or before now. Because it uses
		// >=, a later entry with an equal time replaces an earlier one.
		_minTime = _boostingTime;
		_totalBoostingData = Main.instance.myPlayerDataManager.playerData.socialData.GetTotalBoostingDataByUid(friendInfo.uid);
		
		for(int i = 0; i < _totalBoostingData.Count; i++)
		{
			if (_minTime >= _totalBoostingData[i].boostingTime)
			{
				_minTime = _totalBoostingData[i].boostingTime;
				_resourceValue = _totalBoostingData[i].resourceValue;
				
				if (_totalBoostingData[i].type.ToString().ToLower() == "gold")
				{
					_isGold = true;
				}
				else
				{
					_isGold = false;
				}
			}
		}
		
		Main.instance.myPlayerDataManager.playerData.socialData.isSocialConnecting = true;
		
		//Refresh
		yield return null;
		
		// The once-a-second timer restarts after the one-frame wait above.
		InvokeRepeating("CheckTime", 0, 1);		
	}
	
	private void OnClickHarvestButton()
	{
		//기간이 지난 소셜 자원들을 하나로 합쳐서 한번에 받는다.
		Main.instance.myPlayerDataManager.playerData.socialData.CollectCompletedSocialBoostingByUid(friendInfo.uid, DidCollectedSocialResource);
	}
	
	private void DidCollectedSocialResource()
	{
		// Each completed entry becomes a two-element list of its boostingTime and fuid. The entry
		// is also removed from the social data's collect list by its Index.
		List<object> collectList = new List<object>();
		
		for(int i = 0; i < completedBoostingData.Count; i++)
		{
			List<long> argsList = new List<long>();
			argsList.Add(completedBoostingData[i].boostingTime);
			argsList.Add(completedBoostingData[i].fuid);
			collectList.Add(argsList);
			
			Main.instance.myPlayerDataManager.playerData.socialData.RemoveCollectList(completedBoostingData[i].Index);
		}
		
		StartCoroutine(CollectedSocialResource(collectList));
	}
	
	/// <summary>
	/// Sends the collected pairs as an action log, then re-runs Init to reload this friend's
	/// entries and restart the timer.
	/// </summary>
	private IEnumerator CollectedSocialResource(List<object> collectList)
	{
		NetworkManager.instance.RequestActionLogFriendResourceCollected(collectList);
		
		Init(friendInfo);
		
		yield return null;
	}
	
	private void OnClickProduceGold()
	{
		if(CheckCanProduce())
		{
			boostingGoldBtn.SetActive(false);
			boostingNectarBtn.SetActive(false);
			
			// These values are stored before the request, so the progress display shows this
			// amount and the gold icon once the timer runs.
			_resourceValue = friendInfo.resourceGold;
			_isGold = true;
			
			NetworkManager.instance.RequestFriendBoosting(friendInfo.uid, "gold", friendInfo.resourceGold, DidOnClickProduceGoldNectar);
		}
	}
	
	private void OnClickProduceNectar()
	{
		if(CheckCanProduce())
		{
			boostingGoldBtn.SetActive(false);
			boostingNectarBtn.SetActive(false);
			
			_resourceValue = friendInfo.resourceNectar;
			_isGold = false;
			
			NetworkManager.instance.RequestFriendBoosting(friendInfo.uid, "nectar", friendInfo.resourceNectar, DidOnClickProduceGoldNectar);
		}
	}
	
	/// <summary>
	/// Two limits block a request: the total boosting count against socialBoostingListCount, and
	/// this player's own count against socialBoostingRequestMaxCount. Either one enqueues the same
	/// one-button notice, whose two buttons both dequeue it, and returns false.
	/// </summary>
	private bool CheckCanProduce()
	{
		//도움받을수 있는 숫자가 지났을때
		if(Main.instance.myPlayerDataManager.playerData.socialData.totalSocialBoostingCount >= ConfigDataTable.instance.socialBoostingListCount)
		{
			OneButtonPopup.InitArguments arg = new OneButtonPopup.InitArguments();
			arg.titleText						= LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SocialResourceEnoughPopup_Title);
			arg.descText						= LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SocialResourceEnoughPopup_Desc);
			arg.buttonText						= LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SocialResourceEnoughPopup_Button);
			arg.resourceType					= BasePopup.ResourceType.NONE;
			arg.buttonClickHandler				= DequeuePopup;
			arg.closeButtonClilckHandler		= DequeuePopup;
		
			PopupManager.instance.Enqueue<OneButtonPopup>(arg, BasePopup.PopupType.NORMAL);
			return false;
		}
		
		//오늘 친구에게 1:1로 도우미 요청할수 있는 숫자가 지났을때
		if(Main.instance.myPlayerDataManager.playerData.socialData.mySocialBoostingCount >= ConfigDataTable.instance.socialBoostingRequestMaxCount)
		{
			OneButtonPopup.InitArguments arg = new OneButtonPopup.InitArguments();
			arg.titleText						= LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SocialResourceEnoughPopup_Title);
			arg.descText						= LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SocialResourceEnoughPopup_Desc);
			arg.buttonText						= LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SocialResourceEnoughPopup_Button);
			arg.resourceType					= BasePopup.ResourceType.NONE;
			
			arg.buttonClickHandler				= DequeuePopup;
			arg.closeButtonClilckHandler		= DequeuePopup;
		
			PopupManager.instance.Enqueue<OneButtonPopup>(arg, BasePopup.PopupType.NORMAL);
			return false;
		}
		return true;
	}
	
	private void DequeuePopup(object arg)
	{
		PopupManager.instance.Dequeue();
	}
	
	private void DidOnClickProduceGoldNectar(ServerErrorType errorType, System.Object data)
	{
		// data is cast directly to bool, so the callback expects a bool result object.
		bool isResult = (bool)data;
		
		if (isResult)
		{
			NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(
				LocalizationSystem.LocalizationType.FriendWindow_BoostingMessage), 5.0f);
			
			//미션 : 소셜 자원 도움 받기
			Main.instance.myPlayerDataManager.playerData.socialData.ResetsocialResourceReceivedTime();
			
			//VFX
			Main.instance.myPlayerDataManager.playerData.socialData.CreateSocialFreindEffect(
				Main.instance.myPlayerDataManager.playerData.bgData.cachedBgTownHall.compBgObject.transform, false);
			
			//업적 : 리소스 쉐어 횟수 카운팅
			Main.instance.myPlayerDataManager.playerData.achievementData.AccumulateAchievementTargetCount("boost_socialResource", 1);
			Main.instance.myPlayerDataManager.playerData.achievementData.IsAchieve();
			
			// Both counters increase after a success, so later CheckCanProduce calls see the new
			// totals.
			Main.instance.myPlayerDataManager.playerData.socialData.mySocialBoostingCount += 1;
			Main.instance.myPlayerDataManager.playerData.socialData.totalSocialBoostingCount += 1;
		}
		// Runs whether or not the request succeeded; it restamps the boosting time and restarts
		// the timer.
		StartCoroutine( SetBoostingTime() );
	}
	
	private void OnClickVisitButtonInPopup(object arg)
	{
		// arg is the friend uid set as visitButtonArg in OnClickInfoButton, cast back to long.
		StartCoroutine( Main.instance.currentController.OnClickFriendVisit((long)arg) );
		
		PopupManager.instance.Dequeue();
	}
	
	private void OnClickInfoButton()
	{
		UserInfoPopup.InitArguments arg = new UserInfoPopup.InitArguments();
		arg.visitUserButtonClickHandler = OnClickVisitButtonInPopup;
		arg.visitButtonArg = friendInfo.uid;
		
		PopupManager.instance.Enqueue<UserInfoPopup>(arg, BasePopup.PopupType.NORMAL);
	}
	
	private void CloseCurrentPopup(object needRefreshWindow)
	{
		PopupManager.instance.Dequeue();
		
		// The argument is cast to bool. True marks FriendsWindow for refresh and reloads its last
		// opened tab.
		if((bool)needRefreshWindow)
		{
			WindowManager.instance.GetWindow<FriendsWindow>().needRefresh = true;
			WindowManager.instance.GetWindow<FriendsWindow>().RefreshLastOpenedTab();
		}
	}
}
