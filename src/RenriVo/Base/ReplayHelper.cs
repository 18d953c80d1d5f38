/*
 * Holds a replayURL that Start clears, overriding any Inspector value.
 */
using UnityEngine;

namespace RenriVo.Base
{
    public class ReplayHelper : MonoBehaviour
    {
        public string replayURL;

        void Start()
        {
            replayURL = string.Empty;
        }

        void Update()
        {

        }
    }
}
