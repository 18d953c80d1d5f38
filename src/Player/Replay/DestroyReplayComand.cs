/*
 * Replays a destruction by calling Destruct on the host entity, doing nothing when the host id
 * does not resolve. It carries no metadata, so its serialized meta is null.
 */
namespace Player.Replay
{
    using Player.Bg;
    using Player.Common.Interface;
    using Player.Component;
    using UnityEngine;

    public class DestroyReplayComand : ReplayCommandBase
    {
        public DestroyReplayComand(ReplayCommandItem item) : base(item)
        {
        }

        public override void Execute()
        {
            IDestructible me = base.GetHostEntity();

            if (me == null)
                return;

            me.Destruct();
        }
    }
}
