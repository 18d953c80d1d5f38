/*
 * Replays the placement of a troop or hero by handing its underlying object and the recorded
 * position to the current replay controller. The position is stored as "x,z" text, so a deploy
 * read back from text lands at height 0. Hosts that are neither troops nor heroes are ignored.
 */
namespace Player.Replay
{
    using Player.Bg;
    using Player.Common.Interface;
    using Player.Component;
    using UnityEngine;

    public class DeployReplayComand : ReplayCommandBase
    {
        private Vector3 position { get; set; }

        public DeployReplayComand(ReplayCommandItem item) : base(item)
        {
            if(item.metadata is Vector3)
            {
                this.position = (Vector3)item.metadata;
            }
            else if(item.metadata is string)
            {
                this.position = ReplayCommandSerializer.DeserializeVector3(item.metadata.ToString());
            }
        }

        public override void Execute()
        {
            IDestructible me = base.GetHostEntity();

            // GetHostEntity returns null when there is no replay controller, so past this check
            // the controller used below exists.
            if (me == null)
                return;

            if(me is CompTroopObject)
            {
                RenriVo.Controller.Main.instance.currentReplayController.DeployTroop(position, (me as CompTroopObject).troopObject);
            }
            else if(me is CompHeroObject)
            {
                RenriVo.Controller.Main.instance.currentReplayController.DeployHero(position, (me as CompHeroObject).baseHeroObject);
            }
        }

        public override object SerializeMetadata()
        {
            return ReplayCommandSerializer.SerializeVector3(this.position);
        }

        public override object DebugSerializeMetadata()
        {
            return this.position.ToString();
        }
    }
}
