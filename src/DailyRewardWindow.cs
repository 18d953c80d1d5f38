/*
 * Shows the daily attendance reward: a grid of nine treasure boxes, a row of checkboxes and check
 * marks for how many boxes may be picked today, and an optional total-attendance badge. Init
 * copies the arguments once, builds the boxes, counts the boxes already checked and, if the reward
 * was already received, opens them at once. The OK button first requires exactly maxSelectBox
 * picks, then adds the first maxSelectBox rewards to the inbox, reveals every box and switches to
 * a close label. A second press destroys the boxes and pops the window. _initArgs, selectedCount
 * and the box list are shared by all these steps.
 */
using System.Collections.Generic;
using Player.Vip;
using UnityEngine;
using Player.Inbox;

public class DailyRewardWindow : BaseWindow
{
    /// <summary>
    /// Number of boxes built and revealed; OpenTreasureBox reads one reward per box, so
    /// dailyRewardList needs at least this many entries.
    /// </summary>
    private const int MAX_BOX_COUNT = 9;
    /// <summary>
    /// Set only while null, so a second Init on the same instance keeps the first arguments;
    /// OnClickCloseButton resets it to null, the OK path does not.
    /// </summary>
    private InitArguments _initArgs = null;
    public class InitArguments
    {
        public bool view;
        public int total_cnt;
        public int maxSelectBox;
        public int continuous_cnt;
        public List<DailyReward> dailyRewardList;
        public bool received;
    }
    public class DailyReward
    {
        public InboxItemType inboxItemType;
        public int count;
    }

    public GameObject dailyTreasureBoxPrefab;

    public GameObject totalAttendanceRewardGo;
    public UILabel totalAttendanceCount;
    public string attendanceEnabledName;
    public string attendanceDisabledName;

    public UIGrid boxGrid;
    public UILabel panDesc;
    /// <summary>
    /// Boxes currently picked; Init counts the checked boxes, and SetCheckMark shows this many
    /// marks.
    /// </summary>
    public int selectedCount { get; set; }
    /// <summary>
    /// Boxes allowed today: continuous_cnt capped at 3, e.g. 5 gives 3 and 2 gives 2.
    /// </summary>
    public int maxSelectBox { get; private set; }

    public UISprite[] checkMarks;
    public UISprite[] checkBoxes;

    public UILabel okButtonLabel;

    private List<DailyReward> _dailyRewardList = new List<DailyReward>();

    private List<DailyRewardComponent> _dailyRewardComponents = new List<DailyRewardComponent>();
    public UILabel windowTitle;


    private int _continuous_cnt { get; set; }
    private int _total_cnt { get; set; }

    public override void Init(object windowInitArg)
    {
        base.Init(windowInitArg);

        // Anything other than InitArguments, including null, pops the window before any field is
        // used.
        if(!(windowInitArg is InitArguments))
        {
            WindowManager.instance.PopWindow();
            return;
        }

        windowTitle.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DailyRewardWindow_Title);

        VipRewardTable vipRewardTable = VipTable.instance.GetVipRewardTable(Main.instance.myPlayerDataManager.playerData.vipData.grade);
        // A VIP grade whose reward table sets newDailyRewardTable replaces the title, but only
        // while the VIP effect is on.
        if (Main.instance.myPlayerDataManager.playerData.vipData.isVipEffectOn && vipRewardTable != null && vipRewardTable.newDailyRewardTable)
        {
            windowTitle.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.VipInfo_DailyRewardWindow);
        }


        if (_initArgs == null)
        {
            _initArgs = (InitArguments) windowInitArg;
            _dailyRewardList = _initArgs.dailyRewardList;
            _continuous_cnt = _initArgs.continuous_cnt;
            _total_cnt = _initArgs.total_cnt;
            maxSelectBox = _initArgs.continuous_cnt > 3 ? 3 : _initArgs.continuous_cnt;
        }

        // The badge shows only for a total of 1 to 30 days; 0, negative values and 31 or more hide
        // it.
        if (_initArgs.total_cnt > 30 || _initArgs.total_cnt <= 0)
        {
            totalAttendanceRewardGo.SetActive(false);
        }
        else
        {
            totalAttendanceRewardGo.SetActive(true);
            totalAttendanceCount.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DailyRewardWindow_AttendCount), _initArgs.total_cnt);

        }

        // Inspector values left empty fall back to the default sprite names used by SetDailyCount.
        if(attendanceEnabledName == string.Empty)
        attendanceEnabledName = "CommonButton_checkboxColor";

        if(attendanceDisabledName == string.Empty)
        attendanceDisabledName = "CommonButton_checkbox";


        CreateRewardComponents();

        selectedCount = 0;
        // 체크된건 선택한걸로 보여줌.
        for (int i = 0; i < _dailyRewardComponents.Count; ++i)
        {
            // Each box reporting isBoxChecked is re-initialised in its checked state and counted
            // into selectedCount.
            if (_dailyRewardComponents[i].isBoxChecked)
            {
                ++selectedCount;
                _dailyRewardComponents[i].Init(i, true);
                _dailyRewardComponents[i].GetComponent<JGameObject_TouchTrigger>().enabled = false;
                _dailyRewardComponents[i].GetComponent<UIButtonMessage>().enabled = true;
            }
        }

        // 버튼이 닫기에서..
        if (_initArgs.received == true)
        {
            okButtonLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DailyRewardWindow_Close);
            // An already received reward counts as fully picked, and OpenTreasureBox skips the
            // inbox step because received is true, so it only reveals the boxes.
            selectedCount = maxSelectBox;
            OpenTreasureBox();
        }
        else
        {
            okButtonLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DailyRewardWindow_Open);
        }

        // 일별 체크
        SetDailyCount();
        SetPanDesc();
        // SetDailyCount has just hidden every mark, so this shows the first selectedCount marks
        // again.
        SetCheckMark();
    }


    public override void Close()
    {
        base.Close();
    }

    private void DestroyRewardComponents()
    {
        int count = 0;

        // GetComponentsInChildren returns the grid's own transform first, which is skipped so the
        // grid survives; the true argument includes inactive children.
        var components = boxGrid.GetComponentsInChildren<Transform>(true);

        foreach (var o in components)
        {
            ++count;
            // children[0] is grid..
            if (count == 1)
            {
                continue;
            }

            // Detaching first takes the child out of the grid at once, since Destroy only takes
            // effect at the end of the frame.
            o.parent = null;
            UnityEngine.Object.Destroy(o.gameObject);
        }
        _dailyRewardComponents.Clear();
    }

    private void CreateRewardComponents()
    {
        // Boxes are built once per instance; while the list holds components this returns, so a
        // repeat Init reuses them.
        if (_dailyRewardComponents.Count > 0)
            return;

        for (int i = 0; i < MAX_BOX_COUNT; ++i)
        {
            GameObject boxObject = Instantiate(dailyTreasureBoxPrefab) as GameObject;
            boxObject.transform.parent = boxGrid.transform;
            boxObject.transform.localPosition = Vector3.zero;
            boxObject.transform.localScale = new Vector3(135, 135, 1);

            _dailyRewardComponents.Add(boxObject.GetComponent<DailyRewardComponent>());
            _dailyRewardComponents[i].Init(i, false);
            _dailyRewardComponents[i].GetComponent<JGameObject_TouchTrigger>().enabled = false;
            _dailyRewardComponents[i].GetComponent<UIButtonMessage>().enabled = true;
        }

        // Asks the grid to lay out the new children.
        boxGrid.repositionNow = true;
    }

    private void SetPanDesc()
    {
        // maxSelectBox is already min(continuous_cnt, 3), so the number shown equals maxSelectBox,
        // e.g. 5 days shows 3.
        panDesc.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DailyRewardWindow_Text), Mathf.Min(_continuous_cnt, maxSelectBox));
    }

    private void SetDailyCount()
    {
        // Enables the first maxSelectBox checkboxes and disables the rest, e.g. 2 allowed with
        // three checkboxes gives enabled, enabled, disabled; every mark is hidden. checkMarks must
        // be at least as long as checkBoxes.
        for (int i = 0; i < checkBoxes.Length;++i)
        {
            if (i < maxSelectBox ) checkBoxes[i].spriteName = attendanceEnabledName;
               else checkBoxes[i].spriteName = attendanceDisabledName;

            checkMarks[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Leaves the marks untouched and returns false when more boxes are picked than allowed, e.g.
    /// selectedCount 3 with maxSelectBox 2; otherwise shows marks 0 to selectedCount-1 and returns
    /// true.
    /// </summary>
    public bool SetCheckMark()
    {
        if (maxSelectBox < selectedCount)
        {
            return false;
        }

        for (int i = 0; i < checkMarks.Length; ++i)
        {
            checkMarks[i].gameObject.SetActive(i < selectedCount);
        }
        return true;
    }

    void OpenTreasureBox()
    {
        var playerData = Main.instance.myPlayerDataManager.playerData;
        // 보상 아이템 추가하기
        if (_initArgs.received == false)
        {
            // Only on the first opening: one inbox item per allowed pick, taken from the start of
            // dailyRewardList and expiring dailyRewardTime after the current server time; a null
            // item is skipped.
            for (int i = 0; i < maxSelectBox; ++i)
            {
                var item = playerData.inboxData.CreateInboxItem(_dailyRewardList[i].inboxItemType, false, true,
                                                                _dailyRewardList[i].count);
                if (item != null)
                {
                    // Title and message hold the localization key names, not translated text.
                    item.title = LocalizationSystem.LocalizationType.DailyReward_Title.ToString();
                    item.message = LocalizationSystem.LocalizationType.DailyReward_Message.ToString();
                    item.expirationTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() +
                                          ConfigDataTable.instance.dailyRewardTime;
                }
            }
        }

        // Shared by both loops: checked boxes take rewards 0, 1, and so on in grid order, then
        // unchecked boxes take the rest. With boxes 2 and 5 checked, box 2 gets reward 0, box 5
        // reward 1, and boxes 0, 1, 3, 4, 6, 7, 8 get rewards 2 to 8.
        int rewardIndex = 0;

        // 열린 박스
        for (int i = 0; i < MAX_BOX_COUNT; ++i)
        {
            if (_dailyRewardComponents[i].isBoxChecked)
            {
                _dailyRewardComponents[i].SetBoxReward(_dailyRewardList[rewardIndex]);
                _dailyRewardComponents[i].checkMark.gameObject.SetActive(false);

                // Checked boxes lose their check mark and play Pop; unchecked boxes play Show
                // below.
                _dailyRewardComponents[i].GetComponent<JGameObject_SetTrigger>().SetTrigger("Pop");
                ++rewardIndex;
            }
           
        }

        // 나중에 열리는 상자
        for (int i = 0; i < MAX_BOX_COUNT; ++i)
        {
            if (_dailyRewardComponents[i].isBoxChecked == false)
            {
                _dailyRewardComponents[i].SetBoxReward(_dailyRewardList[rewardIndex]);
                _dailyRewardComponents[i].GetComponent<JGameObject_SetTrigger>().SetTrigger("Show"); //Hide, Show, Pop
                ++rewardIndex;
            }

           
        }
    }

    private void OnClickOkButton()
    {
        // OK works only with exactly maxSelectBox picks; with maxSelectBox 0 it passes with none
        // picked.
        if (selectedCount != maxSelectBox)
        {
            NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_SelectBox), 5f);
            return;
        }

        if (_initArgs.received == false)
        {
            // First press: reveal and grant, log the action to the server, hide the HUD entry
            // button and set received, so the next press takes the else branch.
            OpenTreasureBox();
            
            NetworkManager.instance.RequestActionLogRewardDailyBox();
            if (okButtonLabel != null)
            {
                okButtonLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DailyRewardWindow_Close);
            }
            
            BuildHud buildHud = NguiController.instance.buildHud.GetComponent<BuildHud>();
            if (buildHud != null)
            {
                if (buildHud.dailyRewardButton != null)
                {
                    buildHud.dailyRewardButton.SetActive(false);
                }
            }

            // The next claim time is the coming midnight: current server time plus the time
            // remaining until midnight.
            Main.instance.myPlayerDataManager.dailyRewardReceiveTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() + JWWW.instance.serverTimestamp.GetRemainingMidnightTimestamp();

            if (Settings.instance.sound && AudioController.IsValidAudioID("OpenTreasureBox"))
            {
                AudioController.Play("OpenTreasureBox");
            }

            _initArgs.received = true;
        }
        else
        {
            // Second press: the boxes are destroyed but _initArgs is kept, with received now true.
            DestroyRewardComponents();
            WindowManager.instance.PopWindow();
        }
    }

    private void OnClickCloseButton()
    {
        // Clearing _initArgs makes the next Init read fresh arguments.
        _initArgs = null;
        DestroyRewardComponents();

        WindowManager.instance.PopWindow();
    }

    /// <summary>
    /// 신규유저 용 출석부 보여주기
    /// </summary>
    private void OnClickTotalAttendanceReward()
    {
        // Opens the attendance window with the total count stored at the first Init.
        NewUserDailyRewardWindow.InitArguments args = new NewUserDailyRewardWindow.InitArguments();
        args.totalCount = _total_cnt;
        WindowManager.instance.PushWindow<NewUserDailyRewardWindow>(args);

    }
}
