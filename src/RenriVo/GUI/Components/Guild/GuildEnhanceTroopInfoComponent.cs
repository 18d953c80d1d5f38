using System.Security.Cryptography;
using UnityEngine;

namespace RenriVo.GUI.Components.Guild
{
    /// <summary>
    /// Component with empty Start and Update.
    /// </summary>
    public class GuildEnhanceTroopInfoComponent : MonoBehaviour
    {

        // Use this for initialization
        void Start () {

        }

        // Update is called once per frame
        void Update () {

        }
    }
}
