/*
 * Keeps the HUD's gold, nectar, aether and gem readouts in step with the local player's data. It
 * polls that data every frame and touches a widget only when a value differs from the one last
 * drawn. The protected _prev fields record what is on screen; Update and InitUI both compare
 * against them, and InitUI resets the amount ones to -1 to force a redraw. For each resource, a
 * capacity change redraws the "Max" label, and an amount or capacity change redraws the bar and
 * starts the amount tween. Subclasses override Update, InitUI and OnEnable to point the same
 * widgets at other data.
 */
using Player.Component.Effect;
using UnityEngine;

namespace RenriVo.GUI.Hud
{
    public class PlayerResourceInfoUI : MonoBehaviour
    {
        /// <summary>
        /// The gold and nectar widgets are used without null checks, so they must be assigned; the
        /// aether widgets and the gem label may be left empty.
        /// </summary>
        public UILabelTween goldTween;
        public UILabel goldMax;
        public UILabelTween nectarTween;
        public UILabel nectarMax;
        public UILabelTween aetherTween;
        public UILabel aetherMax;
        public UILabel gem;

        public UISlider goldBar;
        public UISlider nectarBar;
        public UISlider aetherBar;

        /// <summary>
        /// -1 means nothing has been drawn yet, so the first poll redraws for any amount other than
        /// -1.
        /// </summary>
        protected int _prevGold = -1;
        protected int _prevNectar = -1;
        protected int _prevAether = -1;
        protected int _prevGem = -1;

        /// <summary>
        /// A capacity's _prev value changes only in the bar branch, together with its amount, so
        /// one capacity change is seen by both the Max-label check and the bar check in the same
        /// frame.
        /// </summary>
        protected int _prevGoldCapacity = -1;
        protected int _prevNectarCapacity = -1;
        protected int _prevAetherCapacity = -1;

        protected int _currentNectarCapacity = -1;
        protected int _currentGoldCapacity = -1;
        protected int _currentAetherCapacity = -1;

        /// <summary>
        /// Runs every frame; while player data is null nothing is read and the HUD keeps what it
        /// last showed.
        /// </summary>
        protected virtual void Update()
        {
            if (Controller.Main.instance.myPlayerDataManager.playerData == null)
            {
                return;
            }

            _currentGoldCapacity = Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity;
            // This check must run before the bar block below, which is where _prevGoldCapacity is
            // overwritten; placed after it, the Max label would never see the change.
            if (_prevGoldCapacity != _currentGoldCapacity)
            {
                this.UpdateGoldMaxUI(_currentGoldCapacity);
            }
            _currentNectarCapacity = Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity;
            if (_prevNectarCapacity != _currentNectarCapacity)
            {
                this.UpdateNectarMaxUI(_currentNectarCapacity);
            }
            _currentAetherCapacity = Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalAetherCapacity;
            if (_prevAetherCapacity != _currentAetherCapacity)
            {
                this.UpdateAetherMaxUI(_currentAetherCapacity);
            }

            int totalGold = Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalGold;
            // A new amount or a new capacity both change the fill ratio. For example, 500 gold
            // going from 1000 to 2000 capacity moves the bar from 0.5 to 0.25 with no change in
            // gold.
            if (_prevGold != totalGold || _prevGoldCapacity != _currentGoldCapacity)
            {
                _prevGold = totalGold;
                _prevGoldCapacity = _currentGoldCapacity;
                this.UpdateGoldBarUI(_prevGold, _prevGoldCapacity);
            }

            int totalNectar = Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
            if (_prevNectar != totalNectar || _prevNectarCapacity != _currentNectarCapacity)
            {
                _prevNectar = totalNectar;
                _prevNectarCapacity = _currentNectarCapacity;
                this.UpdateNectarBarUI(_prevNectar, _prevNectarCapacity);
            }

            int totalAether = Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalAether;
            if (_prevAether != totalAether || _prevAetherCapacity != _currentAetherCapacity)
            {
                _prevAether = totalAether;
                _prevAetherCapacity = _currentAetherCapacity;
                this.UpdateAetherBarUI(_prevAether, _prevAetherCapacity);
            }

            int totalGem = Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem;
            if (_prevGem != totalGem)
            {
                _prevGem = totalGem;
                this.UpdateGemUI(_prevGem);
            }
        }

        /// <summary>
        /// Unity calls OnEnable before Start on the first activation, so InitUI runs twice then.
        /// The second pass redraws the bars again because it resets the amounts; capacities and gem
        /// are already current and are skipped.
        /// </summary>
        protected virtual void Start()
        {
            InitUI();
        }

        /// <summary>
        /// Re-syncs when the object is turned back on, since values may have changed while Update
        /// was not running.
        /// </summary>
        protected virtual void OnEnable()
        {
            InitUI();
        }

        /// <summary>
        /// Works like one pass of Update, but forced: amounts are reset so every bar redraws, and
        /// each amount label is written directly before the tween is asked to move.
        /// </summary>
        protected virtual void InitUI()
        {
            if (Controller.Main.instance.myPlayerDataManager.playerData == null)
            {
                return;
            }

            // Capacity and gem _prev values are kept, so their labels redraw only if the value
            // changed since it was last shown.
            _prevAether = _prevNectar = _prevGold = -1;

            _currentGoldCapacity = Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity;
            if (_prevGoldCapacity != _currentGoldCapacity)
            {
                this.UpdateGoldMaxUI(_currentGoldCapacity);
            }
            _currentNectarCapacity = Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity;
            if (_prevNectarCapacity != _currentNectarCapacity)
            {
                this.UpdateNectarMaxUI(_currentNectarCapacity);
            }
            _currentAetherCapacity = Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalAetherCapacity;
            if (_prevAetherCapacity != _currentAetherCapacity)
            {
                this.UpdateAetherMaxUI(_currentAetherCapacity);
            }

            int totalGold = Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalGold;
            if (goldTween != null)
            {
                // Writes the amount into the first UILabel under the tween object, inactive ones
                // included, so at least one must exist. This happens before UpdateGoldBarUI calls
                // TweenTo.
                goldTween.GetComponentsInChildren<UILabel>(true)[0].text = totalGold.ToString();
            }
            if (_prevGold != totalGold || _prevGoldCapacity != _currentGoldCapacity)
            {
                _prevGold = totalGold;
                _prevGoldCapacity = _currentGoldCapacity;
                this.UpdateGoldBarUI(_prevGold, _prevGoldCapacity);
            }

            int totalNectar = Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
            if (nectarTween != null)
            {
                nectarTween.GetComponentsInChildren<UILabel>(true)[0].text = totalNectar.ToString();
            }
            if (_prevNectar != totalNectar || _prevNectarCapacity != _currentNectarCapacity)
            {
                _prevNectar = totalNectar;
                _prevNectarCapacity = _currentNectarCapacity;
                this.UpdateNectarBarUI(_prevNectar, _prevNectarCapacity);
            }

            int totalAether = Controller.Main.instance.myPlayerDataManager.playerData.bgData.totalAether;
            if (aetherTween != null)
            {
                aetherTween.GetComponentsInChildren<UILabel>(true)[0].text = totalAether.ToString();
            }
            if (_prevAether != totalAether || _prevAetherCapacity != _currentAetherCapacity)
            {
                _prevAether = totalAether;
                _prevAetherCapacity = _currentAetherCapacity;
                this.UpdateAetherBarUI(_prevAether, _prevAetherCapacity);
            }

            int totalGem = Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem;
            if (_prevGem != totalGem)
            {
                _prevGem = totalGem;
                this.UpdateGemUI(_prevGem);
            }
        }

        /// <summary>
        /// Hands the new amount to the tween component, which decides how the label moves to it.
        /// </summary>
        public virtual void UpdateGoldUI(int totalGold)
        {
            goldTween.TweenTo(totalGold);
        }

        public virtual void UpdateGoldMaxUI(int totalGoldCapacity)
        {
            // "#,0" groups thousands and drops decimals, so 1234567 becomes "Max : 1,234,567"
            // under an English culture.
            goldMax.text = "Max : " + totalGoldCapacity.ToString("#,0");
        }

        /// <summary>
        /// A capacity of zero or less skips both the tween and the fill, so no ratio is computed
        /// with a zero divisor. 750 of 1000 sets 0.75; the ratio is not clamped, so 1500 of 1000
        /// passes 1.5.
        /// </summary>
        public virtual void UpdateGoldBarUI(int totalGold, int totalGoldCapacity)
        {
            if (totalGoldCapacity <= 0)
            {
                return;
            }

            this.UpdateGoldUI(totalGold);

            goldBar.sliderValue = (float)totalGold / (float)totalGoldCapacity;
        }

        public virtual void UpdateNectarUI(int totalNectar)
        {
            nectarTween.TweenTo(totalNectar);
        }

        public virtual void UpdateNectarMaxUI(int totalNectarCapacity)
        {
            nectarMax.text = "Max : " + totalNectarCapacity.ToString("#,0");
        }

        public virtual void UpdateNectarBarUI(int totalNectar, int totalNectarCapacity)
        {
            if (totalNectarCapacity <= 0)
            {
                return;
            }

            this.UpdateNectarUI(totalNectar);

            nectarBar.sliderValue = (float)totalNectar / (float)totalNectarCapacity;
        }

        /// <summary>
        /// Each aether method checks its widget for null and does nothing without it.
        /// </summary>
        public virtual void UpdateAetherUI(int totalAether)
        {
            if (aetherTween != null)
            {
                aetherTween.TweenTo(totalAether);
            }
        }

        public virtual void UpdateAetherMaxUI(int totalAetherCapacity)
        {
            if (aetherMax != null)
            {
                aetherMax.text = "Max : " + totalAetherCapacity.ToString("#,0");
            }
        }

        public virtual void UpdateAetherBarUI(int totalAether, int totalAetherCapacity)
        {
            if (totalAetherCapacity <= 0)
            {
                return;
            }

            this.UpdateAetherUI(totalAether);

            if (aetherBar != null)
            {
                aetherBar.sliderValue = (float)totalAether / (float)totalAetherCapacity;
            }
        }

        /// <summary>
        /// Zero and negative counts both show as "0"; larger counts are grouped, so 12345 shows as
        /// "12,345" under an English culture.
        /// </summary>
        public virtual void UpdateGemUI(int totalGem)
        {
            if (gem == null)
            {
                return;
            }

            if (totalGem <= 0)
            {
                gem.text = "0";
            }
            else
            {
                gem.text = totalGem.ToString("#,0");
            }
        }
    }
}
