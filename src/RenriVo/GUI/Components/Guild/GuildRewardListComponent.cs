/*
 * Holds label and icon references for a guild reward row's rank and gem amount; it has no behavior
 * of its own.
 */
using System.Security.Cryptography;
using UnityEngine;

namespace RenriVo.GUI.Components.Guild
{
    public class GuildRewardListComponent : MonoBehaviour
    {
        public UILabel    rankLabel;
        public UISprite   rankIcon;
        public UILabel    gemLabel;
    }
}
