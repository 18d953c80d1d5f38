/*
 * Laboratory building component that drives the research progress bar, the lab's light sprite and
 * its cloud animator. Init finds both visuals under the resource object. If an upgrade is running
 * it stops the animation; otherwise it calls Research to restore a bar for any research in
 * progress. Research picks whether troop or multi-search research is shown, and
 * CreateResearchingProgressBar replaces any existing research bar with one of that type and turns
 * the visuals on. FinishResearchNow and StopResearch remove the bars and turn the visuals off. The
 * information UI shows a research icon only when the lab is idle, not stopped and researchable.
 */
using UnityEngine;
using Player.Common;
using Player.Common.Interface;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;
using RenriVo.AssistantSystem.J;
using LocalizationSystem;
using Player.Bg.Interface;

namespace Player.Bg
{
    public sealed class CompBgLaboratory : CompBgBuilding, ICompBgResearchable
    {
        private BgLaboratory _bgLaboratory;
        private JSprite _laboratoryLightSprite;
        private Animator _cloudAnimator;
        
        public CompBgLaboratory()
        {
            
        }
        
        public override void Init( BgObject bgObject ){
            _bgLaboratory = bgObject as BgLaboratory;
            
            base.Init( bgObject );

            // The child is looked up by the resource name plus the _Prefab suffix. If it is
            // missing, the light sprite stays null and PlayLaboratoryAnimation repeats the lookup
            // later.
            Transform tempTr = resourceGo.transform.FindChild(_bgResourceTable.resourceName + "_Prefab");
            if( tempTr != null )
            {
                _laboratoryLightSprite = tempTr.GetComponentInChildren<JSprite>();
            }

            // The first Animator found anywhere under the resource object is taken as the cloud
            // animator.
            _cloudAnimator = resourceGo.transform.GetComponentInChildren<Animator>();
            
            // An upgrade in progress takes precedence: the visuals are switched off and no
            // research bar is restored.
            if (_bgLaboratory.isBeingUpgraded)
            {
                AnimationStop();
            }
            else
            {
                // Research decides from the live state of the two research objects, so this
                // restores a bar for research already running when the component is built; if
                // nothing is researching, no bar is created.
                Research(ResearchType.NONE);            
            }
        }
        
        public void RefreshAnimation()
        {
            // Guards calls that arrive before Init or after OnDestroy has cleared the reference.
            if (_bgLaboratory == null)
            {
                return;
            }
            // The visuals play only while researching and not being upgraded, so an upgrade
            // switches them off even during research.
            if (!_bgLaboratory.isBeingUpgraded && _bgLaboratory.isResearching)
            {
                PlayLaboratoryAnimation(true);
            }
            else
            {
                AnimationStop();
            }
        }

        #region Informable
        
        protected override bool UpdateInformationUi()
        {
            if (!base.UpdateInformationUi())
            {
                return false;
            }

            // The icon appears only when the lab is not researching, not stopped and researchable;
            // every other combination resets infoUiType to NONE.
            if ( !_bgLaboratory.isResearching && !_bgLaboratory.isStoped )
            {
                if ( _bgLaboratory.isResearchable )
                {
                    infoUiType = InfoUiType.INFORMATION_ICON;
                }
                else
                {
                    infoUiType = InfoUiType.NONE;
                }
            }
            else
            {
                infoUiType = InfoUiType.NONE;
            }
            
            return true;
        }
        
        
        public override bool ActivateInformationUi()
        {
            if (!base.ActivateInformationUi())
            {
                return false;
            }
            
            if (infoUiType == InfoUiType.INFORMATION_ICON)
            {
                // The icon is created and labelled once; later calls only move it to the
                // touch-button position.
                if (_informationIcon == null)
                {
                    _informationIcon = NguiController.instance.GetInfomationIcon(_bgLaboratory.id);
                    _informationIcon.SetInformation(LocalizationTable.instance.GetString(LocalizationType.Touchaction_LaboratoryResearch));
                    _informationIcon.Activate(true);
                }
                NguiController.instance.TransformWorldToNGUI(_informationIcon.transform, touchActionButtonPos);

                // Returns false once the icon is shown, as on base failure; returns true only when
                // no icon applies.
                return false;
            }
            
            return true;
        }
        #endregion
        

        public void Research( ResearchType researchType )
        {
            BgResearchableTroopObject bgResearchableTroopObject = _bgLaboratory.bgResearchableTroopObject;
            BgResearchableMultiSearchObject bgResearchableMultiSearchObject = _bgLaboratory.bgResearchableMultiSearchObject;
            
            // With both researches running, the one finishing sooner is shown. For example, troop
            // with 30 minutes left and multi-search with 10 shows MULTISEARCH. On a tie TROOP
            // wins, because the comparison is strict.
            if( bgResearchableTroopObject.isResearching && bgResearchableMultiSearchObject.isResearching )
            {
                if( bgResearchableMultiSearchObject.remainingResearchTimeMin < bgResearchableTroopObject.remainingResearchTimeMin )
                {
                    CreateResearchingProgressBar(ResearchType.MULTISEARCH);
                }
                else
                {
                    CreateResearchingProgressBar(ResearchType.TROOP);
                }
            }
            else if( bgResearchableTroopObject.isResearching )
            {
                CreateResearchingProgressBar(ResearchType.TROOP);
            }
            else if( bgResearchableMultiSearchObject.isResearching )
            {
                // Reached only when multi-search runs alone. With neither running, no bar is
                // created and the visuals are left as they are.
                CreateResearchingProgressBar(ResearchType.MULTISEARCH);
            }
        }
        
        public UIProgressInfo CreateResearchingProgressBar(ResearchType researchType)
        {
            // Both research bar kinds are removed first, so at most one research bar per building
            // remains whichever type is requested.
            NguiController.instance.RemoveProgressBar( UIProgressInfo.ProgressType.RESEARCH_TROOP, _bgObject.id );
            NguiController.instance.RemoveProgressBar( UIProgressInfo.ProgressType.RESEARCH_MULTISEARCH, _bgObject.id );

            UIProgressInfo uiProgressInfo = null;
            // For a type other than TROOP or MULTISEARCH the switch matches nothing, so the bar is
            // requested with ProgressType.NONE and an empty image name.
            string imageName = string.Empty;
            UIProgressInfo.ProgressType progressType = UIProgressInfo.ProgressType.NONE;

            switch( researchType )
            {
                case ResearchType.TROOP:
                    BgResearchableTroopObject bgResearchableTroopObject = _bgLaboratory.bgResearchableTroopObject;
                    
                    progressType = UIProgressInfo.ProgressType.RESEARCH_TROOP;
                    
                    // The image shows whichever of the main and sub slots ends sooner, and a slot
                    // at 0 counts as idle. Main 5 with sub 0 shows main; main 8 with sub 3 shows
                    // sub. With both equal and nonzero, neither test passes and imageName stays
                    // empty.
                    if( bgResearchableTroopObject.mainRemainingResearchTime > 0 )
                    {
                        if( bgResearchableTroopObject.subRemainingResearchTime == 0 || bgResearchableTroopObject.mainRemainingResearchTime < bgResearchableTroopObject.subRemainingResearchTime )
                        {
                            imageName = bgResearchableTroopObject.GetResearchingItemImage( bgResearchableTroopObject.mainResearchingItemType );
                        }
                    }
                    
                    if( bgResearchableTroopObject.subRemainingResearchTime > 0 )
                    {
                        if( bgResearchableTroopObject.mainRemainingResearchTime == 0 || bgResearchableTroopObject.subRemainingResearchTime < bgResearchableTroopObject.mainRemainingResearchTime )
                        {
                            imageName = bgResearchableTroopObject.GetResearchingItemImage( bgResearchableTroopObject.subResearchingItemType );
                        }
                    }
                    break;
                    
                case ResearchType.MULTISEARCH:
                    BgResearchableMultiSearchObject bgResearchableMultiSearchObject = _bgLaboratory.bgResearchableMultiSearchObject;
                    
                    progressType = UIProgressInfo.ProgressType.RESEARCH_MULTISEARCH;
                    
                    // Same soonest-slot rule as for troop research, applied to the multi-search
                    // object.
                    if( bgResearchableMultiSearchObject.mainRemainingResearchTime > 0 )
                    {
                        if( bgResearchableMultiSearchObject.subRemainingResearchTime == 0 || bgResearchableMultiSearchObject.mainRemainingResearchTime < bgResearchableMultiSearchObject.subRemainingResearchTime )
                        {
                            imageName = bgResearchableMultiSearchObject.GetResearchingItemImage( bgResearchableMultiSearchObject.mainResearchingItemType );
                        }
                    }
                    
                    if( bgResearchableMultiSearchObject.subRemainingResearchTime > 0 )
                    {
                        if( bgResearchableMultiSearchObject.mainRemainingResearchTime == 0 || bgResearchableMultiSearchObject.subRemainingResearchTime < bgResearchableMultiSearchObject.mainRemainingResearchTime )
                        {
                            imageName = bgResearchableMultiSearchObject.GetResearchingItemImage( bgResearchableMultiSearchObject.subResearchingItemType );
                        }
                    }
                    break;
            }
            uiProgressInfo = NguiController.instance.CreateUIProgressBar( progressType, _bgObject, imageName);
            
            // When this building is destructible and its HP ratio is not exactly 1, the bar is
            // hidden; at 0.6 HP, for example, it is hidden. The comparison is exact, so any damage
            // hides it.
            if (uiProgressInfo != null && _bgObject is IDestructible && (_bgObject as IDestructible).progressHP != 1)
            {
                uiProgressInfo.Hide(true);
            }

            // The visuals are switched on whenever this method runs, even if the bar creation
            // returned null.
            PlayLaboratoryAnimation(true);
            
            return uiProgressInfo;
        }
        
        public void FinishResearchNow( ResearchType researchType )
        {
            // The finish call goes to the window only when its GameObject is active, so a closed
            // window is not updated.
            LaboratoryWindow laboratoryWindow = WindowManager.instance.GetWindow<LaboratoryWindow>();
            NguiController.instance.RemoveProgressBar( UIProgressInfo.ProgressType.RESEARCH_TROOP, _bgObject.id );
            NguiController.instance.RemoveProgressBar( UIProgressInfo.ProgressType.RESEARCH_MULTISEARCH, _bgObject.id );

            switch( researchType )
            {
                case ResearchType.TROOP:
                    
                    if(laboratoryWindow.gameObject.activeSelf)
                    {
                        laboratoryWindow.FinishTroopResearch();
                    }
                    break;
                case ResearchType.MULTISEARCH:
                    
                    if(laboratoryWindow.gameObject.activeSelf)
                    {
                        laboratoryWindow.FinishMultiSearchResearch();
                    }
                    break;
            }
            
            // The visuals are turned off first. If a research is still reported running, Research
            // then recreates its bar, which turns them back on.
            PlayLaboratoryAnimation(false);
            Research(ResearchType.NONE);
        }
        
        public void StopResearch()
        {
            // Removes both bar kinds and switches the visuals off without re-checking research
            // state, unlike FinishResearchNow.
            NguiController.instance.RemoveProgressBar( UIProgressInfo.ProgressType.RESEARCH_TROOP, _bgObject.id );                
            NguiController.instance.RemoveProgressBar( UIProgressInfo.ProgressType.RESEARCH_MULTISEARCH, _bgObject.id );
            
            PlayLaboratoryAnimation(false);
        }
        
        protected override void AnimationStart()
        {
            base.AnimationStart();
            
            PlayLaboratoryAnimation(true);
        }
        
        protected override void AnimationStop()
        {
            base.AnimationStop();
            
            PlayLaboratoryAnimation(false);
        }
        
        private void PlayLaboratoryAnimation(bool play)
        {
            // The lookups from Init are repeated when either reference is missing, which covers a
            // resource object that was absent or incomplete at Init. Both are searched again even
            // if only one is null.
            if( _laboratoryLightSprite == null || _cloudAnimator == null )
            {
                if( resourceGo != null )
                {
                    Transform tempTr = resourceGo.transform.FindChild(_bgResourceTable.resourceName + "_Prefab");
                    if( tempTr != null )
                    {
                        _laboratoryLightSprite = tempTr.GetComponentInChildren<JSprite>();

                    }

                    _cloudAnimator = resourceGo.transform.GetComponentInChildren<Animator>();
                }
            }
            
            if(play)
            {
                if( _laboratoryLightSprite != null )
                {
                    // The same on and off ids serve both as the sprite name and as the animator
                    // trigger.
                    _laboratoryLightSprite.SetSprite("on");
                }
                if( _cloudAnimator != null )
                {
                    _cloudAnimator.SetTrigger("on");
                }
            }
            else
            {
                if( _laboratoryLightSprite != null )
                {
                    _laboratoryLightSprite.SetSprite("off");
                }
                if( _cloudAnimator != null )
                {
                    _cloudAnimator.SetTrigger("off");
                }
            }
        }

        protected override void OnDestroy()
        {
            // Clearing _bgLaboratory makes later RefreshAnimation calls return early.
            _bgLaboratory = null;
            _laboratoryLightSprite = null;
            _cloudAnimator = null;
            
            base.OnDestroy();
        }
        
    }
}
