/*
 * Lets a BgObject act as a garrison: deploying asks the active battle controller to place troops
 * in that object, and setting the garrison passes troopInfo, keyed by troop type, to the object's
 * player troop data. ArrangeData and ResetGamePlayData do nothing.
 */
namespace Player.Bg
{
    using Player.Common.Interface;
    using Player.Troop;
    using System.Collections.Generic;

    public class BgGarrisonObject : IGarrison
    {
        private BgObject _bgObject;
        private IGarrison _bgGarrion;
        private bool _isGarrison;

        public BgGarrisonObject(BgObject bgObject)
        {
            this._bgObject = bgObject;
            // The as cast leaves this null when the BgObject does not implement IGarrison.
            this._bgGarrion = bgObject as IGarrison;
        }

        public void ArrangeData()
        {
        }

        public void DeployGarrison()
        {
            // With no battle running the controller is null, so deploying does nothing.
            if (RenriVo.Controller.Main.instance.currentBattleController != null)
            {
                RenriVo.Controller.Main.instance.currentBattleController.DeployTroopsInGarrison(this._bgObject);
            }
        }

        public void ResetGamePlayData()
        {
        }

        public void SetGarrison(Dictionary<TroopType, Dictionary<int, int>> troopInfo)
        {
            this._bgObject.bgData.playerData.troopData.SetGarrison(this._bgObject, troopInfo);
        }

        public bool isGarrison
        {
            get
            {
                return this._isGarrison;
            }
            set
            {
                this._isGarrison = value;
            }
        }
    }
}
