using UnityEngine;

namespace RenriVo.Base
{
    /// <summary>
    /// Base of the game's units and buildings. Update hands on to UpdateMono unless isStop is set,
    /// so a pause (isStop = true) halts every such object at once.
    /// </summary>
    public abstract class MonoController : MonoBehaviour
    {
        public static bool isStop = false;

        void Update()
        {
            if (isStop)
            {
                return;
            }

            UpdateMono();
        }

        protected virtual void UpdateMono()
        {
        }
    }
}
