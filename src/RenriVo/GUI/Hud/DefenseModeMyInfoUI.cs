/*
 * Shows the player's gold, nectar and aether during a defense mission. Each total is the stored
 * amount plus what the current mission has acquired, capped at the storage capacity. InitUI seeds
 * the cached values and capacities from stored data alone. Update then recomputes the totals each
 * frame and redraws a bar only when its capped total changes.
 */
using UnityEngine;

using RenriVo.Controller;

namespace RenriVo.GUI.Hud
{
    public class DefenseModeMyInfoUI : PlayerInfoUI
    {
        protected override void Update()
        {
            // The acquired amount is added before capping. For example, 900 stored plus 300
            // acquired, with a capacity of 1000, shows 1000.
            int gold = Mathf.Min((Main.instance.myPlayerDataManager.playerData.bgData.totalGold + Main.instance.defenseMissionController.acquiredGold), _prevGoldCapacity);

            // Comparing with the cached value keeps the bar from being redrawn on frames where the
            // total has not changed.
            if (_prevGold != gold)
            {
                _prevGold = gold;
                UpdateGoldBarUI(_prevGold, _prevGoldCapacity);
            }

            int nectar = Mathf.Min((Main.instance.myPlayerDataManager.playerData.bgData.totalNectar + Main.instance.defenseMissionController.acquiredNectar), _prevNectarCapacity);

            if (_prevNectar != nectar)
            {
                _prevNectar = nectar;
                UpdateNectarBarUI(_prevNectar, _prevNectarCapacity);
            }

            int aether = Mathf.Min((Main.instance.myPlayerDataManager.playerData.bgData.totalAether + Main.instance.defenseMissionController.acquiredAether), _prevAetherCapacity);

            if (_prevAether != aether)
            {
                _prevAether = aether;
                UpdateAetherBarUI(_prevAether, _prevAetherCapacity);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
        }
		
        /// <summary>
        /// Capacities are read only here, so Update caps against the capacity captured at InitUI
        /// time.
        /// </summary>
        protected override void InitUI()
        {
            _prevGold = Main.instance.myPlayerDataManager.playerData.bgData.totalGold;
            _prevGoldCapacity = Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity;

            if (goldTween != null)
            {
                // Passing true includes inactive children, and the first label found receives the
                // starting amount.
                goldTween.GetComponentsInChildren<UILabel>(true)[0].text = _prevGold.ToString();
            }

            UpdateGoldMaxUI(_prevGoldCapacity);
            UpdateGoldBarUI(_prevGold, _prevGoldCapacity);

            _prevNectar = Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
            _prevNectarCapacity = Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity;

            if (nectarTween != null)
            {
                nectarTween.GetComponentsInChildren<UILabel>(true)[0].text = _prevNectar.ToString();
            }

            UpdateNectarMaxUI(_prevNectarCapacity);
            UpdateNectarBarUI(_prevNectar, _prevNectarCapacity);

            _prevAether = Main.instance.myPlayerDataManager.playerData.bgData.totalAether;
            _prevAetherCapacity = Main.instance.myPlayerDataManager.playerData.bgData.totalAetherCapacity;

            if (aetherTween != null)
            {
                aetherTween.GetComponentsInChildren<UILabel>(true)[0].text = _prevAether.ToString();
            }

            UpdateAetherMaxUI(_prevAetherCapacity);
            UpdateAetherBarUI(_prevAether, _prevAetherCapacity);

            gem.text = Main.instance.myPlayerDataManager.playerData.basicData.gem.ToString();
        }
    }
}
