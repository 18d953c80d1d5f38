/*
 * Shows, for one evolution target hero type, how many of each required emblem the player holds
 * against how many are needed. Init looks up the target's combine table and walks its material
 * emblem list. For each entry it records where that emblem type is obtained and passes the held
 * and required counts to SetLabel. SetLabel writes the matching label and glow object. The five
 * Show methods later read the recorded obtain-place text to fill a tooltip, so they show an empty
 * tooltip for a type that no Init call has recorded.
 */
using UnityEngine;
using System.Collections.Generic;

using Player;
using Player.Hero;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using LocalizationSystem;

namespace RenriVo.GUI
{
	public class HeroEvolutionEmblemInfo : MonoBehaviour 
	{
        public UILabel emblemAdventureLabel;
        public UILabel emblemFireLabel;
        public UILabel emblemGloryLabel;
        public UILabel emblemGreedLabel;
        public UILabel emblemWisdomLabel;


        public GameObject shinningLightAdventureGo;
        public GameObject shinningLightFireGo;
        public GameObject shinningLightGloryGo;
        public GameObject shinningLightGreedGo;
        public GameObject shinningLightWisdomGo;
        private bool _isLocked = false;
        /// <summary>
        /// Maps an emblem type to its obtain-place text. It is filled by Init and is not cleared
        /// between calls, so the first text recorded for a type stays.
        /// </summary>
        Dictionary<EmblemTable.EmblemType, string> getPlaceDic = new Dictionary<EmblemTable.EmblemType, string>();

        /// <summary>
        /// A null or empty type, or an unknown combine table, returns before any label changes.
        /// Labels for emblem types not in the material list keep their earlier text and glow state.
        /// </summary>
        public void Init(string evolveHeroType)
        {
            if (string.IsNullOrEmpty(evolveHeroType))
            {
                return;
            }

            HeroCombineTable combineTable = HeroTable.instance.GetHeroCombineTable(evolveHeroType);
            if (combineTable == null)
            {
                return;
            }

            int currentCnt = 0;
            int requiredCnt = 0;
            PlayerData playerData = Main.instance.myPlayerDataManager.playerData;

            EmblemTable emblemTable = null;
            // materialEmblemTypeList and materialEmblemCountList are read in parallel by index, so
            // entry i of the count list is the requirement for emblem i.
            for (int i = 0; i < combineTable.materialEmblemTypeList.Count; i++)
            {
                emblemTable = HeroTable.instance.GetEmblemTable(combineTable.materialEmblemTypeList[i]);

                if (!getPlaceDic.ContainsKey(emblemTable.type))
                {
                    getPlaceDic.Add(emblemTable.type, emblemTable.getPlaceName);
                }
                
                // The held count is read from the current player's inventory by emblem id, while
                // the labels are chosen by emblem type.
                currentCnt = playerData.inventoryData.GetEmblemCount(emblemTable.id);
                requiredCnt = combineTable.materialEmblemCountList[i];

                SetLabel(emblemTable.type, currentCnt, requiredCnt);
            }
        }

        /// <summary>
        /// Formats "held/required" and turns on the type's glow object only when held is at least
        /// required. For example, 3 held of 5 needed gives "[FF0000]3/5[-]" with the glow off, and
        /// 5 of 5 gives "5/5" with the glow on.
        /// </summary>
        void SetLabel(EmblemTable.EmblemType type, int currentCnt, int requiredCnt)
        {
            string format = "{0}/{1}";
            if (requiredCnt > currentCnt)
            {
                // Colour markup around the text shows a shortfall in red. The "[-]" tag ends the
                // colour.
                format = "[FF0000]{0}/{1}[-]";
            }

            // Each of the five types has its own label and glow object. A type outside these cases
            // changes nothing.
            switch (type)
            {
                case EmblemTable.EmblemType.EMBLEM_GLORY:
                    emblemGloryLabel.text = string.Format(format, currentCnt, requiredCnt);
                    if (currentCnt >= requiredCnt)
                    {
                        shinningLightGloryGo.SetActive(true);
                    }
                    else
                    {
                        shinningLightGloryGo.SetActive(false);
                    }
                    break;
                case EmblemTable.EmblemType.EMBLEM_FIRE:
                    emblemFireLabel.text = string.Format(format, currentCnt, requiredCnt);
                    if (currentCnt >= requiredCnt)
                    {
                        shinningLightFireGo.SetActive(true);
                    }
                    else
                    {
                        shinningLightFireGo.SetActive(false);
                    }
                    break;
                case EmblemTable.EmblemType.EMBLEM_WISDOM:
                    emblemWisdomLabel.text = string.Format(format, currentCnt, requiredCnt);
                    if (currentCnt >= requiredCnt)
                    {
                        shinningLightWisdomGo.SetActive(true);
                    }
                    else
                    {
                        shinningLightWisdomGo.SetActive(false);
                    }
                    break;
                case EmblemTable.EmblemType.EMBLEM_GREED:
                    emblemGreedLabel.text = string.Format(format, currentCnt, requiredCnt);
                    if (currentCnt >= requiredCnt)
                    {
                        shinningLightGreedGo.SetActive(true);
                    }
                    else
                    {
                        shinningLightGreedGo.SetActive(false);
                    }
                    break;
                case EmblemTable.EmblemType.EMBLEM_ADVENTURE:
                    emblemAdventureLabel.text = string.Format(format, currentCnt, requiredCnt);
                    if (currentCnt >= requiredCnt)
                    {
                        shinningLightAdventureGo.SetActive(true);
                    }
                    else
                    {
                        shinningLightAdventureGo.SetActive(false);
                    }
                    break;
            }
        }

        #region button event

        #region emblem

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void ShowEmblemAdventure()
        {
            // Falls back to an empty string when Init has not recorded this type, so the tooltip
            // still opens.
            string getPlace = string.Empty;
            if (getPlaceDic.ContainsKey(EmblemTable.EmblemType.EMBLEM_ADVENTURE))
            {
                getPlace = getPlaceDic[EmblemTable.EmblemType.EMBLEM_ADVENTURE];
            }
            Tooltip.ShowTooltip(string.Format("{0}", getPlace), Tooltip.TooltipPivot.TOP_LEFT);
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void ShowEmblemFire()
        {
            // Same lookup as above, for the fire emblem.
            string getPlace = string.Empty;
            if (getPlaceDic.ContainsKey(EmblemTable.EmblemType.EMBLEM_FIRE))
            {
                getPlace = getPlaceDic[EmblemTable.EmblemType.EMBLEM_FIRE];
            }
            Tooltip.ShowTooltip(string.Format("{0}", getPlace), Tooltip.TooltipPivot.TOP_LEFT);
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void ShowEmblemGlory()
        {
            // Same lookup, for the glory emblem.
            string getPlace = string.Empty;
            if (getPlaceDic.ContainsKey(EmblemTable.EmblemType.EMBLEM_GLORY))
            {
                getPlace = getPlaceDic[EmblemTable.EmblemType.EMBLEM_GLORY];
            }
            Tooltip.ShowTooltip(string.Format("{0}", getPlace), Tooltip.TooltipPivot.TOP_LEFT);
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void ShowEmblemGreed()
        {
            // Same lookup, for the greed emblem.
            string getPlace = string.Empty;
            if (getPlaceDic.ContainsKey(EmblemTable.EmblemType.EMBLEM_GREED))
            {
                getPlace = getPlaceDic[EmblemTable.EmblemType.EMBLEM_GREED];
            }
            Tooltip.ShowTooltip(string.Format("{0}", getPlace), Tooltip.TooltipPivot.TOP_LEFT);
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void ShowEmblemWisdom()
        {
            // Same lookup, for the wisdom emblem.
            string getPlace = string.Empty;
            if (getPlaceDic.ContainsKey(EmblemTable.EmblemType.EMBLEM_WISDOM))
            {
                getPlace = getPlaceDic[EmblemTable.EmblemType.EMBLEM_WISDOM];
            }
            Tooltip.ShowTooltip(string.Format("{0}", getPlace), Tooltip.TooltipPivot.TOP_LEFT);
        }

        #endregion

        #endregion
	}

}
