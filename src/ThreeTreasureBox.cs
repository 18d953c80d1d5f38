/*
 * Runs a pick-one-of-three treasure box round on the battle result screen. Init empties each box,
 * gives it a fresh reward display and, three frames later, plays the shuffle animation and fills
 * all three boxes with random rewards; EnableTouchTrigger then lets the player tap. Each
 * Select*Box method reveals the next reward from the list in the tapped box, hands it to
 * AttackBattleResultWindow and refills the unopened boxes with rewards not yet won. OpenOneMoreBox
 * plays a two-box shuffle and advances the round so the next tap awards the second reward.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ThreeTreasureBox : MonoBehaviour
{
	public UILabel selectBoxLabel;
	public GameObject[] boxContents;
	public GameObject rewardComponentPrefab;
	public Animator mainAnimator;

	/// <summary>
	/// Round number: 1 for the first pick, 2 after OpenOneMoreBox; a tap pays out only when
	/// _selectedCount equals it.
	/// </summary>
	private int _currentState;
	/// <summary>
	/// Taps counted so far; minus one, it is the index of the reward being won.
	/// </summary>
	private int _selectedCount;
	private RewardComponent[] _rewardComponents = new RewardComponent[3];
	private List<AttackController.AttackReward> _attackRewards = new List<AttackController.AttackReward>();
	private List<AttackController.AttackReward> _tempRewards = new List<AttackController.AttackReward>();

	private string _nextStateName = string.Empty;
	/// <summary>
	/// Box opened in the current round; -1 means none yet.
	/// </summary>
	private int _selectedBoxIndex = -1;
	/// <summary>
	/// Box opened in the first round, kept through the second; both indices are skipped when
	/// refilling.
	/// </summary>
	private int _prevSelectedBoxIndex = -1;

	public int selectCount { get { return _selectedCount; } }

	void OnDestroy()
	{
		_rewardComponents = null;
	}

	public void Init(List<AttackController.AttackReward> rewards)
	{
		// 보상붙임
		_attackRewards = rewards;

		_currentState = 1;
		_selectedCount = 0;
		_selectedBoxIndex = -1;
		_prevSelectedBoxIndex = -1;
		selectBoxLabel.gameObject.SetActive(false);

		for (int i = 0; i < 3; ++i)
		{
			// The array begins with the box's own transform, so the counter skips it and only
			// descendants are detached and destroyed.
			var contents = boxContents[i].GetComponentsInChildren<Transform>(true);
			int ct = 0;
			foreach (var content in contents)
			{
				ct++;
				if (ct == 1) continue;
				content.parent = null;
				Destroy(content.gameObject);
			}

			// 리워드 리소스 붙이기
			boxContents[i].transform.parent.GetComponent<BoxCollider>().enabled = false;
			// The display sits 0.5 above the box, turned 90 degrees about X and scaled to 0.6 in X
			// and Y.
			GameObject obj = Instantiate(rewardComponentPrefab) as GameObject;
			_rewardComponents[i] = obj.GetComponent<RewardComponent>();
			_rewardComponents[i].transform.parent = boxContents[i].transform;
			_rewardComponents[i].transform.localPosition = new Vector3(0, 0.5f, 0);
			_rewardComponents[i].transform.localEulerAngles = new Vector3(90, 0, 0);
			_rewardComponents[i].transform.localScale = new Vector3(0.6f, 0.6f, 1);
		}

		if (mainAnimator == null)
			mainAnimator = GetComponent<Animator>();

		StartCoroutine(WaitToAnimator());
	}

	IEnumerator WaitToAnimator()
	{
		yield return null;
		yield return null;
		yield return null;

		// Index -1 matches no box, so every trigger is turned off and the prompt hidden during the
		// shuffle.
		SetTouchTriggerEnabled(-1, false);
		mainAnimator.Play("ShuffleThree");

		// With _selectedCount at 0, all three boxes get random picks from the whole list.
		SetRewardBoxContents(_selectedCount);
	}

	private void SetTouchTriggerEnabled(int index, bool toEnable)
	{
		selectBoxLabel.gameObject.SetActive(toEnable);

		// Each box's touch trigger sits on the parent of its content object; the box at index
		// keeps its current state.
		for (int i = 0; i < boxContents.Length; ++i)
		{
			if (i == index) continue;
			boxContents[i].transform.parent.GetComponent<JGameObject_TouchTrigger>().enabled = toEnable;
		}
	}

	public void EnableTouchTrigger()
	{
		selectBoxLabel.gameObject.SetActive(true);
		SetTouchTriggerEnabled(-1, true);
	}

	// 1번째 상자(박스가 애니메이션 끝나고 코드에서예, 에니메이션명을 참조해서 보시면 됩니다.
	private void SelectFirstBox()
	{
		SetTouchTriggerEnabled(0, false);
		_selectedCount++;

		// First round: the count goes 0 to 1 and matches state 1; further taps push it past the
		// state and do nothing. After OpenOneMoreBox, 1 becomes 2 and matches state 2.
		if (_selectedCount == _currentState)
		{
			NetworkManager.instance.RequestActionLogBattleReward();

			// 현재 넣을 리워드의 데이타를 바탕으로 장착가능한 장비라면 팝업에 표시할 수 있도록 링크함.
			if (_attackRewards[_selectedCount - 1].equipment != null ||
				_attackRewards[_selectedCount - 1].voucher != null)
			{
				// The equipment id is used when present, otherwise the voucher id.
				if (_attackRewards[_selectedCount - 1].equipment != null)
				{
					SetPlayerPrefs(_attackRewards[_selectedCount - 1].equipment.id);
				}
				else
				{
					SetPlayerPrefs(_attackRewards[_selectedCount - 1].voucher.id);
				}
			}

			// The tapped box shows reward 0 on the first pick and reward 1 on the second,
			// replacing its random preview.
			_rewardComponents[0].Init(_attackRewards[_selectedCount - 1]);
			WindowManager.instance.GetWindow<AttackBattleResultWindow>().AddWinReward(_attackRewards[_selectedCount - 1]);

			_selectedBoxIndex = 0;
			SetRewardBoxContents(_selectedCount);
			// Played by OpenOneMoreBox; the suffix is this box's index plus one.
			_nextStateName = "ShuffleTwoExcept1";

			if (Settings.instance.sound &&
				AudioController.IsValidAudioID("OpenTreasureBox")) AudioController.Play("OpenTreasureBox");
			StartCoroutine(ShowButtons());
		}
	}

	// 2번째 상자(박스가 애니메이션 끝나고 코드에서예, 에니메이션명을 참조해서 보시면 됩니다.
	private void SelectSecondBox()
	{
		// Same steps as SelectFirstBox, for box 1.
		SetTouchTriggerEnabled(1, false);
		_selectedCount++;

		if (_selectedCount == _currentState)
		{
			NetworkManager.instance.RequestActionLogBattleReward();

			// 현재 넣을 리워드의 데이타를 바탕으로 장착가능한 장비라면 팝업에 표시할 수 있도록 링크함.
			if (_attackRewards[_selectedCount - 1].equipment != null ||
				_attackRewards[_selectedCount - 1].voucher != null)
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

			_rewardComponents[1].Init(_attackRewards[_selectedCount - 1]);
			WindowManager.instance.GetWindow<AttackBattleResultWindow>().AddWinReward(_attackRewards[_selectedCount - 1]);

			_selectedBoxIndex = 1;
			SetRewardBoxContents(_selectedCount);
			_nextStateName = "ShuffleTwoExcept2";

			if (Settings.instance.sound &&
				AudioController.IsValidAudioID("OpenTreasureBox")) AudioController.Play("OpenTreasureBox");
			StartCoroutine(ShowButtons());
		}
	}

	// 3번째 상자(박스가 애니메이션 끝나고 코드에서예, 에니메이션명을 참조해서 보시면 됩니다.
	private void SelectThirdBox()
	{
		// Same steps as SelectFirstBox, for box 2.
		SetTouchTriggerEnabled(2, false);
		_selectedCount++;

		if (_selectedCount == _currentState)
		{
			NetworkManager.instance.RequestActionLogBattleReward();

			// 현재 넣을 리워드의 데이타를 바탕으로 장착가능한 장비라면 팝업에 표시할 수 있도록 링크함.
			if (_attackRewards[_selectedCount - 1].equipment != null ||
				_attackRewards[_selectedCount - 1].voucher != null)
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

			_rewardComponents[2].Init(_attackRewards[_selectedCount - 1]);
			WindowManager.instance.GetWindow<AttackBattleResultWindow>().AddWinReward(_attackRewards[_selectedCount - 1]);

			_selectedBoxIndex = 2;
			SetRewardBoxContents(_selectedCount);
			_nextStateName = "ShuffleTwoExcept3";

			if (Settings.instance.sound &&
				AudioController.IsValidAudioID("OpenTreasureBox")) AudioController.Play("OpenTreasureBox");
			StartCoroutine(ShowButtons());
		}
	}

	IEnumerator ShowButtons()
	{
		yield return new WaitForSeconds(1f);

		AttackBattleResultWindow battleResultWindow = WindowManager.instance.GetWindow<AttackBattleResultWindow>();
		battleResultWindow.rewardButtonParent.SetActive(true);
	}

	private void SetRewardBoxContents(int selectedCount)
	{
		// Set only once: on the initial fill both stay -1, after the first pick it becomes that
		// box.
		if (_prevSelectedBoxIndex == -1)
		{
			_prevSelectedBoxIndex = _selectedBoxIndex;
		}

		_tempRewards = new List<AttackController.AttackReward>();
		// Reads the field _selectedCount, not the parameter. With 4 rewards after the second pick,
		// candidates are rewards 2 and 3.
		for (int i = _selectedCount; i < _attackRewards.Count; ++i)
		{
			_tempRewards.Add(_attackRewards[i]);
		}

		int ct = -1;
		for (int i = 0; i < _rewardComponents.Length; ++i)
		{
			// The upper bound is exclusive and picks are removed, so no entry shows twice; there
			// must be at least as many candidates as boxes being filled.
			int random = Random.Range(0, _tempRewards.Count);
			if (i == _selectedBoxIndex ||
				i == _prevSelectedBoxIndex)
			{
				continue;
			}

			ct++;
			_rewardComponents[i].Init(_tempRewards[random]);
			_tempRewards.RemoveAt(random);
		}
	}

	public void OpenOneMoreBox()
	{
		SetTouchTriggerEnabled(-1, false);

		AttackBattleResultWindow battleResultWindow = WindowManager.instance.GetWindow<AttackBattleResultWindow>();
		battleResultWindow.rewardButtonParent.SetActive(true);
		battleResultWindow.rewardOneMoreButton.SetActive(false);
		battleResultWindow.rewardButtonParent.SetActive(false);
		battleResultWindow.rewardButtonParent.transform.localPosition = new Vector3(-150.0f, 0.0f, -1);

		GetComponent<CallbackInterval>().enabled = false;
		mainAnimator.Play(_nextStateName);
		GetComponent<CallbackInterval>().enabled = true;

		// With one tap already counted, the next tap reaches 2 and pays out reward index 1.
		_currentState = 2;
		_selectedCount = 1;
	}

	private void SetPlayerPrefs(string productID)
	{
		if (Main.instance.myPlayerDataManager.playerData.inventoryData.isFull)
		{
			return;
		}

		// Ids pile up comma-separated, duplicates kept: "a" plus "b" gives "a,b".
		if (PlayerPrefs.HasKey("NewEquipment"))
		{
			string str = PlayerPrefs.GetString("NewEquipment");
			str = str + "," + productID;
			PlayerPrefs.SetString("NewEquipment", str);
		}
		else
		{
			PlayerPrefs.SetString("NewEquipment", productID);
		}
	}
}
