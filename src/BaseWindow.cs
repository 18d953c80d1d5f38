/*
 * Base behaviour for windows: Init and Close set and restore the application frame rate, the back
 * button pops the window from WindowManager, and each tab can have a help overlay that is toggled
 * through Animator triggers. The help state is kept in _isWindowHelpOn. DeactivateWindowHelp
 * clears it on every enable and disable, so a window always reopens with its help hidden.
 * activeTabIndex decides which help object OnClickHelpButton animates, based on which tab checkbox
 * is checked.
 */
using UnityEngine;

public abstract class BaseWindow : MonoBehaviour
{
	public bool enableCloseByUser = true;
	public bool restrictBackButtonInTutorial = false;
	public GameObject[] windowHelpGoArray;
	public GameObject[] windowTabGoArray;
	protected bool _isWindowHelpOn = false;
	/// <summary>
	/// Frame rate applied while the window is open; a value of zero or below leaves the application
	/// rate untouched in both Init and Close.
	/// </summary>
	public int targetFrameRate;
    public int activeTabIndex
    {
        get
        {
            if (windowHelpGoArray == null || windowHelpGoArray.Length == 0)
            {
                return 0;
            }

            if (windowTabGoArray.Length == 0)
            {
                return 0;
            }

            // Returns the index of the first checked tab; if none is checked the loop runs out and
            // the result equals the tab count, e.g. 3 for three unchecked tabs.
            int index = 0;
            for (index = 0; index < windowTabGoArray.Length; index++)
            {
                UICheckbox checkbox = windowTabGoArray[index].GetComponent<UICheckbox>();
                if (checkbox != null && checkbox.isChecked == true)
                {
                    break;
                }
            }

            return index;
        }
    }

    public virtual void Init(object windowInitArg)
    {
        if (targetFrameRate > 0)
        {
            Application.targetFrameRate = targetFrameRate;
        }
    }
	
	public virtual void Close()
    {
        if (targetFrameRate > 0)
        {
            Application.targetFrameRate = Kernel.instance.targetFrameRate;
        }
	}
	
	public virtual void BackButton()
	{
        WindowManager.instance.PopWindow(null);
	}
	
    protected virtual void OnEnable()
    {
        DeactivateWindowHelp();
    }
	
    protected virtual void OnDisable()
    {
        DeactivateWindowHelp();
    }

    protected virtual void Start()
    {
        UIPanel panel = GetComponent<UIPanel>();
        panel.Refresh();
    }

    protected virtual void OnClickHelpButton()
    {
        if (windowHelpGoArray == null || windowHelpGoArray.Length == 0)
        {
            return;
        }

        // The bound is checked against the help array, not the tab array, so a tab index with no
        // matching help object does nothing.
        if (activeTabIndex < windowHelpGoArray.Length)
        {
            Animator animator = windowHelpGoArray[activeTabIndex].GetComponent<Animator>();
            if (animator != null)
            {
                if (_isWindowHelpOn == true)
                {
                    animator.SetTrigger("off");
                }
                else
                {
                    animator.SetTrigger("on");
                }

                _isWindowHelpOn = !_isWindowHelpOn;
            }
        }
    }

    protected virtual void DeactivateWindowHelp()
    {
        if (windowHelpGoArray == null)
        {
            return;
        }

        for (int index = 0; index < windowHelpGoArray.Length; index++)
        {
            if (windowHelpGoArray[index] != null)
            {
                Animator animator = windowHelpGoArray[index].GetComponent<Animator>();
                if (animator != null)
                {
                    // The object is activated and its "off" state is played at normalized time
                    // 1.0, so it starts at the end of its hide animation instead of animating out.
                    windowHelpGoArray[index].SetActive(true);
                    animator.Play("off", 0, 1.0f);
                }
            }
        }

        _isWindowHelpOn = false;
    }
}
