/*
 * Replays a recorded hit by applying its damage amount and direction to the host entity, with the
 * resolved target passed along. When recorded live, the metadata is a dictionary with "dmg" and
 * "dir". When read back, it is the JSON text of that dictionary. SerializeMetadata writes the JSON
 * form, with the direction as "x,z" text.
 */
namespace Player.Replay
{
    using System.Collections.Generic;
    using Player.Bg;
    using Player.Common.Interface;
    using Player.Component;
    using UnityEngine;
    using MiniJSON;

    public class DamageReplayComand : ReplayCommandBase
    {
        Vector3 _attackDirection;
        int _damage;

        public DamageReplayComand(ReplayCommandItem item)
            : base(item)
        {
            Dictionary<string, object> data = null;

            if (item.metadata is Dictionary<string, object>)
            {
                data = item.metadata as Dictionary<string, object>;
            }
            else if (item.metadata is string)
            {
                data = Json.Deserialize(item.metadata as string) as Dictionary<string, object>;
            }

            // Metadata of any other type leaves the damage at 0 and the direction at zero.
            if (data != null)
            {
                _damage = data.GetInt("dmg");

                object objDir;

                data.TryGetValue("dir", out objDir);

                // Recorded live the direction is a Vector3; read back it is an "x,z" string. A
                // missing direction leaves it as zero.
                if (objDir is Vector3)
                {
                    _attackDirection = (Vector3)objDir;
                }
                else if (objDir is string)
                {
                    _attackDirection = ReplayCommandSerializer.DeserializeVector3(objDir as string);
                }
            }
        }

        public override void Execute()
        {
            IDestructible me = base.GetHostEntity();

            if (me == null)
                return;

            IDestructible target = base.GetTargetEntity();

            // The target is passed as is and is null when its id does not resolve.
            me.Damage(_damage, _attackDirection, target);
        }

        public override object SerializeMetadata()
        {
            var data = new Dictionary<string, object>
            {
                {"dmg", _damage},
                {"dir", ReplayCommandSerializer.SerializeVector3(_attackDirection)}
            };

            return Json.Serialize(data);
        }

        /// <summary>
        /// Writes the direction with Vector3.ToString, which splits into three comma parts. A debug
        /// copy fed back through the constructor would therefore read a zero direction.
        /// </summary>
        public override object DebugSerializeMetadata()
        {
            var data = new Dictionary<string, object>
            {
                {"dmg", _damage},
                {"dir", _attackDirection.ToString() }
            };

            return Json.Serialize(data);
        }
    }
}
