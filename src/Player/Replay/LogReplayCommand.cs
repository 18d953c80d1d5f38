/*
 * Carries a free-text message through a replay. Only string metadata is kept; any other type
 * leaves the message null. Both serialize methods return the message unchanged.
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

    public class LogReplayCommand : ReplayCommandBase
    {
        string msg;

        public LogReplayCommand(ReplayCommandItem item) : base(item)
        {
            if (item.metadata is string)
            {
                this.msg = item.metadata as string;
            }
        }

        public override object SerializeMetadata()
        {
            return this.msg;
        }

        public override object DebugSerializeMetadata()
        {
            return this.msg;
        }

        public override void Execute()
        {
            if (string.IsNullOrEmpty(msg))
                return;
        }
    }
}
