/*
 * A MonoBehaviour whose Awake, Start and Update methods are all empty.
 */
using UnityEngine;

namespace RenriVo.GUI.Components.GuildWar
{
    public class GuildWarDefenderComponent : MonoBehaviour
    {
        void Awake()
        {
        }

        void Start()
        {
        }

        void Update()
        {
        }
    }
}
