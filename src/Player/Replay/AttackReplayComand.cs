/*
 * Replays a recorded attack by giving the host entity its recorded target. Troops and heroes are
 * also moved to the recorded position and switched into their replay attack state. Building
 * defenses only take the target, while traps take it and attack at once. The position arrives as a
 * live Vector3 or as the "x,z" text that SerializeVector3 writes, and it is written back as that
 * text.
 */
namespace Player.Replay
{
    using Player.Bg;
    using Player.Common.Interface;
    using Player.Component;
    using Player.Troop;
    using Player.Troop.FSM;
    using Player.Hero;
    using Player.Hero.FSM;
    using UnityEngine;

    public class AttackReplayComand : ReplayCommandBase
    {
        private Vector3 position { get; set; }

        /// <summary>
        /// Any other metadata type leaves the position at the zero vector.
        /// </summary>
        public AttackReplayComand(ReplayCommandItem item) : base(item)
        {
            if (item.metadata is Vector3)
            {
                this.position = (Vector3)item.metadata;
            }
            else if (item.metadata is string)
            {
                this.position = ReplayCommandSerializer.DeserializeVector3(item.metadata as string);
            }
        }

        public override void Execute()
        {
            // Nothing happens when the host id does not resolve to a replay entity.
            IDestructible me = base.GetHostEntity();

            if (me == null)
                return;

            // The target may be null when its id does not resolve, and it is passed on as is.
            IDestructible target = base.GetTargetEntity();

            if (me is CompTroopObject)
            {
                var targetT = me as CompTroopObject;
                targetT.SetTarget(target);
                if (targetT.transform != null)
                {
                    // The position is written before the state change, so the attack state starts
                    // from the recorded spot. After a round trip through text, y is 0.
                    targetT.transform.position = position;
                }
                if (targetT.fsm != null)
                {
                    targetT.fsm.PerformTransition(TroopTransitionType.REPLAY_ATTACK);
                }

            }
            else if (me is CompHeroObject)
            {
                var targetH = me as CompHeroObject;
                targetH.SetTarget(target);
                if (targetH.transform != null)
                {
                    targetH.transform.position = position;
                }
                if (targetH.fsm != null)
                {
                    targetH.fsm.PerformTransition(HeroTransitionType.REPLAY_ATTACK);
                }
            }
            else if (me is BgObject)
            {
                var targetBg = me as BgObject;
                var bgCompObj = targetBg.compBgObject;
                if (bgCompObj != null)
                {
                    if (bgCompObj is CompBgDefense)
                    {
                        CompBgDefense Defens = bgCompObj as CompBgDefense;
                        Defens.SetTarget(target);

                    }
                    else if (bgCompObj is CompBgTrap)
                    {
                        CompBgTrap trap = bgCompObj as CompBgTrap;

                        trap.SetTarget(target);
                        // Unlike a defense, a trap fires immediately on this command.
                        trap.Attack();
                    }
                }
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
