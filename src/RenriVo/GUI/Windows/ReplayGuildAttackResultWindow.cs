/*
 * Reuses the replay result window unchanged as a separate window type.
 */
using UnityEngine;

namespace RenriVo.GUI.Windows
{
    public class ReplayGuildAttackResultWindow : ReplayResultWindow
    {
        public ReplayGuildAttackResultWindow()
        {
        }
    }
}
