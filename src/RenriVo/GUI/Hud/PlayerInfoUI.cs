/*
 * Keeps the HUD player panel in step with player data. Each frame, Update compares experience,
 * storage capacities, resource totals, free builders and gems against cached previous values and
 * redraws only what changed. InitUI does a fuller pass on Start and on later re-enables; it also
 * writes raw totals straight into the tween labels and sets the trophy count and league icon. The
 * cached values start at -1 so the first comparison normally differs. Experience goes through
 * UpdatePlayerExp, which walks the experience table to find the shown level and the progress
 * within it.
 */
using UnityEngine;

using Player;
using Player.Basic;
using Player.Troop;
using Player.Social;
using RenriVo.Controller;
using Player.Component.Effect;

namespace RenriVo.GUI.Hud
{
    public class PlayerInfoUI : MonoBehaviour
    {
        public UILabel playerId;
        public UILabel playerLevel;
        public UILabel playerExp;
        public UILabelTween goldTween;
        public UILabel goldMax;
        public UILabelTween nectarTween;
        public UILabel nectarMax;
        public UILabelTween aetherTween;
        public UILabel aetherMax;
        public UILabel gem;
        public UISlider playerExpBar;
        public UISlider goldBar;
        public UISlider nectarBar;
        public UISlider aetherBar;
        public UILabel totalTroopCapacityLabel;
        public UILabel labelTotalBuilders;
        public UILabel trophyLabel;
        public UISprite leagueSprite;

        /// <summary>
        /// The experience table row last fetched by UpdatePlayerExp; at max level it is reused
        /// instead of being looked up again.
        /// </summary>
        protected PlayerExpTable _playerExpTable;

        /// <summary>
        /// -1 means nothing has been drawn yet, which forces a redraw on the first comparison.
        /// </summary>
        protected int _prevLevel = -1;
        protected int _prevExp = -1;
        protected int _prevGold = -1;
        protected int _prevNectar = -1;
        protected int _prevAether = -1;
        protected int _prevGem = -1;
        protected int _prevGoldCapacity = -1;
        protected int _prevNectarCapacity = -1;
        protected int _prevAetherCapacity = -1;
        /// <summary>
        /// Hold the capacities read in the current pass. The matching previous values are updated
        /// only inside the bar blocks, after the max labels have compared against them.
        /// </summary>
        protected int _currentNectarCapacity = -1;
        protected int _currentGoldCapacity = -1;
        protected int _currentAetherCapacity = -1;
        protected int _prevBuilder = -1;

        /// <summary>
        /// OnEnable runs before Start on first activation, so this flag keeps OnEnable from calling
        /// InitUI until Start has done so once.
        /// </summary>
        private bool _isStarted = false;

        /// <summary>
        /// Both start at 0, so when housing space and capacity are both 0 the troop label keeps its
        /// authored text until either value changes.
        /// </summary>
        private int _lastTotalTroopObjectHousingSpace = 0;
        private int _lastTotalTroopCapacity = 0;

        protected virtual void Update()
        {
            // With no player data, nothing on the panel is touched this frame.
            if( Main.instance.myPlayerDataManager.playerData == null ) return;
            //Level, Exp
            int realExp = Main.instance.myPlayerDataManager.playerData.basicData.exp;
            if( _prevExp != realExp ) {
                _prevExp = realExp;
                UpdatePlayerExp();
            }

            //CapacityMax
            _currentGoldCapacity = Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity;
            // This check must come before the gold bar block below, because that block copies the
            // current capacity into _prevGoldCapacity; in the other order the max label would
            // never see a change.
            if( _prevGoldCapacity != _currentGoldCapacity ) {
                UpdateGoldMaxUI( _currentGoldCapacity );
            }
            _currentNectarCapacity = Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity;
            if( _prevNectarCapacity != _currentNectarCapacity ) {
                UpdateNectarMaxUI( _currentNectarCapacity );
            }
            _currentAetherCapacity = Main.instance.myPlayerDataManager.playerData.bgData.totalAetherCapacity;
            if( _prevAetherCapacity != _currentAetherCapacity ) {
                UpdateAetherMaxUI( _currentAetherCapacity );
            }

            //Gold, Nectar
            int totalGold = Main.instance.myPlayerDataManager.playerData.bgData.totalGold;
            // A change in either the amount or the capacity redraws the bar. The cached values are
            // updated even when UpdateGoldBarUI skips a capacity of zero or less, so that case is
            // not retried until a value changes.
            if( _prevGold != totalGold || _prevGoldCapacity != _currentGoldCapacity ) {
                _prevGold = totalGold;
                _prevGoldCapacity = _currentGoldCapacity;
                UpdateGoldBarUI( _prevGold, _prevGoldCapacity );
            }
            int totalNectar = Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
            if( _prevNectar != totalNectar || _prevNectarCapacity != _currentNectarCapacity ) {
                _prevNectar = totalNectar;
                _prevNectarCapacity = _currentNectarCapacity;
                UpdateNectarBarUI( _prevNectar, _prevNectarCapacity );
            }
            int totalAether = Main.instance.myPlayerDataManager.playerData.bgData.totalAether;
            if( _prevAether != totalAether || _prevAetherCapacity != _currentAetherCapacity ) {
                _prevAether = totalAether;
                _prevAetherCapacity = _currentAetherCapacity;
                UpdateAetherBarUI( _prevAether, _prevAetherCapacity );
            }

            //Builders
            if( _prevBuilder != Main.instance.myPlayerDataManager.playerData.bgData.totalFreeBuilders ) {
                _prevBuilder = Main.instance.myPlayerDataManager.playerData.bgData.totalFreeBuilders;
                int totalBuilders = Main.instance.myPlayerDataManager.playerData.bgData.totalBuilders;
                labelTotalBuilders.text = string.Format ("{0}/{1}", _prevBuilder, totalBuilders);
            }

            //Gem
            int totalGem = Main.instance.myPlayerDataManager.playerData.basicData.gem;
            if( _prevGem != totalGem ) {
                _prevGem = totalGem;
                UpdateGemUI( _prevGem );
            }

            // Housing space comes from myPlayerDataManager, while capacity comes from
            // buildController's player data. This runs every frame, and UpdateTroopCapacityUI
            // itself skips redraws when nothing changed.
            if( Main.instance.buildController.myPlayerData != null ) { 
                UpdateTroopCapacityUI(Main.instance.myPlayerDataManager.playerData.troopData.totalTroopObjectHousingSpace, Main.instance.buildController.myPlayerData.bgData.totalTroopCapacity);
            }
        }

        protected virtual void Start()
        {
            InitUI();
            // Set after the first InitUI, so later OnEnable calls rebuild the panel.
            _isStarted = true;
        }

        /// <summary>
        /// Resetting the previous amounts forces the resource bars to redraw after the HUD is
        /// re-enabled. Like InitUI, this skips reading playerData while it is null.
        /// </summary>
        protected virtual void OnEnable()
        {
            if( playerId != null && Main.instance.myPlayerDataManager.playerData != null ) {
                playerId.text = string.Format( "{0}", Main.instance.myPlayerDataManager.playerData.basicData.nickname );
            }

            _prevAether = _prevNectar = _prevGold = -1;

            if( _isStarted ) {
                InitUI();
            }
        }

        protected virtual void InitUI()
        {
            if( Main.instance.myPlayerDataManager.playerData == null ) return;

            // Unlike Update, this runs regardless of _prevExp and does not update it.
            UpdatePlayerExp();

            _currentGoldCapacity = Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity;
            if( _prevGoldCapacity != _currentGoldCapacity ) {
                UpdateGoldMaxUI( _currentGoldCapacity );
            }
            _currentNectarCapacity = Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity;
            if( _prevNectarCapacity != _currentNectarCapacity ) {
                UpdateNectarMaxUI( _currentNectarCapacity );
            }
            _currentAetherCapacity = Main.instance.myPlayerDataManager.playerData.bgData.totalAetherCapacity;
            if( _prevAetherCapacity != _currentAetherCapacity ) {
                UpdateAetherMaxUI( _currentAetherCapacity );
            }
            int totalGold = Main.instance.myPlayerDataManager.playerData.bgData.totalGold;
            if( goldTween != null ) {
                // Writes the total directly into the first UILabel found on the tween or its
                // children, including inactive ones, so the number is right before any tween runs.
                // The tween must have such a label, or indexing the empty array throws.
                goldTween.GetComponentsInChildren<UILabel>(true)[0].text = totalGold.ToString();
            }
            // After OnEnable resets _prevGold to -1, this branch always runs, so the bar is
            // redrawn and the tween is pointed at the current total.
            if ( _prevGold != totalGold || _prevGoldCapacity != _currentGoldCapacity ) {
                _prevGold = totalGold;
                _prevGoldCapacity = _currentGoldCapacity;
                UpdateGoldBarUI( _prevGold, _prevGoldCapacity );
            }
            int totalNectar = Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
            if( nectarTween != null ) {
                nectarTween.GetComponentsInChildren<UILabel>(true)[0].text = totalNectar.ToString();
            }
            if ( _prevNectar != totalNectar || _prevNectarCapacity != _currentNectarCapacity ) {
                _prevNectar = totalNectar;
                _prevNectarCapacity = _currentNectarCapacity;
                UpdateNectarBarUI( _prevNectar, _prevNectarCapacity );
            }
            int totalAether = Main.instance.myPlayerDataManager.playerData.bgData.totalAether;
            if( aetherTween != null ) {
                aetherTween.GetComponentsInChildren<UILabel>(true)[0].text = totalAether.ToString();
            }
            if ( _prevAether != totalAether || _prevAetherCapacity != _currentAetherCapacity ) {
                _prevAether = totalAether;
                _prevAetherCapacity = _currentAetherCapacity;
                UpdateAetherBarUI( _prevAether, _prevAetherCapacity );
            }
            int totalGem = Main.instance.myPlayerDataManager.playerData.basicData.gem;
            if( _prevGem != totalGem ) {
                _prevGem = totalGem;
                UpdateGemUI( _prevGem );
            }

            if( Main.instance.buildController.myPlayerData != null ) { 
                UpdateTroopCapacityUI(Main.instance.myPlayerDataManager.playerData.troopData.totalTroopObjectHousingSpace, Main.instance.buildController.myPlayerData.bgData.totalTroopCapacity );
            }

            // The trophy count and league icon are refreshed only here, not in Update.
            trophyLabel.text = Main.instance.myPlayerDataManager.playerData.basicData.trophy.ToString();

            LeagueTable leagueTable;
            // The sprite name is built from the league field of the looked-up table: a league
            // value X gives "Leaguemark_X_small".
            leagueSprite.spriteName = "Leaguemark_" + Main.instance.myPlayerDataManager.playerData.basicData.GetMyLeagueTable(Main.instance.myPlayerDataManager.playerData.basicData.trophy, out leagueTable).league + "_small";
        }

        /// <summary>
        /// The loop starts at level+1 and advances while the table has that level. It steps back
        /// once the experience falls below a level's accumulated total, which leaves the highest
        /// level whose accumulateExp is at most the experience. For example, with level 3,
        /// accumulateExp 100 at level 4 and 250 at level 5, and 180 experience, the loop stops at
        /// 4. Level 4 is shown, with 80 toward that row's needExp. If the loop runs off the table,
        /// the second lookup fails and nothing is drawn.
        /// </summary>
        public void UpdatePlayerExp()
        {
            int realExp = Main.instance.myPlayerDataManager.playerData.basicData.exp;
            int nextLevel = Main.instance.myPlayerDataManager.playerData.basicData.level + 1;
            int playerExpNow = 0;
            int playerExpNeedExpNext = 0;
            // At max level, _playerExpTable holds a row from an earlier call; on a first call it
            // is still null, so the max-level row is loaded here.
            if( ( nextLevel - 1 ) >= BasicTable.instance.maxLevel ) {
                if( _playerExpTable == null ) {
                    BasicTable.instance.playerExpTables.TryGetValue( BasicTable.instance.maxLevel, out _playerExpTable );
                }
                // Both values are equal, so the bar is full and the percent works out to 100,
                // which shows "MAX".
                playerExpNow = _playerExpTable.accumulateExp;
                playerExpNeedExpNext = _playerExpTable.accumulateExp;
                nextLevel = BasicTable.instance.maxLevel;
                UpdatePlayerExpBarUI( playerExpNow, playerExpNeedExpNext );
                UpdatePlayerLevelUI( nextLevel );
                return;
            }
            for ( ; BasicTable.instance.playerExpTables.TryGetValue(nextLevel, out _playerExpTable); nextLevel++) {
                if( realExp < _playerExpTable.accumulateExp ) {
                    nextLevel--;
                    break;
                } else if( nextLevel == BasicTable.instance.maxLevel && 
                          realExp >= _playerExpTable.accumulateExp ) {
                    // Experience past the max level's total is capped, and the loop stops on that
                    // row, so the next branch shows it as full.
                    realExp = _playerExpTable.accumulateExp;
                    break;
                }
            }
            if( BasicTable.instance.playerExpTables.TryGetValue(nextLevel, out _playerExpTable) ) {
                // Any level at or beyond the maximum is drawn as a full bar and labelled with
                // maxLevel.
                if( nextLevel >= BasicTable.instance.maxLevel ) {
                    playerExpNow = _playerExpTable.accumulateExp;
                    playerExpNeedExpNext = _playerExpTable.accumulateExp;
                    nextLevel = BasicTable.instance.maxLevel;
                }else {
                    playerExpNow = realExp - _playerExpTable.accumulateExp;
                    playerExpNeedExpNext = _playerExpTable.needExp;
                }

                UpdatePlayerExpBarUI( playerExpNow, playerExpNeedExpNext );
                UpdatePlayerLevelUI( nextLevel );
            }
        }

        public virtual void UpdatePlayerLevelUI( int currentLevel )
        {
            if( _prevLevel != currentLevel ) {
                _prevLevel = currentLevel;
            }
            // The label is rewritten on every call, whether or not the level changed.
            playerLevel.text = currentLevel.ToString();
        }

        public virtual void UpdatePlayerExpUI( int currentPercent )
        {
            // Only exactly 100 shows "MAX". Integer division in UpdatePlayerExpBarUI turns 99.9%
            // into 99, so the label never reads MAX short of a full bar.
            if( currentPercent == 100 ) {
                playerExp.text = "MAX";
            }else {
                playerExp.text = currentPercent+"%";
            }
        }

        public virtual void UpdatePlayerExpBarUI( int realExp, int needExp )
        {
            // A negative amount leaves the label and bar untouched.
            if( realExp < 0 ) return;

            // For example, 80 of 150 gives an integer percent of 53, while the slider gets the
            // exact ratio 0.533.
            int diff = ( realExp * 100 ) / needExp;
            UpdatePlayerExpUI ( diff );
            playerExpBar.sliderValue = (float)realExp / (float)needExp;
        }

        public virtual void UpdateGoldUI( int totalGold )
        {
            goldTween.TweenTo( totalGold );
        }

        public virtual void UpdateGoldMaxUI( int totalGoldCapacity )
        {
            // The "#,0" format adds group separators and drops decimals; for example, 12000 shows
            // as 12,000 under a culture that uses commas.
            goldMax.text = "Max : " + totalGoldCapacity.ToString ("#,0");
        }

        public virtual void UpdateGoldBarUI( int totalGold, int totalGoldCapacity )
        {
            // A capacity of zero or less skips both the number tween and the bar, so the displayed
            // total keeps its earlier value.
            if( totalGoldCapacity <= 0f ) return;

            UpdateGoldUI( totalGold );
            goldBar.sliderValue = (float)totalGold / (float)totalGoldCapacity;
        }

        public virtual void UpdateNectarUI( int totalNectar )
        {
            nectarTween.TweenTo( totalNectar );
        }

        public virtual void UpdateNectarMaxUI( int totalNectarCapacity )
        {
            nectarMax.text = "Max : " + totalNectarCapacity.ToString ("#,0");
        }

        public virtual void UpdateNectarBarUI( int totalNectar, int totalNectarCapacity )
        {
            if( totalNectarCapacity <= 0f ) return;

            UpdateNectarUI( totalNectar );
            nectarBar.sliderValue = (float)totalNectar / (float)totalNectarCapacity;
        }

        public virtual void UpdateAetherUI( int totalAether )
        {
            // The aether widgets are optional and null-checked, unlike the gold and nectar
            // widgets, which must be assigned.
            if( aetherTween != null ) {
                aetherTween.TweenTo( totalAether );
            }

        }

        public virtual void UpdateAetherMaxUI( int totalAetherCapacity )
        {
            if( aetherMax != null ) {
                aetherMax.text = "Max : " + totalAetherCapacity.ToString ("#,0");
            }
        }

        public virtual void UpdateAetherBarUI( int totalAether, int totalAetherCapacity )
        {
            if( totalAetherCapacity <= 0f ) return;

            UpdateAetherUI( totalAether );
            if( aetherBar != null ) {
                aetherBar.sliderValue = (float)totalAether / (float)totalAetherCapacity;
            }
        }

        public virtual void UpdateGemUI( int totalGem )
        {
            if( gem == null ) return;
            // Zero and negative gem counts both display as "0".
            if( totalGem <= 0 ) {
                gem.text = "0";
            } else {
                gem.text = totalGem.ToString ("#,0");
            }
        }

        public virtual void UpdateTroopCapacityUI(int totalTroopObjectHousingSpace, int totalTroopCapacity)
        {
            // Redraws only when either value differs from the last one drawn.
            if (_lastTotalTroopObjectHousingSpace != totalTroopObjectHousingSpace ||
                _lastTotalTroopCapacity != totalTroopCapacity) {

                totalTroopCapacityLabel.text = string.Format("{0} / {1}", totalTroopObjectHousingSpace, totalTroopCapacity);

                // Only an exact match turns the label red; housing above capacity shows in white.
                if (totalTroopObjectHousingSpace == totalTroopCapacity) {
                    totalTroopCapacityLabel.color = Color.red;
                }else {
                    totalTroopCapacityLabel.color = Color.white;
                }

                _lastTotalTroopObjectHousingSpace = totalTroopObjectHousingSpace;
                _lastTotalTroopCapacity = totalTroopCapacity;
            }
        }
    }
}
