/*
 * Shows the attacking player's own resources, capacity bars, destroyed rate and gems in the
 * guild-war HUD. InitUI seeds capacities, amounts and the destroyed rate from battleground data,
 * resetting cached values to -1 so the first comparisons redraw. During BATTLE, Update adds the
 * plundered totals written onto the enemy guild data by GuildWarHudEnemyInfoUI.Update to the
 * player's own totals, caps them at capacity and redraws on change. After WIN or LOSE it tracks
 * only gems. SetResources lets other code push amounts directly.
 */
using UnityEngine;
using RenriVo.Controller.MainController;
using RenriVo.Controller;

namespace RenriVo.GUI.Hud
{
	public class GuildWarHudMyInfoUI : PlayerInfoUI
	{

		public UILabel destoyedRateLabel;
		public UILabel destoyedRateTitleLabel;
		public GameObject winMessageGo;
		public UILabel winMessageLabel;

		/// <summary>
		/// Holds the destroyed rate last drawn. It is compared with the enemy's
		/// bgData.destroyedRate so that the label and slider redraw only when the rate changes.
		/// </summary>
		private float _prevDestroyedRate = 0;

		protected override void Update()
		{
			if (Main.instance.guildAttackController.state == BattleController.StateType.BATTLE)
			{
				var playerData = Main.instance.myPlayerDataManager.playerData.enemyPlayerData;
				var guildData = playerData.guildData;
				// Gold shown is the amount plundered so far plus the player's own battle total,
				// capped at the capacity read in InitUI. For example, 250 plundered plus 600 held,
				// with a capacity of 800, shows 800. The bar uses _prevGoldCapacity, which InitUI
				// leaves equal to the current capacity.
				int gold = guildData.guildWarTotalPlunderedGold + Main.instance.myPlayerDataManager.playerData.bgData.totalGold;
				gold = Mathf.Min(gold, _currentGoldCapacity);
				if (_prevGold != gold)
				{
					_prevGold = gold;
					UpdateGoldBarUI(_prevGold, _prevGoldCapacity);
				}
				int nectar = guildData.guildWarTotalPlunderedNectar + Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
				nectar = Mathf.Min(nectar, _currentNectarCapacity);
				if (_prevNectar != nectar)
				{
					_prevNectar = nectar;
					UpdateNectarBarUI(_prevNectar, _prevNectarCapacity);
				}
				int aether = guildData.guildWarTotalPlunderedAether + Main.instance.myPlayerDataManager.playerData.bgData.totalAether;
				aether = Mathf.Min(aether, _currentAetherCapacity);
				if (_prevAether != aether)
				{
					_prevAether = aether;
					UpdateAetherBarUI(_prevAether, _prevAetherCapacity);
				}
				if (_prevDestroyedRate != Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.destroyedRate)
				{
					_prevDestroyedRate = Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.destroyedRate;
					UpdateDestroyedRateUI(_prevDestroyedRate);
				}
			}
			else if (Main.instance.guildAttackController.state == BattleController.StateType.WIN ||
				Main.instance.guildAttackController.state == BattleController.StateType.LOSE)
			{
				var gem = Main.instance.myPlayerDataManager.playerData.basicData.gem;
				if (_prevGem != gem)
				{
					_prevGem = gem;
					UpdateGemUI(_prevGem);
				}
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
		}

		protected override void InitUI()
		{
			// Setting the cache to -1 before comparing forces a first draw for any rate other than
			// -1.
			_prevDestroyedRate = -1.0f;
			if (_prevDestroyedRate != Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.destroyedRate)
			{
				_prevDestroyedRate = Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.destroyedRate;
				UpdateDestroyedRateUI(_prevDestroyedRate);
			}

			// Capacities are stored in the _current fields and capped against in Update. The max
			// labels redraw only when a capacity differs from its cached _prev value, which the
			// bar updates also use.
			_currentGoldCapacity = Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity;
			if (_prevGoldCapacity != _currentGoldCapacity)
			{
				_prevGoldCapacity = _currentGoldCapacity;
				UpdateGoldMaxUI(_currentGoldCapacity);
			}
			_currentNectarCapacity = Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity;
			if (_prevNectarCapacity != _currentNectarCapacity)
			{
				_prevNectarCapacity = _currentNectarCapacity;
				UpdateNectarMaxUI(_currentNectarCapacity);
			}
			_currentAetherCapacity = Main.instance.myPlayerDataManager.playerData.bgData.totalAetherCapacity;
			if (_prevAetherCapacity != _currentAetherCapacity)
			{
				_prevAetherCapacity = _currentAetherCapacity;
				UpdateAetherMaxUI(_currentAetherCapacity);
			}

			// Resetting the cached amounts to -1 makes the checks below redraw any non-negative
			// amount and gives Update a fresh baseline. The initial gold is the player's own total
			// only; Update adds the plundered share during BATTLE.
			_prevGold = -1;
			_prevNectar = -1;
			_prevAether = -1;
			int gold = Main.instance.myPlayerDataManager.playerData.bgData.totalGold;
			// When a tween object is assigned, its first UILabel gets the raw amount directly. The
			// search for that label includes inactive children.
			if (goldTween != null)
			{
				goldTween.GetComponentsInChildren<UILabel>(true)[0].text = gold.ToString();
			}
			if (_prevGold != gold)
			{
				_prevGold = gold;
				UpdateGoldUI(_prevGold);
				UpdateGoldBarUI(_prevGold, _prevGoldCapacity);
			}
			if (winMessageGo != null)
			{
				winMessageGo.SetActive(false);
			}

			int nectar = Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
			if (nectarTween != null)
			{
				nectarTween.GetComponentsInChildren<UILabel>(true)[0].text = nectar.ToString();
			}
			if (_prevNectar != nectar)
			{
				_prevNectar = nectar;
				UpdateNectarUI(_prevNectar);
				UpdateNectarBarUI(_prevNectar, _prevNectarCapacity);
			}

			int aether = Main.instance.myPlayerDataManager.playerData.bgData.totalAether;
			if (aetherTween != null)
			{
				aetherTween.GetComponentsInChildren<UILabel>(true)[0].text = aether.ToString();
			}
			if (_prevAether != aether)
			{
				_prevAether = aether;
				UpdateAetherUI(_prevAether);
				UpdateAetherBarUI(_prevAether, _prevAetherCapacity);
			}

			// Gems are drawn here without a change check. Update refreshes them only after WIN or
			// LOSE.
			UpdateGemUI(Main.instance.myPlayerDataManager.playerData.basicData.gem);
		}

		/// <summary>
		/// Draws the given amounts on labels and bars against the cached capacities. It does not
		/// update _prevGold or the other cached amounts, so Update's change checks still compare
		/// against the earlier cached values.
		/// </summary>
		public void SetResources(int gold, int nectar, int aether)
		{
			UpdateGoldUI(gold);
			UpdateGoldBarUI(gold, _prevGoldCapacity);
			UpdateNectarUI(nectar);
			UpdateNectarBarUI(nectar, _prevNectarCapacity);
			UpdateAetherUI(aether);
			UpdateAetherBarUI(aether, _prevAetherCapacity);
		}

		/// <summary>
		/// The slider reads _prevDestroyedRate instead of the parameter; both callers assign it
		/// first, so the two match. Dividing by 100 maps the rate onto the slider: 37.5 gives 0.375
		/// and the label "37.5%". The GuildAttackHud component is looked up through NguiController
		/// on every call.
		/// </summary>
		public void UpdateDestroyedRateUI(float destroyedRate)
		{
			var hud = NguiController.instance.guildAttackHud.GetComponent<GuildAttackHud>();
			hud.destroyedRateBar.sliderValue = _prevDestroyedRate / 100;
			destoyedRateLabel.text = string.Format("{0}%", destroyedRate);
		}

	}

}
