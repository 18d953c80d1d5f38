/*
 * UI button handlers that load "SecondScene" or "FirstScene" by name, and print a pause or resume
 * message whenever Unity reports an application pause change.
 */
using UnityEngine;

namespace Examples;

public class ButtonManager : MonoBehaviour 
{
    public void OnNextScene()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("SecondScene");
    }
    
    public void OnBackScene()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("FirstScene");
    }

    public void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            print("Button::OnApplicationPause Pause");
        }
        else
        {
            print("Button::OnApplicationPause Resume");
        }
    }
}
