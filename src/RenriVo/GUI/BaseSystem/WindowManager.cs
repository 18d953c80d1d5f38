/*
 * Keeps a stack of modal windows, each found among this object's children and looked up by its
 * type name. PushWindow hides the current top window, shows and initializes the new one, blocks
 * game input and shows a shared back collider. PopWindow and PopAllWindow close windows from the
 * top down. When a window becomes the top again, it is re-initialized with the argument stored in
 * its stack entry. When the stack empties, game input is allowed again and the collider is hidden.
 * Awake must run before any push or pop, because it registers the windows and creates the
 * collider.
 */
namespace RenriVo.GUI.BaseSystem
{
    using RenriVo.AssistantSystem.J;
    using RenriVo.Controller;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    [ExecuteInEditMode]
    public class WindowManager : UILoadManager
    {
        /// <summary>
        /// Template for the collider that sits behind open windows. Awake instantiates it once,
        /// scales it to 1500 by 1000 and places it at local z 1 under this manager.
        /// </summary>
        public GameObject backColliderPrefab;
        public static WindowManager instance;
        private GameObject _cachedBackCollider;
        /// <summary>
        /// While true, PopWindow and PopAllWindow do nothing, so the stack and the visible windows
        /// stay as they are.
        /// </summary>
        public bool ignoreWindowPop;
        /// <summary>
        /// The last entry is the window on screen. Entries store a type and an argument rather than
        /// a window, and the window is found again by type name whenever it is needed.
        /// </summary>
        private List<WindowContainer> _windowStack = new List<WindowContainer>();

        public WindowManager() : base(typeof(BaseWindow))
        {
        }

        /// <summary>
        /// Registration and collider creation run only in play mode, because the class also runs in
        /// the editor through ExecuteInEditMode.
        /// </summary>
        private void Awake()
        {
            base.Awake();
            instance = this;
            if (Application.isPlaying)
            {
                // Passing true includes inactive children, so windows that start hidden are
                // registered too. If two windows share a type name, only the first one found is
                // kept.
                BaseWindow[] componentsInChildren = base.transform.GetComponentsInChildren<BaseWindow>(true);
                foreach (BaseWindow window in componentsInChildren)
                {
                    if (!this._windows.ContainsKey(window.GetType().Name))
                    {
                        this._windows.Add(window.GetType().Name, window);
                    }
                }
                this._cachedBackCollider = UnityEngine.Object.Instantiate<GameObject>(this.backColliderPrefab);
                this._cachedBackCollider.SetActive(false);
                this._cachedBackCollider.transform.parent = base.transform;
                this._cachedBackCollider.transform.localScale = new Vector3(1500f, 1000f, 1f);
                this._cachedBackCollider.transform.localPosition = new Vector3(0f, 0f, 1f);
            }
        }

        public bool IsWindowActive()
        {
            return (this._windowStack.Count > 0);
        }

        /// <summary>
        /// Returns true only if the top window handled the back press. The window must allow
        /// closing by the user and must not restrict the back button. Until the tutorial is
        /// complete, it must also not restrict the back button during the tutorial. Returns false
        /// when the stack is empty or the press is refused, so the caller can handle it.
        /// </summary>
        public bool OnCloseButtonPressed()
        {
            if (this._windowStack.Count > 0)
            {
                BaseWindow curWindow = this.curWindow;
                if ((curWindow.enableCloseByUser && (Main.instance.myPlayerDataManager.isTutorialComplete || !curWindow.restrictBackButtonInTutorial)) && !curWindow.restrictBackButton)
                {
                    curWindow.BackButton();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Closes and hides every stacked window from the top down without re-initializing any of
        /// them, then re-enables game input and hides the collider.
        /// </summary>
        public void PopAllWindow()
        {
            if (!this.ignoreWindowPop)
            {
                while (this._windowStack.Count > 0)
                {
                    WindowContainer container = this._windowStack.ElementAt<WindowContainer>((this._windowStack.Count - 1));
                    this._windowStack.RemoveAt((this._windowStack.Count - 1));
                    BaseWindow windowByType = GetWindowByType(container.windowType.Name) as BaseWindow;
                    windowByType.Close();
                    windowByType.gameObject.SetActive(false);
                    windowByType.GetComponent<UIPanel>().Refresh();
                }
                JGUI.instance.isGameInputAllowed = true;
                this._cachedBackCollider.SetActive(false);
            }
        }

        public void PopWindow(Type targetWindowType = null)
        {
            if (!this.ignoreWindowPop)
            {
                if (this._windowStack.Count != 0)
                {
                    if (targetWindowType == null)
                    {
                        WindowContainer container = this._windowStack.ElementAt<WindowContainer>((this._windowStack.Count - 1));
                        this._windowStack.RemoveAt((this._windowStack.Count - 1));
                        BaseWindow windowByType = GetWindowByType(container.windowType.Name) as BaseWindow;
                        windowByType.Close();
                        windowByType.gameObject.SetActive(false);
                        windowByType.GetComponent<UIPanel>().Refresh();
                        // If no window is left, control returns to the game. Otherwise the window
                        // below is shown again and re-initialized with its stored argument, which
                        // may have been changed through SetWindowContainerArgument.
                        if (this._windowStack.Count == 0)
                        {
                            JGUI.instance.isGameInputAllowed = true;
                            this._cachedBackCollider.SetActive(false);
                            this._cachedBackCollider.GetComponent<UIPanel>().Refresh();
                        }
                        else
                        {
                            WindowContainer previousContainer = this._windowStack.ElementAt<WindowContainer>((this._windowStack.Count - 1));
                            BaseWindow previousWindow = GetWindowByType(previousContainer.windowType.Name) as BaseWindow;
                            previousWindow.gameObject.SetActive(true);
                            previousWindow.Init(previousContainer.windowInitArg);
                            previousWindow.GetComponent<UIPanel>().Refresh();
                        }
                    }
                    else
                    {
                        // Pops entries until the new top is of the target type, and the target
                        // window itself stays on the stack. For example, with stack A, B, C and
                        // target A, C is closed. B is removed without a Close call because it is
                        // already inactive, and then A is shown and initialized. If no entry has
                        // the target type, the stack is emptied and game input is restored.
                        while (this._windowStack.Count > 0)
                        {
                            WindowContainer topContainer = this._windowStack.ElementAt<WindowContainer>((this._windowStack.Count - 1));
                            this._windowStack.RemoveAt((this._windowStack.Count - 1));
                            BaseWindow windowByType = GetWindowByType(topContainer.windowType.Name) as BaseWindow;
                            if (windowByType.gameObject.activeSelf)
                            {
                                windowByType.Close();
                                windowByType.gameObject.SetActive(false);
                                windowByType.GetComponent<UIPanel>().Refresh();
                            }
                            if (this._windowStack.Count == 0)
                            {
                                JGUI.instance.isGameInputAllowed = true;
                                this._cachedBackCollider.SetActive(false);
                                this._cachedBackCollider.GetComponent<UIPanel>().Refresh();
                                return;
                            }
                            topContainer = this._windowStack.ElementAt<WindowContainer>((this._windowStack.Count - 1));
                            windowByType = GetWindowByType(topContainer.windowType.Name) as BaseWindow;
                            if (windowByType.GetType() == targetWindowType)
                            {
                                windowByType.gameObject.SetActive(true);
                                windowByType.Init(topContainer.windowInitArg);
                                windowByType.GetComponent<UIPanel>().Refresh();
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null without changing anything if the top window is already T. Otherwise the top
        /// window is hidden, and the stack keeps it so it can be shown again on pop.
        /// </summary>
        public T PushWindow<T>(object windowInitArg = null, bool backColliderActive = true) where T : BaseWindow
        {
            if (this._windowStack.Count > 0)
            {
                WindowContainer windowContainer = this._windowStack.ElementAt<WindowContainer>((this._windowStack.Count - 1));
                BaseWindow window = GetWindowByType(windowContainer.windowType.Name) as BaseWindow;
                BaseWindow target = this.GetWindow<T>();
                if (window == target)
                {
                    return default(T);
                }
                if (window.gameObject.activeInHierarchy)
                {
                    window.gameObject.SetActive(false);
                    window.Close();
                }
                // An earlier entry of the same type is removed so that the window moves to the top
                // instead of appearing twice. The break is needed because a List cannot be
                // enumerated again after it is changed.
                foreach (WindowContainer container in this._windowStack)
                {
                    if (container.windowType == target.GetType())
                    {
                        this._windowStack.Remove(container);
                        break;
                    }
                }
            }
            BaseWindow instance = this.GetWindow<T>();
            instance.gameObject.SetActive(true);
            instance.Init(windowInitArg);
            instance.GetComponent<UIPanel>().Refresh();
            // Game input stays blocked for as long as any window is stacked. backColliderActive
            // only decides whether the collider shows behind this window.
            JGUI.instance.isGameInputAllowed = false;
            this._cachedBackCollider.SetActive(backColliderActive);
            this._cachedBackCollider.GetComponent<UIPanel>().Refresh();
            WindowContainer item = new WindowContainer(instance.GetType(), windowInitArg);
            this._windowStack.Add(item);
            return (instance as T);
        }

        /// <summary>
        /// Replaces the stored argument of the first entry whose type matches the top window, so
        /// the window gets that argument when it is re-initialized after a pop. With an empty stack
        /// the loop body never runs and nothing changes.
        /// </summary>
        public void SetCurrentWindowContainerArgument(object initArg)
        {
            WindowContainer container = null;
            BaseWindow curWindow = this.curWindow;
            foreach (WindowContainer candidate in this._windowStack)
            {
                if (candidate.windowType == curWindow.GetType())
                {
                    container = candidate;
                    break;
                }
            }
            if (container != null)
            {
                container.windowInitArg = initArg;
            }
        }

        /// <summary>
        /// Matches by the window's runtime type and updates only the first entry found. Does
        /// nothing if the window is not stacked.
        /// </summary>
        public void SetWindowContainerArgument(BaseWindow targetWindow, object initArg)
        {
            WindowContainer container = null;
            foreach (WindowContainer candidate in this._windowStack)
            {
                if (candidate.windowType == targetWindow.GetType())
                {
                    container = candidate;
                    break;
                }
            }
            if (container != null)
            {
                container.windowInitArg = initArg;
            }
        }

        /// <summary>
        /// Returns null both when the window is not stacked and when its stored argument is null.
        /// </summary>
        public object GetWindowContainerArgument(BaseWindow targetWindow)
        {
            WindowContainer container = null;
            foreach (WindowContainer candidate in this._windowStack)
            {
                if (candidate.windowType == targetWindow.GetType())
                {
                    container = candidate;
                    break;
                }
            }
            if (container != null)
            {
                return container.windowInitArg;
            }
            return null;
        }

        public int count =>
            this._windowStack.Count;

        /// <summary>
        /// Resolves the top entry to its registered window by type name. Returns null when no
        /// window is open.
        /// </summary>
        public BaseWindow curWindow
        {
            get
            {
                if (this._windowStack.Count > 0)
                {
                    return (GetWindowByType(this._windowStack.ElementAt<WindowContainer>((this._windowStack.Count - 1)).windowType.Name) as BaseWindow);
                }
                return null;
            }
        }

        /// <summary>
        /// Clears the static reference so the destroyed manager is no longer reachable through
        /// instance.
        /// </summary>
        protected void OnDestroy()
        {
            base.OnDestroy();
            instance = null;
        }

        /// <summary>
        /// Stack entry pairing a window type with the argument given to Init. The argument can be
        /// changed after the push, and the new value is used when the window is re-initialized.
        /// </summary>
        public class WindowContainer
        {
            public WindowContainer(Type windowType, object windowInitArg)
            {
                this.windowType = windowType;
                this.windowInitArg = windowInitArg;
            }

            public object windowInitArg { get; set; }

            public System.Type windowType { get; set; }
        }
    }
}
