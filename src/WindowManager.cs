/*
 * Keeps a stack of open windows on top of the window cache and shows only the top one. When the
 * top is popped, the window below is shown again and re-initialised with its saved argument.
 * Pushing hides and closes the previous top, drops any older entry of the same type, then
 * activates and initialises the new window, blocks game input and shows a shared back collider.
 * Popping closes windows from the top; when the stack empties, game input is allowed again and the
 * collider is hidden. Awake must run first: it sets the static instance, registers windows already
 * in the hierarchy, and creates the collider that pushes and pops use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

///<summary>UI 리소스 및 컨테이너 컴포넌트</summary>
[ExecuteInEditMode]
public class WindowManager : UILoadManager {
    public GameObject backColliderPrefab; // 인스펙터에서 셋팅함
    
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; a later Awake replaces it.
    /// </summary>
    public static WindowManager instance;
    
    /// <summary>
    /// Created only in play mode by Awake, and used by every push and by every pop that reaches the
    /// collider step.
    /// </summary>
    private GameObject _cachedBackCollider;
    /// <summary>
    /// While true, PopWindow and PopAllWindow return at once and leave the stack as it is.
    /// </summary>
    public bool ignoreWindowPop;
    /// <summary>
    /// The last element is the top; each entry keeps a window type and the argument used to Init it
    /// again when it becomes the top.
    /// </summary>
    private List<WindowContainer> _windowStack = new List<WindowContainer>();

    public WindowManager() : base(typeof(BaseWindow)) {
    }

    public class WindowContainer {
        public WindowContainer(Type windowType, object windowInitArg) {
            this.windowType = windowType;
            this.windowInitArg = windowInitArg;
        }

        public Type windowType { get; set; }
        public object windowInitArg { get; set; }
    }

    public BaseWindow curWindow {
        get {
            if (_windowStack.Count > 0) {
                WindowContainer wc = _windowStack.ElementAt(_windowStack.Count - 1);
                // Resolves the top entry through the cache by type name, which may instantiate the
                // prefab.
                return GetWindowByType(wc.windowType.Name) as BaseWindow;
            }
            return null;
        }
    }

    public int count {
        get {
            return _windowStack.Count;
        }
    }

    public T PushWindow<T>(object windowInitArg, bool backColliderActive = true) where T : BaseWindow {

        if (_windowStack.Count > 0) {
            WindowContainer prevContainer = _windowStack.ElementAt(_windowStack.Count - 1);
            BaseWindow prevWindow = GetWindowByType(prevContainer.windowType.Name) as BaseWindow; //윈도우 가져옴
            BaseWindow newWindow = (BaseWindow)GetWindow<T>(); //윈도우 가져옴
            // Pushing the window already on top returns null and leaves the stack unchanged.
            if (prevWindow == newWindow) {
                return null;
            }

            // Only an active previous window is hidden and closed, so an already hidden one is not
            // closed twice.
            if (prevWindow.gameObject.activeInHierarchy) {
                prevWindow.gameObject.SetActive(false);  // OFF
                prevWindow.Close();
            }
            // An older entry of the same type is removed so each type appears once; the break
            // leaves the loop before the changed list is enumerated again, which would throw.
            foreach (WindowContainer container in _windowStack) {
                if (container.windowType == newWindow.GetType()) {
                    _windowStack.Remove(container);
                    break; //BOOM.
                }
            }
        }

        BaseWindow window = (BaseWindow)GetWindow<T>();
        window.gameObject.SetActive(true); // 계층구조상 보이게 만든다
        window.Init(windowInitArg); // 취향에 맞추어 초기화 <- SetActive() 후에 해주어야 한다.

        window.GetComponent<UIPanel>().Refresh();

        // Game input stays blocked while any window is on the stack; only a pop that empties the
        // stack allows it again.
        JGUI.instance.isGameInputAllowed = false;
        _cachedBackCollider.SetActive(backColliderActive); //Back Collider
        _cachedBackCollider.GetComponent<UIPanel>().Refresh();

        // For example, pushing C onto [A, C, B] closes B, drops the old C, and yields [A, B, C]
        // with C showing.
        WindowContainer c = new WindowContainer(window.GetType(), windowInitArg);
        _windowStack.Add(c);
        return window as T;
    }
    
    //숨기고 있는 모달창을 끄는 행위
    public void PopWindow(Type targetWindowType = null) { //기본으로 지운다.
        if (ignoreWindowPop) {
            return;
        }
        if (_windowStack.Count == 0) {
            return;
        }

        // With no target, only the top window is closed; the new top is shown again and
        // re-initialised with its stored argument.
        if (targetWindowType == null) {
            WindowContainer c = _windowStack.ElementAt(_windowStack.Count - 1);
            _windowStack.RemoveAt(_windowStack.Count - 1);
            BaseWindow prevwindow = GetWindowByType(c.windowType.Name) as BaseWindow; //윈도우 가져옴
            prevwindow.Close();
            prevwindow.gameObject.SetActive(false); //안보이게 한다
            prevwindow.GetComponent<UIPanel>().Refresh();

            if (_windowStack.Count == 0) {
                JGUI.instance.isGameInputAllowed = true; //게임 인풋 활성화 시킴. 
                _cachedBackCollider.SetActive(false); // Back Collider Dactive OFF
                _cachedBackCollider.GetComponent<UIPanel>().Refresh();
                return;
            }

            c = _windowStack.ElementAt(_windowStack.Count - 1);
            BaseWindow currentwindow = GetWindowByType(c.windowType.Name) as BaseWindow; //윈도우 가져옴
            currentwindow.gameObject.SetActive(true); //다시 보이게 한다
            currentwindow.Init(c.windowInitArg); //셋팅 다시한다
            currentwindow.GetComponent<UIPanel>().Refresh();
        } else {
            // With a target, entries are popped until the new top has that type, and the current
            // top is popped first, so targeting it does not keep it. For example, [A, B, C] with
            // target A pops C and B and then shows A; if no entry matches, the stack is emptied.
            while (_windowStack.Count > 0) {
                WindowContainer c = _windowStack.ElementAt(_windowStack.Count - 1);
                _windowStack.RemoveAt(_windowStack.Count - 1);
                BaseWindow popwindow = GetWindowByType(c.windowType.Name) as BaseWindow; //윈도우 가져옴
                // Windows already hidden, such as those covered by a later push, are removed
                // without calling Close.
                if (popwindow.gameObject.activeSelf) {
                    popwindow.Close();
                    popwindow.gameObject.SetActive(false); //안보이게 한다
                    popwindow.GetComponent<UIPanel>().Refresh();
                }

                if (_windowStack.Count == 0) {
                    JGUI.instance.isGameInputAllowed = true; //게임 인풋 활성화 시킴. 
                    _cachedBackCollider.SetActive(false); // Back Collider Dactive OFF
                    _cachedBackCollider.GetComponent<UIPanel>().Refresh();
                    return;
                }

                c = _windowStack.ElementAt(_windowStack.Count - 1);
                BaseWindow currentwindow = GetWindowByType(c.windowType.Name) as BaseWindow; //윈도우 가져옴
                if (currentwindow.GetType() == targetWindowType) {
                    currentwindow.gameObject.SetActive(true); //다시 보이게 한다
                    currentwindow.Init(c.windowInitArg); //셋팅 다시한다
                    currentwindow.GetComponent<UIPanel>().Refresh();
                    break;
                }
            }
        }
    }

	public void PopAllWindow(){
		if (ignoreWindowPop) {
			return;
		}
		// Unlike the targeted pop, Close runs on every entry, including windows already hidden by
		// later pushes.
		while (_windowStack.Count > 0) {
			WindowContainer c = _windowStack.ElementAt (_windowStack.Count - 1);
			_windowStack.RemoveAt (_windowStack.Count - 1);
			BaseWindow popwindow = GetWindowByType (c.windowType.Name) as BaseWindow; //윈도우 가져옴
			popwindow.Close ();
			popwindow.gameObject.SetActive (false); //안보이게 한다
			popwindow.GetComponent<UIPanel> ().Refresh ();
		}
		JGUI.instance.isGameInputAllowed = true; //게임 인풋 활성화 시킴. 
		_cachedBackCollider.SetActive (false); // Back Collider Dactive OFF
	}

    public bool IsWindowActive()
    {
        return _windowStack.Count > 0;
    }

    public bool OnCloseButtonPressed() {
        if (_windowStack.Count > 0) {
            WindowContainer c = _windowStack.ElementAt(_windowStack.Count - 1);
            BaseWindow prevwindow = GetWindowByType(c.windowType.Name) as BaseWindow; //윈도우 가져옴
            // Only the top window is handled, and only if it allows closing by the user; before
            // the tutorial is complete, a window that restricts the back button is also refused.
            if (prevwindow.enableCloseByUser) {
                if (Main.instance.myPlayerDataManager.isTutorialComplete || !prevwindow.restrictBackButtonInTutorial) {
                    prevwindow.BackButton();
                    // True tells the caller the press was used; false means the stack is empty or
                    // closing was refused.
                    return true;
                }
            }
        }

        return false;
    }

    public void SetWindowContainerArgument(BaseWindow targetWindow, object initArg) {
        // window container 의 windowInitArg 를 변경
        WindowContainer container = null;
        // Matches the first entry of that exact runtime type; the new argument is what the window
        // gets on its next Init, after it becomes the top again through a pop.
        foreach (WindowContainer windowContainer in _windowStack) {
            if (windowContainer.windowType == targetWindow.GetType()) {
                container = windowContainer;
                break;
            }
        }

        // An unknown window type changes nothing.
        if (container != null) {
            container.windowInitArg = initArg;
        }
    }

    private void Awake() {
        base.Awake();

        instance = this;

        // In edit mode only the static instance is set; no windows are registered and no collider
        // is created.
        if (Application.isPlaying) {
            // 하위 윈도우들의 타입 지정
            BaseWindow[] windows = transform.GetComponentsInChildren<BaseWindow>(true);
            foreach (BaseWindow window in windows) {
                // Windows already in the hierarchy, inactive ones included, are cached by class
                // name, so lookups return them instead of loading a prefab; for a duplicate type
                // the first found is kept.
                if (!_windows.ContainsKey(window.GetType().Name))
                    _windows.Add(window.GetType().Name, window);
            }

            _cachedBackCollider = (GameObject)Instantiate(backColliderPrefab);
            _cachedBackCollider.SetActive(false); //인 게임 할때까지 false임 
            _cachedBackCollider.transform.parent = transform; //제일 상위에 둔다

            // collider size, position 을 정의한다
            _cachedBackCollider.transform.localScale = new Vector3(1500f, 1000f, 1.0f); // 임의로 지정한 root 로컬 크기보다 더 크게
            _cachedBackCollider.transform.localPosition = new Vector3(0.0f, 0.0f, 1.0f); // z-axis(앞)으로 1만큼 떨어짐
        }
    }

    protected void OnDestroy() {
        base.OnDestroy();

        // Clears the static reference so it no longer points at a destroyed manager.
        instance = null;
    }
}
