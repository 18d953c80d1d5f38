/*
 * Restarts the game by destroying the Kernel, NetworkManager and Main objects, freeing memory,
 * then loading the Title scene.
 */
using RenriVo;
using RenriVo.Controller;
using RenriVo.Manager;
using System;
using System.Collections;
using UnityEngine;

namespace RenriVo.Base
{
    public class Reload : MonoBehaviour
    {
        private IEnumerator Start()
        {
            Destroy(Kernel.instance.gameObject);
            Destroy(NetworkManager.instance.gameObject);
            Destroy(Main.instance.gameObject);

            // Waits one frame so the destroys take effect before garbage collection and asset
            // unloading.
            yield return null;

            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            yield return Resources.UnloadUnusedAssets();

            Application.LoadLevel("Title");
        }
    }
}
