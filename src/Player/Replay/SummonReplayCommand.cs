/*
 * Replays a troop summon. The constructor pulls a position and a direction out of the command's
 * metadata, and Execute hands them, together with the host troop, to the current replay
 * controller's DeployTroop. SerializeMetadata writes both vectors as strings through
 * ReplayCommandSerializer, which is the string form the constructor reads back.
 */
using MiniJSON;
using Player.Common.Interface;
using Player.Component;
using Player.Replay;
using System.Collections.Generic;
using UnityEngine;

namespace Player.Replay
{
    /// <summary>
    /// This class records a summon actions(summon troop actions) during the battle.
    /// Eventually the result will be recorded to the server in a form of an array of this object.
    /// </summary>
    public class SummonReplayCommand : ReplayCommandBase
    {
        #region Properties

        private Vector3 position { get; set; }
        private Vector3 direction { get; set; }
        #endregion

        #region Constructors

        public SummonReplayCommand(ReplayCommandItem item)
            : base(item)
        {
            // Both vectors default to zero. A missing key, unparsable metadata or an unexpected
            // value type therefore yields a summon at the origin with a zero direction.
            position = Vector3.zero;
            direction = Vector3.zero;

            //..try to de serialize the metadata
            Dictionary<string, object> tempMetadata = null;
            // Metadata can arrive as an already-parsed dictionary or as a JSON string. Any other
            // type leaves tempMetadata null, and both vectors stay at zero.
            if (item.metadata is Dictionary<string, object>)
            {
                tempMetadata = item.metadata as Dictionary<string, object>;
            }
            else if (item.metadata is string)
            {
                tempMetadata = Json.Deserialize(item.metadata as string) as Dictionary<string, object>;
            }

            //..get the needed parameters from the metadata
            if (tempMetadata != null)
            {
                if (tempMetadata.ContainsKey("position"))
                {
                    var temp = tempMetadata.GetObject("position");
                    // Each vector may be stored as a serialized string or as a Vector3. Other
                    // types are ignored and keep the zero default.
                    if (temp is string)
                    {
                        position = ReplayCommandSerializer.DeserializeVector3(temp as string);
                    }
                    else if (temp is Vector3)
                    {
                        position = (Vector3)temp;
                    }
                }
                if (tempMetadata.ContainsKey("direction"))
                {
                    var temp = tempMetadata.GetObject("direction");
                    if (temp is string)
                    {
                        direction = ReplayCommandSerializer.DeserializeVector3(temp as string);
                    }
                    else if (temp is Vector3)
                    {
                        direction = (Vector3)temp;
                    }
                }
            }
        }

        #endregion

        #region Instance Methods

        /// <summary>
        /// Executes this instance (does all concrete work for this object instance)
        /// </summary>
        public override void Execute()
        {
            // Nothing happens unless the host entity is a CompTroopObject with a troop object
            // attached.
            IDestructible hostEntity = GetHostEntity() as IDestructible;
            if (hostEntity == null)
                return;

            if (hostEntity is CompTroopObject)
            {
                var temp = hostEntity as CompTroopObject;
                if (temp.troopObject != null)
                {
                    // The troop is deployed through the replay controller held by Main.instance,
                    // so that controller must exist when Execute runs.
                    RenriVo.Controller.Main.instance.currentReplayController.DeployTroop(position, direction, (hostEntity as CompTroopObject).troopObject);
                }
            }
        }

        /// <summary>
        /// Returns a JSON string rather than a dictionary, which is why the constructor also
        /// accepts string metadata.
        /// </summary>
        public override object SerializeMetadata()
        {
            return Json.Serialize(new Dictionary<string, object>() 
             { 
                 { "position", ReplayCommandSerializer.SerializeVector3(position) },  
                 { "direction", ReplayCommandSerializer.SerializeVector3(direction) },
             });
        }

        /// <summary>
        /// Produces exactly the same output as SerializeMetadata.
        /// </summary>
        public override object DebugSerializeMetadata()
        {
            return Json.Serialize(new Dictionary<string, object>() 
             { 
                 { "position", ReplayCommandSerializer.SerializeVector3(position) },  
                 { "direction", ReplayCommandSerializer.SerializeVector3(direction) },
             });
        }

        #endregion
    }
}
