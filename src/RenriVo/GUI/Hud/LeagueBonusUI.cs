/*
 * Fills a league bonus panel from the player's current league table and slides it open or shut. On
 * Start it takes the TweenPosition on the same object, then copies up to two bonus entries per
 * star tier into the matching labels and resource icons. A click plays the tween forward or
 * backward depending on isPlay. FinishLeagueBonusButton then flips isPlay and swaps the button
 * sprite, so the two methods together alternate between opening and closing the panel.
 */
using Beebyte.Obfuscator;
using RenriVo.Controller;
using Player.Social;
using System.Collections.Generic;
using UnityEngine;

namespace RenriVo.GUI.Hud
{
    public class LeagueBonusUI : MonoBehaviour
    {
        /// <summary>
        /// One on-screen bonus slot: the label shows the bonus count and the sprite shows its
        /// resource icon. Each inspector list must have an entry for every index the league table
        /// fills, which is at most index 1, or the indexing in InitUI throws.
        /// </summary>
        [System.Serializable]
        public class StarBonusInfo
        {
            [SerializeField]
            public UILabel starBonus_ResourceLabel;
            [SerializeField]
            public UISprite starBonus_ResourceSprite;
        }

        public List<StarBonusInfo> star1BonusList;
        public List<StarBonusInfo> star2BonusList;
        public List<StarBonusInfo> star3BonusList;

        public UISprite leagueBonusButtonSprite;

        /// <summary>
        /// Stays null when the object has no TweenPosition; clicks then do nothing.
        /// </summary>
        private TweenPosition tp;
        private LeagueTable _leagueTable;

        /// <summary>
        /// When true, the next click plays the tween forward; when false, it plays it backward.
        /// </summary>
        private bool isPlay = true;

        protected virtual void Start()
        {
            tp = GetComponent<TweenPosition>();
            InitUI();
        }

        protected virtual void InitUI()
        {
            // If no player data exists yet, the slots keep their authored contents, since InitUI
            // is only reached from Start.
            if (Main.instance.myPlayerDataManager.playerData == null) return;
            _leagueTable = Main.instance.myPlayerDataManager.playerData.basicData.GetMyLeagueTable();

            // Each tier shows at most two entries, and table entries past index 1 are ignored. A
            // tier with an empty table list leaves both of its slots untouched.
            if( 0 < _leagueTable.star1BonusList.Count )
            {
                star1BonusList[0].starBonus_ResourceLabel.text = _leagueTable.star1BonusList[0].count.ToString();
                SetResourceSprite( _leagueTable.star1BonusList[0].leagueBonusType, star1BonusList [0].starBonus_ResourceSprite );
            }

            if( 1 < _leagueTable.star1BonusList.Count )
            {
                star1BonusList[1].starBonus_ResourceLabel.text = _leagueTable.star1BonusList[1].count.ToString();
                SetResourceSprite( _leagueTable.star1BonusList[1].leagueBonusType, star1BonusList [1].starBonus_ResourceSprite );
            }

            if( 0 < _leagueTable.star2BonusList.Count )
            {
                star2BonusList[0].starBonus_ResourceLabel.text = _leagueTable.star2BonusList[0].count.ToString();
                SetResourceSprite( _leagueTable.star2BonusList[0].leagueBonusType, star2BonusList [0].starBonus_ResourceSprite );
            }

            if( 1 < _leagueTable.star2BonusList.Count )
            {
                star2BonusList[1].starBonus_ResourceLabel.text = _leagueTable.star2BonusList[1].count.ToString();
                SetResourceSprite( _leagueTable.star2BonusList[1].leagueBonusType, star2BonusList [1].starBonus_ResourceSprite );
            }

            if( 0 < _leagueTable.star3BonusList.Count )
            {
                star3BonusList[0].starBonus_ResourceLabel.text = _leagueTable.star3BonusList[0].count.ToString();
                SetResourceSprite( _leagueTable.star3BonusList[0].leagueBonusType, star3BonusList [0].starBonus_ResourceSprite );
            }

            if( 1 < _leagueTable.star3BonusList.Count )
            {
                star3BonusList[1].starBonus_ResourceLabel.text = _leagueTable.star3BonusList[1].count.ToString();
                SetResourceSprite( _leagueTable.star3BonusList[1].leagueBonusType, star3BonusList [1].starBonus_ResourceSprite );
            }
        }

        /// <summary>
        /// NONE hides the sprite's GameObject. The three resource types only change the sprite name
        /// and do not reactivate a hidden object. Any other value leaves the sprite as it is.
        /// </summary>
        private void SetResourceSprite( LeagueTable.LeagueBonusType bonusType, UISprite sprite )
        {
            switch( bonusType )
            {
            case LeagueTable.LeagueBonusType.NONE:
                sprite.gameObject.SetActive( false );
                break;
            case LeagueTable.LeagueBonusType.GOLD:
                sprite.spriteName = "CommonIcon_Resource_Gold";
                break;
            case LeagueTable.LeagueBonusType.NECTAR:
                sprite.spriteName = "CommonIcon_Resource_Nectar";
                break;
            case LeagueTable.LeagueBonusType.AETHER:
                sprite.spriteName = "CommonIcon_Resource_Aether";
                break;
            default:
                break;
            }
        }

        [SkipRename]
        private void OnClickLeagueBonusButton()
        {
            // The direction comes from isPlay, which changes only in FinishLeagueBonusButton, so
            // clicking twice before it runs replays the same direction.
            if( tp != null )
            {
                if( isPlay )
                {
                    tp.Play( true );
                }
                else
                {
                    tp.Play( false );
                }
            }
        }

        [SkipRename]
        private void FinishLeagueBonusButton()
        {
            // The flip happens here rather than on click, so the direction and the button sprite
            // change together.
            isPlay = !isPlay;
            if( isPlay )
            {
                leagueBonusButtonSprite.spriteName = "CommonButton_Socialtab02";
            }
            else
            {
                leagueBonusButtonSprite.spriteName = "CommonButton_Socialtab";
            }
        }
    }
}
