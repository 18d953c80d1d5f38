/*
 * Keeps a typed reference to the tower's data; all other behaviour comes from
 * CompBgExternalObject.
 */
using UnityEngine;
using Player.Bg;

public sealed class CompBgTower : CompBgExternalObject
{
    private BgTower _bgTower;

    public override void Init(BgObject bgObject)
    {
        _bgTower = bgObject as BgTower;
        base.Init(bgObject);
    }

    protected override void OnDestroy()
    {
        _bgTower = null;
        base.OnDestroy();
    }
}
