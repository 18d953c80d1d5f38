/*
 * Drives one row of the social resource list: it shows who is producing a boosted resource, counts
 * down to completion once a second, and lets the player collect the gold or nectar when the timer
 * runs out. Init fills the labels and starts the CheckTime coroutine. The coroutine reads
 * remainingTime, which also moves the progress bar, and switches between ShowTime and HideTime.
 * Collecting checks storage room first and may ask for confirmation before DidOnClickCollectButton
 * logs the action, stores the resource, removes the entry and re-inits the parent window.
 */
using Player;
using UnityEngine;

public class SocialProductionListComponent : MonoBehaviour
{
    public GameObject inProgress;
    public GameObject arrowLeft;
    public GameObject arrowRight;
    public GameObject infoButton;
    public GameObject collectBtn;
    public UISlider progressBar;
    public UILabel friendNickname;
    public UILabel friendLevel;
    public UILabel productionStateLabel;
    public UILabel remainedTimeLabel;
    public UISprite imageNectar;
    public UISprite imageGold;
    public UILabel resourceAmountLabel;
    public UITexture guildIcon;
    public UILabel guildName;
    public UILabel boostingDesc;

    /// <summary>
    /// Row data given to Init; its complete flag is written by ShowTime and HideTime, and its Index
    /// is used to drop the entry once collected.
    /// </summary>
    private Player.Social.SocialBoostingData _boostingData;

    /// <summary>
    /// Start of boosting as a server timestamp, copied from the data in Init and used as the base
    /// for elapsed time.
    /// </summary>
    private long _boostingTime = 0;

    private bool _isMyTown = false;

    /// <summary>
    /// Reading this property also updates progressBar, so every read has a visible side effect.
    /// Example: a limit of 3600 and 900 elapsed gives a slider of 0.25 and a result of 2700. Once
    /// elapsed time is past the limit the result goes negative, which CheckTime treats as finished.
    /// </summary>
    public long remainingTime
    {
        get
        {
            long completeTime = JWWW.instance.serverTimestamp.GetDuration(_boostingTime);
            // Clamped so that elapsed time past the limit still shows a full bar instead of
            // overshooting.
            progressBar.sliderValue = Mathf.Clamp(completeTime / (float)ConfigDataTable.instance.boostingLimitTime, 0.0f, 1.0f);
            return ConfigDataTable.instance.boostingLimitTime - completeTime;
        }
    }

    /// <summary>
    /// Keeps the countdown visible, hides the collect button and marks the entry as not complete on
    /// every tick.
    /// </summary>
    private void ShowTime()
    {
        if (!inProgress.activeSelf)
        {
            inProgress.SetActive(true);
        }

        collectBtn.SetActive(false);

        remainedTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainingTime);
        _boostingData.complete = false;
    }

    /// <summary>
    /// Moves the row into its finished state: the entry is marked complete, the social totals are
    /// recomputed, the collect button replaces the progress group and the arrow animations stop.
    /// </summary>
    private void HideTime()
    {
        productionStateLabel.text = string.Empty;
        remainedTimeLabel.text = "00:00";

        _boostingData.complete = true;
        // Recalculated after complete is set, so the totals include this entry.
        Main.instance.myPlayerDataManager.playerData.socialData.CalculateCompleteGoldNectar();

        inProgress.SetActive(false);
        collectBtn.SetActive(true);

        if (arrowLeft.activeSelf)
        {
            arrowLeft.GetComponentInChildren<Animator>().enabled = false;
        }

        if (arrowRight.activeSelf)
        {
            arrowRight.GetComponentInChildren<Animator>().enabled = false;
        }
    }

    /// <summary>
    /// Ticks once a second until the timer runs out, then calls HideTime once and ends.
    /// </summary>
    System.Collections.IEnumerator CheckTime()
    {
        while (true)
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null, so
            // the loop ends with the row.
            if (this == null)
            {
                break;
            }

            // A remaining time of exactly 0 still counts as running here. The loop only switches
            // to the finished state once the value is negative.
            if (remainingTime >= 0)
            {
                ShowTime();
            }
            else
            {
                HideTime();
                break;
            }

            yield return new WaitForSeconds(1.0f);
        }
    }

    /// <summary>
    /// Must be called before the row is clicked, because the click handlers read _boostingData. It
    /// also starts the countdown, so calling it again on the same row starts a second coroutine.
    /// </summary>
    public void Init(Player.Social.SocialBoostingData boostingData)
    {
        _boostingData = boostingData;
        _isMyTown = _boostingData.isMine;
        friendNickname.text = _boostingData.nickname;
        friendLevel.text = _boostingData.level.ToString();
        resourceAmountLabel.text = _boostingData.resourceValue.ToString("#,0");

        productionStateLabel.text = _isMyTown ? LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SocialResourceWindow_MyProduce)
                                              : LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SocialResourceWindow_FriendProduce);

        if (boostingData.guildUid > 0)
        {
            guildName.text = boostingData.guildName;
            guildIcon.mainTexture = boostingData.guildSymbolTexture;
        }
        else
        {
            Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(guildIcon, guildName);
        }

        // Any type whose lowercase name is not "gold" is shown as nectar.
        if (_boostingData.type.ToString().ToLower() == "gold")
        {
            imageGold.gameObject.SetActive(true);
            imageNectar.gameObject.SetActive(false);
        }
        else
        {
            imageGold.gameObject.SetActive(false);
            imageNectar.gameObject.SetActive(true);
        }        

        _boostingTime = _boostingData.boostingTime;

        // The right arrow marks a friend's production and the left arrow marks the player's own.
        arrowRight.SetActive(!_isMyTown);
        arrowLeft.SetActive(_isMyTown);

        // Places the info button just past the end of the nickname text. Example: a label at x 10,
        // with scale 1 and width 80, and a button with scale 1 and child scale 20 gives x = 10 +
        // 20 + 80 = 110.
        float size = infoButton.transform.localScale.x * infoButton.transform.GetChild(0).localScale.x;
        float pos = friendNickname.transform.localPosition.x + size + friendNickname.transform.localScale.x * friendNickname.relativeSize.x;
        infoButton.transform.localPosition = new Vector3(pos, infoButton.transform.localPosition.y, infoButton.transform.localPosition.z);

        // Sets the first visible state straight away, so the row does not show stale text before
        // the coroutine's first tick.
        if (remainingTime > 0)
        {
            ShowTime();
        }
        else
        {
            HideTime();
        }
        StartCoroutine(CheckTime());
    }

    /// <summary>
    /// Starts the friend visit with the id that OnClickInfoButton passed in, then closes the user
    /// info popup.
    /// </summary>
    private void OnClickVisitButtonInPopup(object arg)
    {
        CancelInvoke("CheckTime");

        StartCoroutine(Main.instance.buildController.OnClickFriendVisit((long)arg));
        PopupManager.instance.Dequeue();
    }

    private void OnClickInfoButton()
    {
        var args = new UserInfoPopup.InitArguments();
        args.visitUserButtonClickHandler = OnClickVisitButtonInPopup;
        args.visitButtonArg = _boostingData.fuid;
        PopupManager.instance.Enqueue<UserInfoPopup>(args);
    }

    /// <summary>
    /// Does nothing when the stored amount is 0 or less. A full storage only shows a message. A
    /// partial fit asks for confirmation and gives the amount that will be lost.
    /// </summary>
    private void OnClickCollectButton()
    {
        if (_boostingData.resourceValue > 0)
        {
            Player.Bg.BgData bgData = Main.instance.myPlayerDataManager.playerData.bgData;

            bool needRemoveStorage = false;
            bool isGold = false;
            int resourceRemoveValue = 0;

            if (_boostingData.type.ToString().ToLower() == "gold")
            {
                if (bgData.isGoldStorageFull)
                {
                    PopupManager.instance.ShowMessageOK(LocalizationSystem.LocalizationType.InboxPopup_Title, LocalizationSystem.LocalizationType.InboxPopup_GoldStorageMax);
                    return;
                }

                if (bgData.totalGold + _boostingData.resourceValue > bgData.totalGoldCapacity)
                {
                    // Amount past capacity. Example: capacity 1000, current 900 and 250 to collect
                    // gives 250 - (1000 - 900) = 150 over.
                    resourceRemoveValue = _boostingData.resourceValue - (bgData.totalGoldCapacity - bgData.totalGold);
                    needRemoveStorage = true;
                    // Only set on the overflow path, and used only to pick the gold or nectar text
                    // for the warning.
                    isGold = true;
                }
            }
            else
            {
                if (bgData.isNectarStorageFull)
                {
                    PopupManager.instance.ShowMessageOK(LocalizationSystem.LocalizationType.InboxPopup_Title, LocalizationSystem.LocalizationType.InboxPopup_NectarStorageMax);
                    return;
                }

                if (bgData.totalNectar + _boostingData.resourceValue > bgData.totalNectarCapacity)
                {
                    resourceRemoveValue = _boostingData.resourceValue - (bgData.totalNectarCapacity - bgData.totalNectar);
                    needRemoveStorage = true;
                }
            }

            if (needRemoveStorage)
            {
                var args = new TwoButtonPopup.InitArguments();
                args.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.InboxPopup_Title);

                if (isGold)
                {
                    args.descText = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.InboxPopup_NoGoldStorage), _boostingData.resourceValue, resourceRemoveValue);
                }
                else
                {
                    args.descText = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.InboxPopup_NoNectarStorage), _boostingData.resourceValue, resourceRemoveValue);
                }

                args.resourceType = BasePopup.ResourceType.NONE;

                args.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm);
                args.firstButtonClickHandler = OnClickCollectConfirm;
                args.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);
                args.secondButtonClickHandler = OnClickCollectReject;
                PopupManager.instance.Enqueue<TwoButtonPopup>(args);
            }
            else
            {
                DidOnClickCollectButton();
            }
        }
    }

    /// <summary>
    /// Shared by the direct path and the confirm button. It reports the collection to the server,
    /// adds the resource locally, removes the entry and rebuilds the parent window, which replaces
    /// this row.
    /// </summary>
    private void DidOnClickCollectButton()
    {
        var actionlogList = new System.Collections.Generic.List<object>();
        var fuidAndBoostingTimeList = new System.Collections.Generic.List<long>();
        // Boosting time goes first and friend uid second in this inner list.
        fuidAndBoostingTimeList.Add(_boostingData.boostingTime);
        fuidAndBoostingTimeList.Add(_boostingData.fuid);
        actionlogList.Add(fuidAndBoostingTimeList);

        NetworkManager.instance.RequestActionLogFriendResourceCollected(actionlogList);

        if (_boostingData.type.ToString().ToLower() == "gold")
        {
            int removeValue = 0;
            // The amount left over by StoreGold is not used, so any overflow the player agreed to
            // is simply dropped.
            Main.instance.myPlayerDataManager.playerData.bgData.StoreGold(_boostingData.resourceValue, out removeValue);
        }
        else
        {
            int removeValue = 0;
            Main.instance.myPlayerDataManager.playerData.bgData.StoreNectar(_boostingData.resourceValue, out removeValue);
        }

        Main.instance.myPlayerDataManager.playerData.socialData.RemoveCollectList(_boostingData.Index);

        // Closes the top popup, which on the confirm path is the warning popup.
        PopupManager.instance.Dequeue();
        WindowManager.instance.GetWindow<SocialResourceWindow>().Init();
    }

    private void OnClickCollectConfirm(object arg = null)
    {
        DidOnClickCollectButton();
    }

    private void OnClickCollectReject(object arg = null)
    {
        PopupManager.instance.Dequeue();
    }
}
