/*
 * Shows or hides a single progress object through two public methods.
 */
using UnityEngine;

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
