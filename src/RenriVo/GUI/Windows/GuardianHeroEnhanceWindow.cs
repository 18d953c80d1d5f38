using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using Player.Hero;

namespace RenriVo.GUI.Windows
{
    /// <summary>
    /// Enhancement window for one guild guardian hero, opened from GuardianHeroManageWindow. It only
    /// takes the guardian it targets: no file names the payload of
    /// NetworkManager.RequestGuildTownGuardianLvUpByHero, so no enhancement request is sent from here.
    /// </summary>
    public class GuardianHeroEnhanceWindow : BaseWindow
    {
        public struct InitArguments
        {
            public string targetGuardianObjectId;
        }

        private GuardianHeroObject _targetGuardianHeroObject = null;

        public override void Init(object windowInitArg)
        {
            base.Init(windowInitArg);

            if (!(windowInitArg is InitArguments))
                return;

            InitArguments initArgs = (InitArguments)windowInitArg;
            _targetGuardianHeroObject = Main.instance.myPlayerDataManager.playerData.heroData.GetGuardianHeroObjectById(initArgs.targetGuardianObjectId);
        }
    }
}
