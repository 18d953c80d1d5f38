/*
 * Replays a donation as a visual effect only: it plays the "Troop_Spawn_Guild" effect at the
 * recorded position, with no rotation and unit scale. It never looks up the host entity, so it
 * plays even when the host id does not resolve. The position is read from a Vector3 or "x,z" text
 * and otherwise defaults to the zero vector.
 */
namespace Player.Replay
{
    using Player.Bg;
    using Player.Common.Interface;
    using Player.Component;
    using UnityEngine;

    public class DonationCommand : ReplayCommandBase
    {
        private Vector3 position { get; set; }

        public DonationCommand(ReplayCommandItem item) : base(item)
        {
            if (item.metadata is Vector3)
            {
                this.position = (Vector3)item.metadata;
            }
            else if (item.metadata is string)
            {
                this.position = ReplayCommandSerializer.DeserializeVector3(item.metadata.ToString());
            }
            else
            {
                this.position = default(Vector3);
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

        public override void Execute()
        {
			RenriVo.AssistantSystem.J.JEffect.instance.Play ("Troop_Spawn_Guild", position, Quaternion.identity, Vector3.one);
        }
    }
}
