/*
 * Tears down the Kernel, NetworkManager and Main objects and waits a frame for the destruction to
 * finish. It then unloads unused assets and loads the Title scene.
 */
using UnityEngine;
using System.Collections;

public class Reload : MonoBehaviour {
    IEnumerator Start() {
        Destroy(Kernel.instance.gameObject);
        Destroy(NetworkManager.instance.gameObject);
        Destroy(Main.instance.gameObject);
        
        yield return null;
        
        yield return Resources.UnloadUnusedAssets();
        
        Application.LoadLevel("Title");
    }
}
