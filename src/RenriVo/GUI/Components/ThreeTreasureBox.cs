/*
 * Runs a three-box reward pick. Init takes a reward list and rebuilds one reward display under
 * each box. Three frames later it plays the shuffle animation and fills all boxes with rewards in
 * random order. A touch on a box reaches SelectFirstBox, SelectSecondBox or SelectThirdBox, which
 * pays out the next reward in list order, shows it in that box, refills the unopened boxes and,
 * after one second, shows the result window's buttons. OpenOneMoreBox starts a second round on the
 * two remaining boxes. _selectedCount, _currentState and the two box indices are shared by all
 * these calls, so Init must run before any selection.
 */
using Beebyte.Obfuscator;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Controller.MainController;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;
using RenriVo.Manager;
using Player.Hero;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RenriVo.GUI.Components
{
    public class ThreeTreasureBox : MonoBehaviour
    {
        public UILabel selectBoxLabel;
        public GameObject[] boxContents;
        public GameObject rewardComponentPrefab;
        public Animator mainAnimator;

        /// <summary>
        /// The pick count at which a selection pays out: Init sets 1 and OpenOneMoreBox sets 2, so
        /// each round pays out on exactly one pick.
        /// </summary>
        int _currentState = 0;
        /// <summary>
        /// Number of boxes opened so far. It also picks the reward paid out
        /// (_attackRewards[_selectedCount - 1]) and the list index from which the unopened boxes
        /// are refilled.
        /// </summary>
        int _selectedCount = 0;
        /// <summary>
        /// One display per box. The index matches boxContents and the box number handled by
        /// SelectFirstBox, SelectSecondBox or SelectThirdBox.
        /// </summary>
        RewardComponent[] _rewardComponents = new RewardComponent[3];

        // 현재 등장한 보스와 얻는 보상을 리스트에 저장 해둬서 결과창에서 보여지도록 한다.
        List<AttackController.AttackReward> _attackRewards = new List<AttackController.AttackReward>();
        /// <summary>
        /// Working copy of the rewards not yet paid out. SetRewardBoxContents drains it as it fills
        /// boxes.
        /// </summary>
        List<AttackController.AttackReward> _tempRewards = new List<AttackController.AttackReward>();

        public List<AttackController.AttackReward> attackRewards
        {
            get { return _attackRewards; }
        }

        /// <summary>
        /// Animator state that OpenOneMoreBox plays. It is chosen by which box was opened last.
        /// </summary>
        string _nextStateName = string.Empty;
        /// <summary>
        /// -1 means no box. _prevSelectedBoxIndex keeps the first opened box until the next Init,
        /// so that box is never refilled in the second round.
        /// </summary>
        int _selectedBoxIndex = -1;
        int _prevSelectedBoxIndex = -1;

        public int selectCount
        {
            get { return _selectedCount;}
        }

        void OnDestroy()
        {
            _rewardComponents = null;
        }

        public void Init(object rewards)
        {
            // A null argument leaves every box and all state exactly as they were.
            if (rewards == null) return;

            if (Main.instance.gameMode == Main.GameModeType.HADES_MISSION)
            {
                _attackRewards = rewards as List<AttackController.AttackReward>;
            }
            else
            {
                _attackRewards = rewards as List<AttackController.AttackReward>;
            }

            // Round one: the first pick pays out, and both box indices start empty.
            _currentState = 1;
            _selectedCount = 0;
            _selectedBoxIndex = -1;
            _prevSelectedBoxIndex = -1;

            selectBoxLabel.gameObject.SetActive(false);
            for (int i = 0; i < 3; ++i)
            {
                // The result holds the box object itself, first, along with its descendants.
                // Skipping the first entry destroys only the descendants, such as displays left by
                // an earlier Init.
                Transform[] children = boxContents[i].GetComponentsInChildren<Transform>(true);
                int index = 0;
                foreach (Transform child in children)
                {
                    ++index;
                    if (index == 1) continue;
                    // Destroy only finishes at the end of the frame. Unparenting first removes the
                    // child from the hierarchy at once, so the new display added below is the
                    // box's only child.
                    child.parent = null;
                    Destroy(child.gameObject);
                }
                // The collider on the box's parent is switched off while the box is rebuilt.
                boxContents[i].transform.parent.GetComponent<BoxCollider>().enabled = false;

                GameObject go = Instantiate(rewardComponentPrefab) as GameObject;
                _rewardComponents[i] = go.GetComponent<RewardComponent>();
                _rewardComponents[i].transform.parent = boxContents[i].transform;
                _rewardComponents[i].transform.localPosition = new Vector3(0, 0.5f, 0);
                _rewardComponents[i].transform.localEulerAngles = new Vector3(90, 0, 0);
                _rewardComponents[i].transform.localScale = new Vector3(0.6f, 0.6f, 1f);
            }

            if (mainAnimator == null)
            {
                mainAnimator = GetComponent<Animator>();
            }

            StartCoroutine(WaitToAnimator());
        }

        [SkipRename]
        IEnumerator WaitToAnimator()
        {
            yield return null;
            yield return null;
            yield return null;

            // Index -1 matches no box, so every trigger is disabled while the shuffle plays. With
            // _selectedCount at 0 and both box indices at -1, all three boxes are filled at random
            // from the whole list, so at least three rewards are expected.
            SetTouchTriggerEnabled(-1, false);
            mainAnimator.Play("ShuffleThree");
            SetRewardBoxContents( _selectedCount);
        }

        /// <summary>
        /// Turns the touch trigger on each box's parent on or off, except at index. The label
        /// follows toEnable, and -1 affects all boxes.
        /// </summary>
        void SetTouchTriggerEnabled(int index, bool toEnable)
        {
            // 상자 인식하는 합니다
            selectBoxLabel.gameObject.SetActive(toEnable);
            for (int i = 0; i < boxContents.Length; ++i)
            {
                if (i == index) continue;
                boxContents[i].transform.parent.GetComponent<JGameObject_TouchTrigger>().enabled = toEnable;
            }
        }

        /// <summary>
        /// Shows the label and enables every box's trigger, ready for the next pick.
        /// </summary>
        [SkipRename]
        public void EnableTouchTrigger()
        {
            selectBoxLabel.gameObject.SetActive(true);
            SetTouchTriggerEnabled( -1, true);
        }

        /// <summary>
        /// SelectFirstBox, SelectSecondBox and SelectThirdBox differ only in box index and next
        /// animator state. The touched box keeps its trigger, while the others are disabled. The
        /// pick pays out only when the incremented count reaches _currentState.
        /// </summary>
        [SkipRename]
        void SelectFirstBox()
        {
            SetTouchTriggerEnabled(0, false);
            _selectedCount++;

            if (_selectedCount == _currentState)
            {
                NetworkManager.instance.RequestActionLogBattleReward();

                // When a reward has equipment, that id is recorded as new; otherwise a voucher id
                // is recorded. A reward with neither records nothing.
                if (_attackRewards[_selectedCount - 1].equipment != null || _attackRewards[_selectedCount - 1].voucher != null)
                {
                    if (_attackRewards[_selectedCount - 1].equipment != null)
                    {
                        SetPlayerPrefs(_attackRewards[_selectedCount - 1].equipment.id);
                    }
                    else
                    {
                        SetPlayerPrefs(_attackRewards[_selectedCount - 1].voucher.id);
                    }
                }

                // My 화면에 완드로우 된건 숫자만큼 상자를 열었으면 여기서 보상을 연출
                _rewardComponents[0].Init(_attackRewards[_selectedCount - 1]);
                // Outside HADES_MISSION the reward goes straight to AttackBattleResultWindow. In
                // that mode, ShowButtons passes the rewards to HadesMissionResultWindow instead.
                if (Main.instance.gameMode != Main.GameModeType.HADES_MISSION)
                {
                    WindowManager.instance.GetWindow<AttackBattleResultWindow>().AddWinReward(_attackRewards[_selectedCount - 1]);
                }

                // Example with rewards [A, B, C]: picking box 0 first shows A, and
                // SetRewardBoxContents then puts B and C in boxes 1 and 2 in random order.
                _selectedBoxIndex = 0;
                SetRewardBoxContents(_selectedCount);

                // Read only by OpenOneMoreBox, which shuffles the two boxes left after this one.
                _nextStateName = "ShuffleTwoExcept1"; // 첫번째가 나간다! 그러니 나머지 두개를 갖는다

                if (Settings.instance.sound)
                {
                    AudioController.Play("OpenTreasureBox");
                }
                
                // The buttons appear one second later, giving the open animation and sound time to
                // play.
                StartCoroutine(ShowButtons());
            }
        }

        /// <summary>
        /// Same steps as SelectFirstBox, for box 1.
        /// </summary>
        [SkipRename]
        void SelectSecondBox()
        {
            SetTouchTriggerEnabled(1,false);
            _selectedCount++;
            if (_selectedCount == _currentState)
            {
                NetworkManager.instance.RequestActionLogBattleReward();

                if (_attackRewards[_selectedCount - 1].equipment != null || _attackRewards[_selectedCount - 1].voucher != null)
                {
                    if (_attackRewards[_selectedCount - 1].equipment != null)
                    {
                        SetPlayerPrefs(_attackRewards[_selectedCount - 1].equipment.id);
                    }
                    else
                    {
                        SetPlayerPrefs(_attackRewards[_selectedCount - 1].voucher.id);
                    }
                }


                // My 화면에 완드로우 된건 숫자만큼 상자를 열었으면 여기서 보상을 연출
                _rewardComponents[1].Init(_attackRewards[_selectedCount - 1]);
                if (Main.instance.gameMode != Main.GameModeType.HADES_MISSION)
                {
                    WindowManager.instance.GetWindow<AttackBattleResultWindow>().AddWinReward(_attackRewards[_selectedCount - 1]);
                }

                _selectedBoxIndex = 1;
                SetRewardBoxContents(_selectedCount);

                _nextStateName = "ShuffleTwoExcept2"; // 두번째가 나간다! 그러니 나머지 두개를 갖는다

                if (Settings.instance.sound)
                {
                    AudioController.Play("OpenTreasureBox");
                }

                StartCoroutine(ShowButtons());
            }
        }

        /// <summary>
        /// Same steps as SelectFirstBox, for box 2.
        /// </summary>
        [SkipRename]
        void SelectThirdBox()
        {
            SetTouchTriggerEnabled(2, false);
            _selectedCount++;

            if (_selectedCount == _currentState)
            {
                NetworkManager.instance.RequestActionLogBattleReward();

                if (_attackRewards[_selectedCount - 1].equipment != null || _attackRewards[_selectedCount - 1].voucher != null)
                {
                    if (_attackRewards[_selectedCount - 1].equipment != null)
                    {
                        SetPlayerPrefs(_attackRewards[_selectedCount - 1].equipment.id);
                    }
                    else
                    {
                        SetPlayerPrefs(_attackRewards[_selectedCount - 1].voucher.id);
                    }
                }

                // My 화면에 완드로우 된건 숫자만큼 상자를 열었으면 여기서 보상을 연출
                _rewardComponents[2].Init(_attackRewards[_selectedCount - 1]);
                if (Main.instance.gameMode != Main.GameModeType.HADES_MISSION)
                {
                    WindowManager.instance.GetWindow<AttackBattleResultWindow>().AddWinReward(_attackRewards[_selectedCount - 1]);
                }

                _selectedBoxIndex = 2;
                SetRewardBoxContents(_selectedCount);

                _nextStateName = "ShuffleTwoExcept3"; // 세번째가 나간다! 그러니 나머지 두개를 갖는다

                if (Settings.instance.sound)
                {
                    AudioController.Play("OpenTreasureBox");
                }

                StartCoroutine(ShowButtons());
            }
        }

        [SkipRename]
        IEnumerator ShowButtons()
        {
            yield return new WaitForSeconds(1.0f);
            // In HADES_MISSION the result window receives every reward opened so far: one after
            // the first round, two after the second.
            switch (Main.instance.gameMode)
            {
                case Main.GameModeType.HADES_MISSION:
                    {
                        var battleResultWindow = WindowManager.instance.GetWindow<HadesMissionResultWindow>();
                        battleResultWindow.rewardButtonParent.SetActive(true);
                     
                        for (int i=0; i<_selectedCount; ++i )
                        {
                            battleResultWindow.SetRewardComponent(i,_attackRewards[i]);
                        }
                    }
                    break;

                default:
                    {
                        var battleResultWindow = WindowManager.instance.GetWindow<AttackBattleResultWindow>();
                        battleResultWindow.rewardButtonParent.SetActive(true);
                    }
                    break;
            }
        }

        /// <summary>
        /// Refills every box except the one just opened and the first one opened. Rewards come from
        /// those after the paid-out ones, removing each as it is used. Second-round example with
        /// [A, B, C]: the first pick was box 0 and the second pick is box 2, so the list starts at
        /// index 2 and box 1 gets C.
        /// </summary>
        void SetRewardBoxContents( int selectedCount)
        {
            if (_prevSelectedBoxIndex == -1)
            {
                _prevSelectedBoxIndex = _selectedBoxIndex;
            }

            _tempRewards = new List<AttackController.AttackReward>();
            for (int i = _selectedCount; i < _attackRewards.Count; ++i)
            {
                _tempRewards.Add(_attackRewards[i]);
            }

            int currentCount = -1;
            for (int i = 0; i < _rewardComponents.Length; ++i)
            {
                // Random.Range with integers excludes the upper bound, so the index always lies
                // within the current list.
                int randomIndex = Random.Range(0, _tempRewards.Count);
                if (i == _selectedBoxIndex || i == _prevSelectedBoxIndex)
                {
                    continue;
                }

                ++currentCount;
                _rewardComponents[i].Init(_tempRewards[randomIndex]);
                _tempRewards.RemoveAt(randomIndex);
            }
        }

        /// <summary>
        /// Starts the second round. Triggers are disabled during the shuffle, and _currentState 2
        /// with _selectedCount 1 makes the next pick pay out the second reward.
        /// </summary>
        public void OpenOneMoreBox()
        {
            SetTouchTriggerEnabled(-1, false);
            switch (Main.instance.gameMode)
            {
                case Main.GameModeType.HADES_MISSION:
                    {
                        var battleResultWindow =WindowManager.instance.GetWindow<HadesMissionResultWindow>();

                        battleResultWindow.rewardButtonParent.SetActive(true);
                        // The one-more button is hidden under its parent. The next time
                        // ShowButtons activates the parent, only the other buttons appear.
                        battleResultWindow.rewardOneMoreButton.SetActive(false);

                        battleResultWindow.rewardButtonParent.SetActive(false);
                        battleResultWindow.rewardButtonParent.transform.localPosition = new Vector3(-150, 0, -1);
                    }
                    break;

                default:
                    {
                        var battleResultWindow = WindowManager.instance.GetWindow<AttackBattleResultWindow>();
                        
                        battleResultWindow.rewardButtonParent.SetActive(true);
                        battleResultWindow.rewardOneMoreButton.SetActive(false);

                        battleResultWindow.rewardButtonParent.SetActive(false);
                        battleResultWindow.rewardButtonParent.transform.localPosition = new Vector3(-150, 0, -1);
                    }
                    break;
            }

            // Switching CallbackInterval off and on around Play makes Unity call its OnDisable and
            // OnEnable handlers, where it has them.
            GetComponent<Player.Component.Utilities.CallbackInterval>().enabled = false;
            mainAnimator.Play(_nextStateName);
            GetComponent<Player.Component.Utilities.CallbackInterval>().enabled = true;

            _currentState = 2;
            _selectedCount = 1;
        }

        /// <summary>
        /// Records a reward id in the comma-separated "NewEquipment" preference, unless the
        /// inventory is full. Existing "a" plus id "b" becomes "a,b". Ids already present are not
        /// checked, so one can be recorded twice.
        /// </summary>
        void SetPlayerPrefs(string productID)
        {
            if (Main.instance.myPlayerDataManager.playerData.inventoryData.isFull) return;

            if (PlayerPrefs.HasKey("NewEquipment"))
            {
                string strNewEquipment = PlayerPrefs.GetString("NewEquipment");

                strNewEquipment = strNewEquipment + "," + productID;
                PlayerPrefs.SetString("NewEquipment", strNewEquipment);
            }
            else
            {
                PlayerPrefs.SetString("NewEquipment", productID);
            }
        }
    }
}
