/*
 * Base class for replay commands. A command wraps one ReplayCommandItem and resolves its host and
 * target ids to entities through the current replay controller. It serializes itself back into the
 * dictionary form that ReplayCommandItem.Deserialize reads. Subclasses supply Execute and, when
 * they carry data, their own metadata form.
 */
namespace Player.Replay
{
    using System.Collections.Generic;
    using Player.Common.Interface;

    public abstract class ReplayCommandBase
    {
        public abstract void Execute();

        public ReplayCommandBase(ReplayCommandItem item)
        {
            replayItem = item;
        }

        public ReplayCommandItem replayItem
        {
            get;
            private set;
        }


        public float waitTimeInSeconds
        {
            get
            {
                return replayItem.timeInSeconds;
            }
        }

        /// <summary>
        /// Returns null when no replay controller is active, so callers need only one null check.
        /// </summary>
        protected IDestructible GetReplayEntity(string id)
        {
            RenriVo.Controller.MainController.ReplayController replayController = RenriVo.Controller.Main.instance.currentReplayController;
            if (RenriVo.Controller.Main.instance.currentReplayController == null)
                return null;

            return replayController.GetReplayEntity(id);
        }

        protected IDestructible GetHostEntity()
        {
            IDestructible host = GetReplayEntity(this.replayItem.id);
            if (host == null)
                return null;

            return host;
        }

        protected IDestructible GetTargetEntity()
        {
            IDestructible target = GetReplayEntity(this.replayItem.targetId);
            if (target == null)
                return null;

            return target;
        }

        /// <summary>
        /// The keys c, id, tid, t and meta match the ones ReplayCommandItem.Deserialize reads, and
        /// the log type is stored as its integer value. Feeding the result back rebuilds the item,
        /// with meta in its serialized form.
        /// </summary>
        public Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> resultDic = new Dictionary<string, object>();

            if (replayItem != null)
            {
                resultDic.Add("c", (int)replayItem.logType);
                resultDic.Add("id", replayItem.id);
                resultDic.Add("tid", replayItem.targetId);
                resultDic.Add("t", replayItem.timeInSeconds);
                resultDic.Add("meta", SerializeMetadata());
            }

            return resultDic;
        }

        /// <summary>
        /// Uses the same keys as Serialize, but meta comes from DebugSerializeMetadata. The command
        /// constructors cannot parse every one of those readable forms back.
        /// </summary>
        public Dictionary<string, object> DebugSerialize()
        {
            Dictionary<string, object> resultDic = new Dictionary<string, object>();

            if (replayItem != null)
            {
                resultDic.Add("c", (int)replayItem.logType);
                resultDic.Add("id", replayItem.id);
                resultDic.Add("tid", replayItem.targetId);
                resultDic.Add("t", replayItem.timeInSeconds);
                resultDic.Add("meta", DebugSerializeMetadata());
            }

            return resultDic;
        }

        /// <summary>
        /// Returns null for commands without data. The overrides return strings, or null when they
        /// have nothing to write.
        /// </summary>
        public virtual object SerializeMetadata()
        {
            return null;
        }

        public virtual object DebugSerializeMetadata()
        {
            return null;
        }
    }
}
