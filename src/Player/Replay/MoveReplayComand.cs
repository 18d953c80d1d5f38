/*
 * Replays a movement order by giving the host its recorded target, forcing its recorded path when
 * there is one, and then signalling that a target was found. Troops and heroes get the
 * FOUND_TARGET transition. Building defenses only take the target, while traps take it and start
 * following it. The path arrives as a single Vector3, a Vector3 list, or ';'-separated "x,z" text,
 * and it is written back as that text.
 */
namespace Player.Replay
{
    using System.Collections.Generic;
    using Player.Bg;
    using Player.Common.Interface;
    using Player.Component;
    using Player.Component.Interface;
    using Player.Troop;
    using Player.Troop.FSM;
    using Player.Hero;
    using Player.Hero.FSM;
    using UnityEngine;

    public class MoveReplayComand : ReplayCommandBase
    {
        private List<Vector3> movePath { get; set; }

        /// <summary>
        /// Other metadata types, including null, leave movePath null, and Execute then skips the
        /// path step.
        /// </summary>
        public MoveReplayComand(ReplayCommandItem item) : base(item)
        {
            if(item.metadata is Vector3)
            {
                this.movePath = new List<Vector3>(new Vector3[] { (Vector3)this.replayItem.metadata });
            }
            else if (item.metadata is List<Vector3>)
            {
                // The list is used by reference, not copied, so later changes to it reach this
                // command.
                this.movePath = item.metadata as List<Vector3>;
            }
            else if (this.replayItem.metadata is string)
            {
                this.movePath = ReplayCommandSerializer.DeserializeVector3List(item.metadata as string);
            }
        }

        public override void Execute()
        {
            IDestructible me = base.GetHostEntity();

            if (me == null)
                return;

            IDestructible target = base.GetTargetEntity();

            // Interface casts let any host type take part. A host that lacks an interface skips
            // that step.
            ICompFindTarget findTarget = me as ICompFindTarget;
            if (findTarget != null)
            {
                findTarget.SetTarget(target);
            }

            if (movePath != null && movePath.Count > 0)
            {
                ICompMovable movable = me as ICompMovable;
                if (movable != null)
                {
                    // A path read from text has every y at 0, because the text form stores only x
                    // and z.
                    movable.ForcePath(this.movePath);
                }
            }

            // The transition runs even when there was no path, so the state machine still moves on
            // with only a target.
            if (me is CompTroopObject)
            {
                var targetT = me as CompTroopObject;
                if (targetT.fsm != null)
                {
                    targetT.fsm.PerformTransition(TroopTransitionType.FOUND_TARGET);
                }
            }
            else if (me is CompHeroObject)
            {
                var targetH = me as CompHeroObject;
                if (targetH.fsm != null)
                {
                    targetH.fsm.PerformTransition(HeroTransitionType.FOUND_TARGET);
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
                        // A trap follows the target here, while the attack command makes it fire.
                        trap.isFollowTarget = true;
                    }
                }
            }
        }

        /// <summary>
        /// A null path serializes to null. An empty list becomes an empty string, which reads back
        /// as an empty path.
        /// </summary>
        public override object SerializeMetadata()
        {
            if (movePath != null)
            {
                return ReplayCommandSerializer.SerializeVector3List(this.movePath);
            }
            return null;
        }

        public override object DebugSerializeMetadata()
        {
            if (movePath != null)
            {
                return this.movePath.ToListString();
            }
            return string.Empty;
        }
    }
}
