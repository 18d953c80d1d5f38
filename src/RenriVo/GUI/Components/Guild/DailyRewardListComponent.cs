/*
 * Holds three label references for a guild daily reward row. Init has no body, and
 * CloseCurrentPopup dequeues the current popup while ignoring its argument.
 */
using System.Security.Cryptography;
using UnityEngine;

namespace RenriVo.GUI.Components.Guild
{
    public class DailyRewardListComponent : MonoBehaviour
    {
        public UILabel    rankLabel;
        public UILabel    rewardNameLabel;
        public UILabel    rewardCountLabel;
        // Use this for initialization
        public void Init () {

        }

        void CloseCurrentPopup( object needRefreshWindow ) {
            BaseSystem.PopupManager.instance.Dequeue();
        }
    }
}
