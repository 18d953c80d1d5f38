/*
 * Shows or hides the assigned progress object by toggling its active state.
 */
using UnityEngine;

namespace RenriVo.GUI.Hud
{
    public class ProgressDialog : MonoBehaviour
    {
        public GameObject progressObj;

        public void ShowProgressDialog()
        {
            progressObj.SetActive(true);
        }

        public void HideProgressDialog()
        {
            progressObj.SetActive(false);
        }
    }
}
