/*
 * Shows a tomb with one of four random stone sprites. When touched in build mode it plays a sound,
 * removes every tomb through the building data and logs the reward through NetworkManager. Sell
 * requests go to a sellable helper created in Init.
 */
using System;
using UnityEngine;
using Player.Bg;
using Player.Bg.Interface;

public sealed class CompBgTomb :
    CompBgTileObject
    ,ICompBgSellable
{
    private BgTomb _bgTomb;
    private CompBgSellableObject _compBgSellableObject;

    public override void Init(BgObject bgObject)
    {
        _bgTomb = bgObject as BgTomb;
        base.Init(bgObject);

        _compBgSellableObject = new CompBgSellableObject(bgObject);

        // Touching the tomb runs Reward.
        OnTouchAction = Reward;

        // 묘비는 랜덤하게 구성을 보여주기 위해 0 ~ 3까지 랜덤하게 돌을 보여준다.
        int briefcaseSpriteID = UnityEngine.Random.Range(0, 4);
        resourceGo.GetComponentInChildren<JSprite>().SetSprite(briefcaseSpriteID.ToString());
    }

    public void Reward()
    {
        // A touch in any other mode does nothing.
        if(Main.instance.gameMode == Main.GameModeType.BUILD)
        {
            if(Settings.instance.sound && AudioController.IsValidAudioID("BgUpgrade"))
            {
                AudioController.Play("BgUpgrade");
            }
            _bgTomb.bgData.DeleteAllTombs();
            NetworkManager.instance.RequestBuildingActionLog(_bgTomb, ActionLogType.BUILDING_TOMB_REWARD);
        }
    }

    protected override bool UpdateInformationUi()
    {
        // Tombs use the touch action button as their info UI.
        infoUiType = InfoUiType.TOUCH_ACITON_BUTTON;

        return true;
    }

    public void Sell(int nectar, int gold)
    {
        _compBgSellableObject.Sell(nectar, gold);
    }

    protected override void OnDestroy()
    {
        _bgTomb = null;
        _compBgSellableObject = null;
        base.OnDestroy();
    }
}
