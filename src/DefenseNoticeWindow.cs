/*
 * Blocks the game while the town is being attacked: Update counts down to
 * myPlayerDataManager.availableTime and reloads once it passes, and every ten seconds asks the
 * server for the current available time. The callback either keeps the block and polling going or
 * clears the block type and reloads. Escape toggles a quit confirmation popup, tracked by
 * _isPopupVisible.
 */
using Player.Inbox;
using UnityEngine;

public class DefenseNoticeWindow : BaseWindow
{
    /// <summary>
    /// Seconds between available-time requests.
    /// </summary>
    private const float RECONNECT_TIME = 10.0f;

    public UILabel timeLeftLabel;
    public UILabel enemyTownNameLabel;

    private bool _isPopupVisible = false;

    private float _timer = 0;
    /// <summary>
    /// True stops further requests; the callback sets it back to false only while the block is
    /// still running.
    /// </summary>
    private bool _getResult = false;

    public override void Init(object windowInitArg)
    {
        base.Init(windowInitArg);

        _isPopupVisible = false;
   }

    public override void Close()
    {
        base.Close();
    }

    private void Update()
    {
        long availableTime = Main.instance.myPlayerDataManager.availableTime - JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
        timeLeftLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(availableTime);

        // Zero or less means the block time is over, so the game reloads without waiting for the
        // server.
        if (availableTime <= 0)
        {
            Main.instance.Reload();
            return;
        }

        _timer += Time.deltaTime;

        if (_timer >= RECONNECT_TIME)
        {
            if (_getResult == false)
            {
                NetworkManager.instance.RequestAvailableTime(AvailableTimeCallback);
            }

            // Subtracting keeps the overshoot, so requests stay about ten seconds apart whatever
            // the frame length.
            _timer -= RECONNECT_TIME;
        }
    }

    void LateUpdate()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if(PopupManager.instance != null)
            {
	            // The first Escape queues the quit popup and the next one removes it again.
	            if (_isPopupVisible == false)
	            {
		            SystemTwoButtonPopup.InitArguments arg = new SystemTwoButtonPopup.InitArguments();

		            arg.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.QuitPopup_Title);
		            arg.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.QuitPopup_Desc);
		            arg.resourceType = BasePopup.ResourceType.NONE;

		            arg.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.QuitPopup_Quit);
		            arg.firstButtonClickHandler = QuitRightNow;
		            arg.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);
		            arg.secondButtonClickHandler = CancelQuitRightNow;

		            PopupManager.instance.Enqueue<SystemTwoButtonPopup>(arg, BasePopup.PopupType.SYSTEM);
		            _isPopupVisible = true;
	            }
	            else
	            {
		            PopupManager.instance.Dequeue();
		            _isPopupVisible = false;
	            }
            }
        }
    }

    protected override void Start()
    {
        base.Start();

        _timer = 0;
    }

    private void AvailableTimeCallback(long availableTime)
    {
        _getResult = true;

        // A result of -1 returns with _getResult already true, so Update sends no more requests
        // while the countdown keeps running.
        if (availableTime == -1)
        {
            // 패킷 보내기식패
            return;
        }

        // An available time still ahead of the server time keeps the attacked block and the
        // polling; otherwise the block is cleared and the game reloads.
        if (availableTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
        {
            _getResult = false;
            Main.instance.myPlayerDataManager.blockType = Main.BlockType.BLOCK_TYPE_BEING_ATTACKED;

        }
        else
        {
            _getResult = true;
            Main.instance.myPlayerDataManager.blockType = Main.BlockType.BLOCK_TYPE_NONE;

            Main.instance.Reload();
        }
    }


    private void QuitRightNow(object arg)
    {
        Application.Quit();
    }

    private void CancelQuitRightNow(object arg)
    {
        PopupManager.instance.Dequeue();
        // Cancelling also sets the timer speed back to 1.
        TimerManager.instance.speed = 1.0f;
        _isPopupVisible = false;
    }

}
