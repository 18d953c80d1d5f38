/*
 * Fills one friend-list row with a player's nickname, level, trophies and guild, and handles its
 * buttons. Init stores the FriendInfo that every later handler reads, and decides which buttons to
 * show. The buttons start a chain: a confirmation popup, then a NetworkManager request, then a
 * Did… callback. Each callback checks the server result, then updates local social data and the
 * FriendsWindow and opens a result popup. On a failed accept, the row offers to delete the
 * request, which sends a reject instead.
 */
using UnityEngine;
using Player.Hero;
using LocalizationSystem;
using Player.Social;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Windows;
using RenriVo.Manager;

namespace RenriVo.GUI.Components;

public class AddFriendComponent : MonoBehaviour
{
    public GameObject infoButton;
    public UILabel nicknameLabel;
    public UILabel guildnameLabel;
    public UITexture guildSymbol;
    public UIImageButton requestFriendButton;
    public UILabel levelLabel;
    public UILabel trophyLabel;

    /// <summary>
    /// Set by Init and read by every click handler and server callback, so Init must run before any
    /// button can be used.
    /// </summary>
    FriendInfo _friendInfo;
    /// <summary>
    /// Forwarded to the user info popup as isWaitingFriend when the info button is clicked.
    /// </summary>
    bool _isWaitingListComponent;

    public void Init(FriendInfo friendInfo, bool isWaitingListComponent = false)
    {
        _friendInfo = friendInfo;
        _isWaitingListComponent = isWaitingListComponent;

        nicknameLabel.text = _friendInfo.nick;
        levelLabel.text = _friendInfo.level.ToString();
        trophyLabel.text = _friendInfo.trophy.ToString();

        // A guildUid of zero or less means no guild; the else branch lets the player data fill the
        // same two widgets with its no-guild look.
        if (friendInfo.guildUid > 0)
        {
            guildnameLabel.text = friendInfo.guildName;
            guildSymbol.mainTexture = friendInfo.guildSymbolTexture;
        }
        else
        {
            Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(guildSymbol, guildnameLabel);
        }

        // The player's own row hides both buttons, since there is nothing to inspect or request.
        if (friendInfo.uid == Main.instance.myPlayerDataManager.playerData.userId)
        {
            infoButton.SetActive(false);
            requestFriendButton.gameObject.SetActive(false);
        }
        else
        {
            // 버튼 스케일 맞추기.
            float scale = infoButton.transform.localScale.x * infoButton.transform.GetChild(0).localScale.x;
            // Places the info button just right of the nickname text. It adds the label's x, the
            // button's scaled size (button scale times its first child's scale) and the text's
            // scaled width. Example: label x 10, text width 5 at scale 20 (100), button 1 × 30: 10
            // + 30 + 100 = 140.
            float pos = nicknameLabel.transform.localPosition.x + scale + nicknameLabel.transform.localScale.x * nicknameLabel.relativeSize.x;
            infoButton.transform.localPosition = 
                new Vector3(pos, infoButton.transform.localPosition.y, infoButton.transform.localPosition.z);
            
            infoButton.SetActive(true);

            // Hides the request button if a request was already sent (DidOnFriendRequest records
            // it through AddRequestFriendList) or the player is already a friend.
            if (Main.instance.myPlayerDataManager.isAlreadyRequestFriend(friendInfo.uid) ||
                Main.instance.myPlayerDataManager.playerData.socialData.IsFriend(friendInfo.uid) )
            {
                requestFriendButton.gameObject.SetActive(false);
            }
            else
            {
                requestFriendButton.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Passed to UserInfoPopup as its visit handler. arg is the boxed uid from OnClickInfoButton,
    /// and the (long) unboxing succeeds only when that boxed value is a long. The coroutine runs on
    /// this component, so it stops if the row is destroyed or disabled.
    /// </summary>
    void OnClickVisitButtonInPopup(object arg)
    {   
        StartCoroutine(Main.instance.currentController.OnClickFriendVisit((long)arg));        
        PopupManager.instance.Dequeue();
    }

    void OnClickInfoButton()
    {
        UserInfoPopup.InitArguments arg = new UserInfoPopup.InitArguments();
        arg.visitUserButtonClickHandler = OnClickVisitButtonInPopup;
        arg.visitButtonArg = _friendInfo.uid;
        arg.isWaitingFriend = _isWaitingListComponent;
        PopupManager.instance.Enqueue<UserInfoPopup>(arg);
    }

    void OnClickConfirmButton()
    {   
        // Accepts the pending request; the true flag selects accept, whereas OnClickRejectButton
        // sends false.
        NetworkManager.instance.RequestFriendAccept(_friendInfo.uid, true, DidOnClickConfirmButton);
    }

    public void DidOnClickConfirmButton(ServerErrorType errorType, object data)
    {
        // The callback data is unboxed as an int, where 0 means success and any other value
        // failure.
        int ret = (int)data;
        if (ret != 0)
        {
            NetworkManager.instance.ShowSystemMessageServerError(errorType);
            // 실패
            TwoButtonPopup.InitArguments confirmPopupArg = new TwoButtonPopup.InitArguments();
            confirmPopupArg.titleText = LocalizationTable.instance.GetString(LocalizationType.FriendRequestDeletePopup_Title);
            // A full friend list gets its own description; every other error gets the generic
            // friend one.
            if (errorType == ServerErrorType.FriendMaxCount)
                confirmPopupArg.descText = LocalizationTable.instance.GetString(LocalizationType.FriendRequestDeletePopup_Desc);
            else
                confirmPopupArg.descText = LocalizationTable.instance.GetString(LocalizationType.FriendRequestDeletePopup_FriendDesc);
            confirmPopupArg.resourceType = BasePopup.ResourceType.NONE;
            confirmPopupArg.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.FriendRequestDeletePopup_Delete);

            confirmPopupArg.firstButtonArg = null;
            // The first button turns the failed accept into a reject through RequestFriendDelete;
            // the second only closes the popup.
            confirmPopupArg.firstButtonClickHandler = RequestFriendDelete;
            confirmPopupArg.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
            confirmPopupArg.secondButtonClickHandler = CloseCurrentPopup;
            confirmPopupArg.secondButtonArg = null;
            PopupManager.instance.Enqueue<TwoButtonPopup>(confirmPopupArg);
        }
        else
        {
            // Adds the friend locally before the count is read, so the popup's remaining-slots
            // number already includes them.
            Main.instance.myPlayerDataManager.playerData.socialData.friendList.Add(_friendInfo);
            int count = Main.instance.myPlayerDataManager.playerData.socialData.friendList.Count;
            FriendsWindow friendsWindow = WindowManager.instance.GetWindow<FriendsWindow>();
            if(friendsWindow != null)
            {
                friendsWindow.ResetFriendConnectedTime();
            }
            OneButtonPopup.InitArguments popupArg = new OneButtonPopup.InitArguments();
            popupArg.titleText = LocalizationTable.instance.GetString(LocalizationType.FriendPopup_Title);
            // Remaining slots are the configured maximum minus the updated count, e.g. a maximum
            // of 50 with 12 friends shows 38.
            popupArg.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.FriendPopup_Desc), ConfigDataTable.instance.maxFriendCount - count);
            popupArg.resourceType = BasePopup.ResourceType.NONE;
            popupArg.buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
            popupArg.buttonArg = null;
            popupArg.buttonClickHandler = CloseCurrentPopup;
            popupArg.closeButtonArg = null;
            popupArg.closeButtonClilckHandler = CloseCurrentPopup;

            // The FriendsWindow may have been closed while the request was in flight.
            if(friendsWindow != null)
            {
                friendsWindow.DeleteFriendWaiting(_friendInfo.uid);
            }
            PopupManager.instance.Enqueue<OneButtonPopup>(popupArg);
        }
    }

    /// <summary>
    /// Closes the failure popup from DidOnClickConfirmButton before sending the reject, whose
    /// callback may dequeue again if another popup is active.
    /// </summary>
    public void RequestFriendDelete(object arg)
    {
        PopupManager.instance.Dequeue();
        OnClickRejectButton();
    }

    void OnClickRejectButton()
    {        
        NetworkManager.instance.RequestFriendAccept(_friendInfo.uid, false, DidOnClickRejectButton);
    }

    /// <summary>
    /// Both outcomes remove the row from the FriendsWindow's waiting list; a failure also shows the
    /// server error message.
    /// </summary>
    public void DidOnClickRejectButton(ServerErrorType errorType, object data)
    {
        int ret = (int)data;
        // Closes whichever popup is on top only if one is active, since the reject can be sent
        // from RequestFriendDelete's popup.
        if (PopupManager.instance.IsPopupActive())
        {
            PopupManager.instance.Dequeue();
        }
        if (ret == 0)
        {
            // 성공
            WindowManager.instance.GetWindow<FriendsWindow>().DeleteFriendWaiting(_friendInfo.uid);
        }
        else
        {
            NetworkManager.instance.ShowSystemMessageServerError(errorType);
            // 실패
            WindowManager.instance.GetWindow<FriendsWindow>().DeleteFriendWaiting(_friendInfo.uid);
        }
    }


    /// <summary>
    /// Asks for confirmation with the player's nickname in the text; only the confirm button sends
    /// the request.
    /// </summary>
    void OnClickRequestButton()
    {
        // 친구 신청을 보내겠습니까?
        TwoButtonPopup.InitArguments popupArg = new TwoButtonPopup.InitArguments();
        popupArg.titleText = LocalizationTable.instance.GetString(LocalizationType.FriendPopup_RequestSendTitle);
        popupArg.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.FriendPopup_RequestSendDesc), _friendInfo.nick);
        popupArg.resourceType = BasePopup.ResourceType.NONE;
        popupArg.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
        popupArg.firstButtonClickHandler = OnClickRequestConfirm;
        popupArg.firstButtonArg = null;
        popupArg.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
        popupArg.secondButtonClickHandler = CloseCurrentPopup;
        popupArg.secondButtonArg = null;

        PopupManager.instance.Enqueue<TwoButtonPopup>(popupArg);
    }

    void OnRequetFacebookInvite()
    {
    }

    void OnClickRequestConfirm(object arg)
    {        
        NetworkManager.instance.RequestFriendRequest(_friendInfo.uid, DidOnFriendRequest);
    }

    /// <summary>
    /// The data here is a bool, not the int code used by the accept and reject callbacks.
    /// CloseCurrentPopup first closes the confirmation popup from OnClickRequestButton.
    /// </summary>
    public void DidOnFriendRequest(ServerErrorType errorType, object data)
    {
        CloseCurrentPopup();
        bool ret = (bool)data;
        if (ret)
        {
            OneButtonPopup.InitArguments popupArg = new OneButtonPopup.InitArguments();
            popupArg.titleText = LocalizationTable.instance.GetString(LocalizationType.FriendPopup_RequestSentTitle);
            popupArg.descText = LocalizationTable.instance.GetString(LocalizationType.FriendPopup_RequestSentDesc);
            popupArg.resourceType = BasePopup.ResourceType.NONE;
            popupArg.buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
            popupArg.buttonArg = null;
            popupArg.buttonClickHandler = CloseCurrentPopup;
            popupArg.closeButtonArg = null;
            popupArg.closeButtonClilckHandler = CloseCurrentPopup;

            // 친구 신청 보낸 목록
            Main.instance.myPlayerDataManager.AddRequestFriendList(_friendInfo.uid);
            WindowManager.instance.GetWindow<FriendsWindow>().RemoveFriendRecommend(_friendInfo.uid);
            PopupManager.instance.Enqueue<OneButtonPopup>(popupArg);
        }
        else
        {
            NetworkManager.instance.ShowSystemMessageServerError(errorType);
            // The player leaves the recommendation list on failure as well as on success.
            WindowManager.instance.GetWindow<FriendsWindow>().RemoveFriendRecommend(_friendInfo.uid);
        }
    }
    
    /// <summary>
    /// The unused object parameter lets this match the popups' button handler signature.
    /// </summary>
    void CloseCurrentPopup(object needRefreshWindow = null)
    {
        PopupManager.instance.Dequeue();
    }
}
