/*
 * Lists the heroes passed in, ordered by term end timestamp, with one row per hero built from a
 * prefab under an NGUI grid. Init reads an InitArgument and replaces rows left from an earlier
 * showing. It then sorts the heroes, creates and initialises the rows, repositions the grid and
 * resets the scroll panel. Closing through the confirm or close button dequeues the popup and then
 * runs the optional callback.
 */
using System.Collections.Generic;
using UnityEngine;
using RenriVo.Base;
using Player.Hero;
using RenriVo.GUI.Components; 
using RenriVo.GUI.BaseSystem;

namespace RenriVo.GUI.Popup
{
    [Beebyte.Obfuscator.Skip]
    public class GetTermGrowthHeroPopup : BaseSystem.BasePopup
    {
        public const long DAY = (long)(1000 * 60 * 60 * 24);
        public GameObject getTermGrowthHeroComponentPrefab;
        public UIGrid heroListGrid;
        List<HeroObject> _getHeroList;
        private System.Action _callback;

        private InitArgument _initArg = default(InitArgument);

        public override void Init(object initArg)
        {
            // A non-InitArgument argument keeps the previously stored _initArg. On a first call
            // that is the default with a null heroList, so heroList must be supplied.
            if (initArg is InitArgument)
            {
                _initArg = (InitArgument)initArg;
            }

            if (heroListGrid.transform.childCount > 0)
            {
                RenriVoUtility.DeleteChildObject(heroListGrid.gameObject, true); 
            }
            _getHeroList = _initArg.heroList;
            _callback = _initArg.callback;
            
            if (_getHeroList.Count > 0)
            {
                // Sorts the caller's list in place, earliest term_end_ts first; for example, 300,
                // 100, 200 become 100, 200, 300.
                _getHeroList.Sort(delegate(HeroObject cmp1, HeroObject cmp2)
                {
                    return cmp1.term_end_ts.CompareTo(cmp2.term_end_ts);
                });
            }
            
            for (int i = 0; i < _getHeroList.Count; ++i)
            {
                GameObject ins = Instantiate(getTermGrowthHeroComponentPrefab) as GameObject;
                GetTermGrowthHeroPopupListComponent getTermGrowthHero = ins.GetComponent<GetTermGrowthHeroPopupListComponent>();
                // Local position and scale are reset after parenting, so every row starts at the
                // grid origin with unit scale until the grid repositions them.
                getTermGrowthHero.transform.parent = heroListGrid.transform;
                getTermGrowthHero.transform.localPosition = Vector3.zero;
                getTermGrowthHero.transform.localScale = Vector3.one;
                getTermGrowthHero.Init(_getHeroList[i]);
            }
            heroListGrid.repositionNow = true;
            // The grid's parent must carry a UIDraggablePanel. A drag amount of 0,0 scrolls it
            // back to the start.
            heroListGrid.transform.parent.GetComponent<UIDraggablePanel>().SetDragAmount(0,0,false);
        }

        public override void Close()
        {
            base.Close();
        }

        /// <summary>
        /// Empty, so the back button leaves this popup open; only the confirm and close buttons end
        /// it.
        /// </summary>
        public override void BackButton()
        {
            
        }

        /// <summary>
        /// NGUI event
        /// </summary>
        [Beebyte.Obfuscator.SkipRename]
        private void OnClickConfirmButton()
        {
            OnClickCloseButton();
        }

        /// <summary>
        /// NGUI event
        /// </summary>
        [Beebyte.Obfuscator.SkipRename]
        private void OnClickCloseButton()
        {
            // Dequeues before running the callback, so the callback runs after this popup has been
            // removed.
            PopupManager.instance.Dequeue();
            
            if (_callback != null)
            {
                _callback();
            }
        }

        public struct InitArgument
        {
            public List<HeroObject> heroList;
            public System.Action callback;
        }
    }
}
