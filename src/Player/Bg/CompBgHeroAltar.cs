/*
 * Hero altar component with two jobs. In build mode, Arrange attaches a single effect prefab at
 * the building's centre. The informable overrides show a summon icon while the player still has
 * summons left. UpdateInformationUi decides infoUiType, and ActivateInformationUi then creates and
 * positions the icon when that type is the information icon. OnDestroy destroys the effect before
 * the base teardown.
 */
using UnityEngine;
using RenriVo.Controller;
using RenriVo.GUI;
using RenriVo.Manager;
using LocalizationSystem;

namespace Player.Bg
{
    public sealed class CompBgHeroAltar : CompBgHero
    {
        private BgHeroAltar _bgHeroAltar;
        private GameObject _goEffect;

        public CompBgHeroAltar()
        {

        }
        
        public override void Init( BgObject bgObject ){
            // The typed reference is stored before base.Init, so it is already set if base setup
            // calls back into the overrides below.
            _bgHeroAltar = bgObject as BgHeroAltar;
            base.Init( bgObject );
        }
        
        public override void Arrange(){
            base.Arrange();

            if (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.BUILD)
            {
                // The null check keeps repeated Arrange calls from spawning a second effect. An
                // empty or null effect path skips the effect entirely.
                if (_goEffect == null && !string.IsNullOrEmpty(_bgResourceTable.effectPrefabFullPath))
                {
                    _goEffect = GameObject.Instantiate( ResourceManager.instance.LoadResource<GameObject>( _bgResourceTable.effectPrefabFullPath ) ) as GameObject;

                    if ( _goEffect != null ){
                        // Parenting the effect to this transform makes it follow the building and
                        // be destroyed along with its GameObject.
                        _goEffect.transform.parent = transform;
                        _goEffect.transform.position = centerPoint;
                    }
                    else{
                        Debug.Log("Effect resource for hero altar error!!!");
                    }
                }
            }
        }
        
        #region Informable

        protected override bool UpdateInformationUi()
        {
            if (!base.UpdateInformationUi())
            {
                return false;
            }

            // Only a positive remaining summon count switches infoUiType to the icon; otherwise it
            // keeps whatever value the base set.
            if (_bgHeroAltar.bgData.playerData.heroData.remainingSummonCount > 0)
            {
                infoUiType = InfoUiType.INFORMATION_ICON;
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
                // The icon is fetched, labelled and activated once per reference; later calls only
                // move it to the touch-button position.
                if (_informationIcon == null)
                {
                    _informationIcon = NguiController.instance.GetInfomationIcon(_bgHeroAltar.id);
                    _informationIcon.SetInformation(LocalizationTable.instance.GetString(LocalizationType.Touchaction_Summon));
                    _informationIcon.Activate(true);
                }
                NguiController.instance.TransformWorldToNGUI(_informationIcon.transform, touchActionButtonPos);

                // Returns false once the icon is shown, the same value as when the base call
                // fails; true is returned only when no icon applies.
                return false;
            }

            return true;
        }

        protected override void DeactivateInformationUi()
        {
            base.DeactivateInformationUi();
        }
        #endregion

        protected override void OnDestroy()
        {
            _bgHeroAltar = null;

            if (_goEffect != null)
            {
                // The effect is destroyed explicitly and the field cleared before base teardown.
                GameObject.Destroy( _goEffect );
                _goEffect = null;
            }

            base.OnDestroy();
        }

    }
}
