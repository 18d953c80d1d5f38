/*
 * Abstract base for saved player data: a version defaulting to 100, a PlayerData reference only
 * subclasses may set, and abstract reset, arrange and dictionary serialization hooks.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Player
{
    public abstract class BaseData
    {
        protected int _version = 100;

        public int version { get { return _version; } set { _version = value; } }

        public PlayerData playerData { get; protected set; }

        public abstract void ArrangeData();

        public abstract void ResetGamePlayData();

        public abstract Dictionary<string, object> Serialize();

        public abstract void Deserialize(Dictionary<string, object> dic);
    }
}
