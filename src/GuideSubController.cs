/*
 * Runs the build-mode tutorial as a series of GuideBase steps found under the NGUI "Guide" object.
 * Activate does one of three things. It turns the guide off when the player has already finished
 * it, or it waits for the welcome popup to close, or it goes straight to ActivateInternal.
 * ActivateInternal collects the steps, sorts them by name and starts the first unfinished one.
 * Each OnGuideComplete ends the current step and starts the next through the shared
 * _currentGuideIndex. Running past the last step marks the guide complete, shows the completion
 * notice once and destroys the guide objects.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LocalizationSystem;

public class GuideSubController : MonoBehaviour
{
    /// <summary>
    /// The NGUI "Guide" child that holds every GuideBase step. Deactivate hides it, and DestroyAll
    /// and OnDestroy destroy it.
    /// </summary>
    private GameObject _guideSceneGo;
    private bool _isGuideVisible = false;

    private List<GuideBase> _guideList = new List<GuideBase>();
    /// <summary>
    /// Index of the running step in _guideList, where -1 means no step has started. GetNextGuide
    /// advances it and GetActiveGuide reads it.
    /// </summary>
    private int _currentGuideIndex = -1;

    public Player.PlayerData myPlayerData { get; private set; }

    /// <summary>
    /// Showing the guide turns both BuildHud hide flags off, so the HUD stays on screen during a
    /// step. Setting it to false leaves the HUD as it is.
    /// </summary>
    public bool isGuideVisible
    {
        get
        {
            return _isGuideVisible;
        }
        set
        {
            _isGuideVisible = value;
            if (_isGuideVisible)
            {
                NguiController.instance.buildHud.GetComponent<BuildHud>().hideHudPartial = false;
                NguiController.instance.buildHud.GetComponent<BuildHud>().hideHudAll = false;
            }
        }
    }

    /// <summary>
    /// Read only by OnGuideComplete. The guide type can force it, and a true value shows the next
    /// step once and then clears the flag.
    /// </summary>
    public bool isGuideOnRequired { get; set; }

    

    #region [ Unity Method ]
    public void Init()
    {
        _guideList.Clear();
        _currentGuideIndex = -1;
    }

    public void Activate()
    {
        // Hidden at the start; only OnGuideComplete makes it visible again.
        isGuideVisible = false;
        NguiController.instance.CreateGuideUi();
        if (Main.instance.myPlayerDataManager.playerData.guideData.isGuideComplete)
        {
            this.enabled = false;
            DestroyAll();
            return;
        }

        if (!Main.instance.myPlayerDataManager.playerData.basicData.isWelcomeNoticeViewed)
        {
            WelcomePopup.InitArgument param = new WelcomePopup.InitArgument();
            // The guide starts only after the welcome popup is closed, through this handler.
            param.closeButtonClickHandler = OnGuideStartNoticeViewed;
            PopupManager.instance.Enqueue<WelcomePopup>(param, BasePopup.PopupType.NORMAL);

            FiveRocksManager.instance.TrackFirstVisit();
            if(JWWW.instance.myIni.useStatistic) { FiveRocksManager.instance.SetUserLevel(1); }
        }
        else
        {
            ActivateInternal();
        }
    }

    /// <summary>
    /// Marks the welcome popup as seen so later activations skip it. Shows a 4-second message when
    /// hero collection rewards are waiting, then starts the guide.
    /// </summary>
    private void OnGuideStartNoticeViewed()
    {
        Main.instance.myPlayerDataManager.playerData.basicData.isWelcomeNoticeViewed = true;
        if(Main.instance.myPlayerDataManager.playerData.heroData.heroCollectionRewardCount > 0)
        {
            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.HeroCollectionReward_Enable), 4f);
        }

        ActivateInternal();
    }

    private void ActivateInternal()
    {
        myPlayerData = Main.instance.myPlayerDataManager.playerData;

        // Enabling the component lets Update watch the game mode while a step runs.
        this.enabled = true;
        SetupGuide();
        ActivateNextGuide();
    }

    public bool IsActive()
    {
        // Reports the GameObject's hierarchy state, not whether this component is enabled.
        return gameObject.activeInHierarchy;
    }

    public void Deactivate()
    {
        GuideBase guide = GetActiveGuide();
        if (guide != null)
        {
            guide.GuideEnd();
        }

        if (_guideSceneGo != null)
        {
            _guideSceneGo.SetActive(false);
        }
        
        this.enabled = false;
        isGuideVisible = false;
    }
    #endregion
    #region [ Content Method ]
    #region [ 가이드 셋업 ]
    /// <summary>
    /// Picks the starting step. A step whose IsUseNextGuideForConditionCheck is true is grouped
    /// with the step after it, and only the last step of a group is checked. Example: A chains to
    /// B, then C follows. If B's condition holds, the loop moves on to C. If C's condition fails,
    /// the index is 2, and the final decrement makes the next GetNextGuide return C. If B's
    /// condition had failed, the index would fall back to A's 0, and the group would replay from A.
    /// </summary>
    private void SetupGuide()
    {
        Init();

        Transform transformGuide = NguiController.instance.transform.FindChild("Guide");
        
        if (transformGuide == null)
        {
            // Without a "Guide" object the list stays empty and the index stays at -1. The next
            // ActivateNextGuide then finds no step and marks the guide complete.
            return;
        }
        
        _guideSceneGo = transformGuide.gameObject;
        _guideSceneGo.SetActive(true);
        GuideBase[] arrGuideBase = _guideSceneGo.GetComponentsInChildren<GuideBase>(true);
        List<GuideBase> sortedGuideList = new List<GuideBase>(arrGuideBase);
        // Step order depends only on GameObject names, compared with string.CompareTo.
        sortedGuideList.Sort(((cmp1, cmp2) => cmp1.name.CompareTo(cmp2.name)));

        _guideList = sortedGuideList;


        for (int i = 0; i < _guideList.Count; i++)
        {
            GuideBase guide = _guideList[i];
            int groupStartIndex = i;
            _currentGuideIndex = i;

            while (guide.IsUseNextGuideForConditionCheck())
            {
                if (i + 1 < _guideList.Count)
                {
                    guide = _guideList[i = i + 1];
                    continue;
                }

                break;
            }

            bool isChecked = guide.IsGuideConditionSatisfied();
            if (isChecked == false)
            {
                _currentGuideIndex = groupStartIndex;
                break;
            }
        }
        // Moved back by one because ActivateNextGuide advances the index before it starts a step.
        _currentGuideIndex--;
    }
    #endregion
    private void DestroyAll()
    {
        isGuideVisible = false;
        if (_guideSceneGo != null)
        {
            Destroy(_guideSceneGo);
        }
    }

    /// <summary>
    /// Ends every collected step, destroys the GameObject of each and empties the list.
    /// </summary>
    private void DestroyAllSettingGameObject()
    {
        foreach (GuideBase guide in _guideList)
        {
            guide.GuideEnd();
            Destroy(guide.gameObject);
        }
        _guideList.Clear();
    }

    public void OnGuideComplete()
    {
        GuideBase guide = GetActiveGuide();
        if (guide != null)
        {
            guide.GuideEnd();
        }


        // PERPETUITY always shows the next step and ONCE never does. Any other guide type keeps
        // whatever value was set earlier.
        if (Main.instance.myPlayerDataManager.guideType == Player.Guide.GuideType.PERPETUITY)
        {
            isGuideOnRequired = true;
        }
        else if (Main.instance.myPlayerDataManager.guideType == Player.Guide.GuideType.ONCE)
        {
            isGuideOnRequired = false;
        }

        if (isGuideOnRequired)
        {
            Main.instance.guideSubController.isGuideVisible = true;
            isGuideOnRequired = false;
        }
        else
        {
            Main.instance.guideSubController.isGuideVisible = false;
        }

        ActivateNextGuide();
    }

    #region [ Guide Method ]
    /** 
     * @brief : 가이드 한 step 이동
     **/
    private void ActivateNextGuide()
    {
        GuideBase guide = GetNextGuide();
        if (guide != null)
        {
            guide.GuideStart();
        }
        else
        {
            Main.instance.myPlayerDataManager.playerData.guideData.isGuideComplete = true;
            this.enabled = false;

            if (!Main.instance.myPlayerDataManager.playerData.basicData.isGuideCompleteNoticeViewed)
            {
                ShowGuideCompleteNotice();
            }

            DestroyAll();
        }
    }

    private GuideBase GetNextGuide()
    {
        // At the end the index stays on the last step, so GetActiveGuide still returns it.
        if (_currentGuideIndex + 1 >= _guideList.Count)
        {
            return null;
        }

        _currentGuideIndex++;
        return _guideList[_currentGuideIndex];
    }

    private GuideBase GetActiveGuide()
    {
        if (_currentGuideIndex >= 0 && _currentGuideIndex < _guideList.Count)
        {
            return _guideList[_currentGuideIndex];
        }

        return null;
    }

    private void ShowGuideCompleteNotice()
    {
        // Set before HintSubController.Activate runs, because that method returns without showing
        // hints until this flag is true.
        Main.instance.myPlayerDataManager.playerData.basicData.isGuideCompleteNoticeViewed = true;
        NetworkManager.instance.RequestActionLogGuideCompleteNoticeViewed();

        Main.instance.hintSubController.Activate();
        PopupManager.instance.Enqueue<GuideCompletePopup>(null, BasePopup.PopupType.NORMAL);
    }
    #endregion
    #endregion
    #region [ Update ]
    private void Update()
    {
        // Update runs only while the component is enabled, so this fires on the first enabled
        // frame outside build mode.
        if (Main.instance.gameMode != Main.GameModeType.BUILD)
        {
            Deactivate();
        }
    }

    void OnDestroy()
    {
        if (_guideSceneGo != null)
        {
            Destroy(_guideSceneGo);
            _guideSceneGo = null;
        }
    }
    #endregion
}
