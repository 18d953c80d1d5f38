/*
 * Replays a hero's active skill by having a hero host fire skill number index at the recorded
 * position. The immediate variant is used when the immediately flag is set. Metadata is a
 * dictionary with index, x, y, z and an optional immediately flag, or its JSON text. Unlike the
 * other position commands, it keeps the full Vector3, including height. Hosts that are not heroes
 * are ignored.
 */
namespace Player.Replay
{
    using System.Collections.Generic;
    using Player.Bg;
    using Player.Common.Interface;
    using Player.Component;
    using UnityEngine;
    using MiniJSON;

    public class HeroSkillReplayComand : ReplayCommandBase
    {
        private Vector3 position { get; set; }
        int index;
        bool isImmediately;

        public HeroSkillReplayComand(ReplayCommandItem item)
            : base(item)
        {
            if (item.metadata is Vector3)
            {
                this.position = (Vector3)item.metadata;
            }
            else if (item.metadata is string)
            {
                // When the text parses as a JSON object, the fields read below replace this
                // position.
                this.position = ReplayCommandSerializer.DeserializeVector3(item.metadata.ToString());

                var data = Json.Deserialize(item.metadata as string) as Dictionary<string, object>;
                if (data != null)
                {
                    float x = data.GetFloat("x");
                    float y = data.GetFloat("y");
                    float z = data.GetFloat("z");
                    this.position = new Vector3(x, y, z);
                    this.index = data.GetInt("index");

                    // A missing immediately key leaves the flag false, so the normal skill path is
                    // used.
                    if (data.ContainsKey("immediately"))
                    {
                        this.isImmediately = data.GetBool("immediately");
                    }
                }
            }
            else if (item.metadata is object)
            {
                var data = item.metadata as Dictionary<string, object>;
                float x = data.GetFloat("x");
                float y = data.GetFloat("y");
                float z = data.GetFloat("z");
                this.position = new Vector3(x, y, z);
                this.index = data.GetInt("index");

                if (data.ContainsKey("immediately"))
                {
                    this.isImmediately = data.GetBool("immediately");
                }
            }
            else
            {
                this.position = default(Vector3);
            }
        }

        public override void Execute()
        {
            IDestructible me = base.GetHostEntity();

            if (me == null)
                return;

            if (me is CompHeroObject)
            {
                if (this.isImmediately)
                {
                    (me as CompHeroObject).UseActiveSkillImmediately(this.position, index);
                }
                else
                {
                    (me as CompHeroObject).UseActiveSkill(this.position, index);
                }
            }
        }

        /// <summary>
        /// Writes the position as JSON numbers rather than "x,z" text, so the height survives a
        /// round trip. The immediately flag is always written.
        /// </summary>
        public override object SerializeMetadata()
        {
            var data = new Dictionary<string, object>
            {
                { "index", this.index},
                { "x", this.position.x}, {"y", this.position.y}, {"z", this.position.z},
                { "immediately", this.isImmediately}
            };

            return Json.Serialize(data);
        }

        public override object DebugSerializeMetadata()
        {
            var data = new Dictionary<string, object>
            {
                { "index", this.index},
                { "x", this.position.x}, {"y", this.position.y}, {"z", this.position.z},
                { "immediately", this.isImmediately}
            };

            return Json.Serialize(data);
        }
    }
}
