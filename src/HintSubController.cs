/*
 * Picks a limited set of tips that fit the player's progress and shows them one at a time in the
 * label of the NGUI "Hint" object. Activate waits until the guide-complete notice has been seen.
 * Then SetupHint filters the hint tables by town hall level, buildings, trophies and achievements,
 * and ShowNextHint shows the first tip. Later calls to ShowNextHint cycle through the same list.
 * An empty list or a missing Hint object turns the controller off, and Update also turns it off
 * outside build mode.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Player;
using RenriVo.Base;

public class HintSubController : MonoBehaviour
{
    private GameObject _hintGameObject;
    /// <summary>
    /// Hints chosen by SetupHint, in the enumeration order of HintTable.instance.hintInfoTables,
    /// capped at ConfigDataTable.instance.hintLimit.
    /// </summary>
    private List<Player.Hint.HintInfoTable> _hints = new List<Player.Hint.HintInfoTable>();
    /// <summary>
    /// Position of the shown hint. It starts at -1, so the first GetNextHint moves it to 0.
    /// </summary>
    private int _currentHintIndex = -1;

    private bool _isHintVisible = false;

    public Player.PlayerData myPlayerData { get; private set; }

    public bool isHintVisible
    {
        get
        {
            return _isHintVisible;
        }
        set
        {
            _isHintVisible = value;
            // Same rule as the guide: showing hints turns both BuildHud hide flags off.
            if (_isHintVisible)
            {
                NguiController.instance.buildHud.GetComponent<BuildHud>().hideHudPartial = false;
                NguiController.instance.buildHud.GetComponent<BuildHud>().hideHudAll = false;
            }
        }
    }

    #region [ Unity Method ]
    public void Init()
    {
        _hints.Clear();
        _currentHintIndex = -1;
        // Clearing the reference makes SetupHint look the object up again under the NGUI root.
        _hintGameObject = null;
    }

    public void Activate()
    {
        NguiController.instance.CreateHintUi();
        if (!Main.instance.myPlayerDataManager.playerData.basicData.isGuideCompleteNoticeViewed)
        {
            // 튜토리얼 완료 시의 튜토리얼 완료 공지가 보여지기 전까진 힌트를 보여주지 않는다.
            return;
        }

        myPlayerData = Main.instance.myPlayerDataManager.playerData;
        // Enabled before setup so Update can switch hints off outside build mode. IsActive reports
        // this flag.
        this.enabled = true;
        SetupHint();
        ShowNextHint();
    }

    public void Deactivate()
    {
        if (_hintGameObject != null)
        {
            _hintGameObject.SetActive(false);
        }
        this.enabled = false;
        isHintVisible = false;
    }
    #endregion
    #region [ Content Method ]
    #region [ 가이드 셋업 ]
    private void SetupHint()
    {
        Init();

        if (_hintGameObject == null)
        {
            Transform transformGuide = NguiController.instance.transform.FindChild("Hint");

            if (transformGuide == null)
            {
                // Leaves _hints empty, so the ShowNextHint call that follows in Activate
                // deactivates the controller.
                return;
            }
            _hintGameObject = transformGuide.gameObject;
        }
        if (_hintGameObject.activeSelf == false)
        {
            _hintGameObject.SetActive(true);
        }

        HintHandler hintHandler = _hintGameObject.GetComponent<HintHandler>();
        if (hintHandler != null)
        {
            // Plays the intro animation when hints are already marked visible, and the notice
            // animation otherwise.
            if (isHintVisible == true)
            {
                hintHandler.TriggerAnimation("intro");
            }
            else
            {
                hintHandler.TriggerAnimation("notice");
            }
        }

        // Each check below skips a hint that no longer fits. int.MinValue marks an unused
        // threshold, and a bgType of 0 means there is no building condition.
        foreach (var refPair in Player.Hint.HintTable.instance.hintInfoTables)
        {
            Player.Hint.HintInfoTable hintInfoTable = refPair.Value;

            {
                if (myPlayerData.bgData.GetTownHallLevel() < hintInfoTable.minTownhallLevel)
                {
                    continue;
                }
            }
            if(hintInfoTable.bgType != 0)
            {
                bool allowHint = true;
                List<Player.Bg.BgObject> bgObjectsForHint = myPlayerData.bgData.GetBgObjectsByBgType(hintInfoTable.bgType);

                // If any building of that type is already at or above bgTypeLevel, the hint is
                // skipped.
                if (hintInfoTable.bgTypeLevel != int.MinValue)
                {
                    foreach (Player.Bg.BgObject bgObject in bgObjectsForHint)
                    {
                        if (bgObject.bgProductTable.level >= hintInfoTable.bgTypeLevel)
                        {
                            allowHint = false;
                            break;
                        }
                    }
                }

                // When set, the count check alone decides and replaces the level result. With
                // bgTypeCount 2, the hint shows while the player owns one such building and is
                // skipped at two.
                if (hintInfoTable.bgTypeCount != int.MinValue)
                {
                    allowHint = bgObjectsForHint.Count < hintInfoTable.bgTypeCount;
                }

                if (!allowHint)
                {
                    continue;
                }
            }
            if (hintInfoTable.trophy != int.MinValue)
            {
                bool allowHint = true;

                // Shown only while trophies are below the threshold: 499 against 500 passes, 500
                // does not.
                allowHint = myPlayerData.basicData.trophy < hintInfoTable.trophy;

                if (!allowHint)
                {
                    continue;
                }
            }
            if (hintInfoTable.achievementSubId != null)
            {
                // An achievement with no progress entry passes this check.
                if (myPlayerData.achievementData.achievementProgressDataList.ContainsKey(hintInfoTable.achievementSubId))
                {
                    AchievementProgressData achievementProgressData = myPlayerData.achievementData.achievementProgressDataList[hintInfoTable.achievementSubId];
                    // Shown only while the achievement is unfinished and its progress is below
                    // achievementCount.
                    bool allowHint = !achievementProgressData.isComplete && achievementProgressData.currentTargetCount < hintInfoTable.achievementCount;
                    if (!allowHint)
                    {
                        continue;
                    }
                }
            }

            if (_hints.Count < ConfigDataTable.instance.hintLimit)
            {
                _hints.Add(hintInfoTable);
            }
            else
            {
                // Once the limit is reached, no further tables are examined.
                break;
            }
        }
    }
    #endregion

    public bool IsActive()
    {
        return this.enabled;
    }

    public void ShowNextHint()
    {
        Player.Hint.HintInfoTable hintInfoTable = GetNextHint();
        // With no hints or no Hint object there is nothing to show, so the controller turns itself
        // off.
        if (hintInfoTable == null || _hintGameObject == null)
        {
            this.Deactivate();
            return;
        }

        // Only the first UILabel under the Hint object gets the text.
        UILabel lbTemp = _hintGameObject.GetComponentInChildren<UILabel>();
        if (lbTemp != null)
        {
            lbTemp.text = hintInfoTable.desc;
        }
    }

    private Player.Hint.HintInfoTable GetNextHint()
    {
        if (_hints.Count == 0)
        {
            return null;
        }

        // Wraps around: with three hints the index runs 0, 1, 2 and then back to 0.
        if (++_currentHintIndex >= _hints.Count)
        {
            _currentHintIndex = 0;
        }
        return _hints[_currentHintIndex];
    }
    #endregion
    #region [ Update ]
    private void Update()
    {
        if (Main.instance.gameMode != Main.GameModeType.BUILD)
        {
            Deactivate();
        }
    }

    void OnDestroy()
    {
        if (_hintGameObject != null)
        {
            RenriVoUtility.DestroyImmediate(_hintGameObject);
            _hintGameObject = null;
        }
    }
    #endregion
}
