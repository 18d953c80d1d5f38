/*
 * Keeps an ordered list of popups whose first entry is the current one, and drives their
 * visibility, a shared back collider and the game-input flag. SYSTEM popups go to the front at
 * once and hide the popup they displace. NORMAL popups are appended, wait their turn, and are
 * shown only while popupActive is set. Dequeue closes the front entry and re-initialises the next
 * one from its stored argument, so a displaced popup comes back with the same data. Popups are
 * looked up by type name in the window table filled in Awake.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using LocalizationSystem;

[ExecuteInEditMode]
public class PopupManager : UILoadManager
{
    ///////////////////////////////////////////////////////////////////////
    //// Typedefs                                                        //
    ///////////////////////////////////////////////////////////////////////
    private class PopupAutoCloseDelegate<DelegateType>
    where DelegateType : class
    {
        /// <summary>
        /// Held as a plain Delegate so one wrapper class serves every handler type; the 'as' cast
        /// yields null for a null handler, which ButtonTouched skips.
        /// </summary>
        private Delegate _userHandler;

        public PopupAutoCloseDelegate(DelegateType userHandler)
        : base()
        {
            _userHandler = (userHandler as Delegate);
        }

        /// <summary>
        /// Dequeues the front popup before calling the caller's handler, so a handler that enqueues
        /// another popup sees the closed one already gone; e.g. with one popup queued, a NORMAL
        /// popup enqueued from the handler lands in an empty list and is shown at once if
        /// popupActive is set.
        /// </summary>
        public void ButtonTouched(object arg)
        {
             instance.Dequeue();

            if (_userHandler != null)
                _userHandler.DynamicInvoke(arg);
        }
    }

    /// <summary>
    /// One queue entry: the popup's concrete type, used to find its instance by name, and the
    /// argument passed to Init each time the entry becomes the front.
    /// </summary>
    private struct PopupContainer
    {
        ///////////////////////////////////////////////////////////////////////
        //// Definitions                                                     //
        ///////////////////////////////////////////////////////////////////////
        public Type type;
        public object arg;

        public PopupContainer(Type type, object arg)
        {
            this.type = type;
            this.arg = arg;
        }
    }

    ///////////////////////////////////////////////////////////////////////
    //// Constants                                                       //
    ///////////////////////////////////////////////////////////////////////
    private const int FIRST_INDEX = 0;

    ///////////////////////////////////////////////////////////////////////
    //// Variables                                                       //
    ///////////////////////////////////////////////////////////////////////
    public GameObject backColliderPrefab;
    /// <summary>
    /// Instantiated from backColliderPrefab in Awake and parented under this manager; shown along
    /// with visible popups and hidden when the list empties.
    /// </summary>
    private GameObject _cachedBackCollider;
    /// <summary>
    /// Index 0 is the current popup. SYSTEM entries are inserted at the front and NORMAL entries
    /// appended, so a SYSTEM popup pre-empts the queue while NORMAL ones run first-in first-out.
    /// </summary>
    private List<PopupContainer> _popupList = new List<PopupContainer>();

    /// <summary>
    /// Set in Awake, also in edit mode, and cleared in OnDestroy; PopupAutoCloseDelegate reaches
    /// the manager through it.
    /// </summary>
    public static PopupManager instance;

    ///////////////////////////////////////////////////////////////////////
    //// Constructors                                                    //
    ///////////////////////////////////////////////////////////////////////
    public PopupManager() : base(typeof(BasePopup)) { }

    ///////////////////////////////////////////////////////////////////////
    //// Properties                                                      //
    ///////////////////////////////////////////////////////////////////////
    public bool popupActive
    {
        // When false, NORMAL popups and the back collider are kept inactive though still queued;
        // SYSTEM popups are shown regardless. Awake resets it to false in play mode.
        get; private set;
    }

    public BasePopup curPopup
    {
        get
        {
            // Looks up the front entry's popup; ElementAt throws ArgumentOutOfRangeException on an
            // empty list, so this needs at least one queued popup.
            return GetPopupByType(this._popupList.ElementAt(FIRST_INDEX).type);
        }
    }

    ///////////////////////////////////////////////////////////////////////
    //// Methods                                                         //
    ///////////////////////////////////////////////////////////////////////
    public void Enqueue<T>(object arg, BasePopup.PopupType popupType = BasePopup.PopupType.NORMAL) where T : BasePopup
    {
        if (this._popupList.Count > 0)
        {
            //// popupList에 데이터가 들어있을 때 ////
            if (BasePopup.PopupType.SYSTEM == popupType)
            {
                //// SYSTEM POPUP ////
                PopupContainer popup = this._popupList.ElementAt(FIRST_INDEX);
                // If the front popup cannot be found, the SYSTEM popup is not enqueued at all.
                BasePopup prevPopup = GetPopupByType(popup.type);
                if (null == prevPopup)
                    return;

                // Only an active popup is closed; a front NORMAL popup kept hidden by popupActive
                // is left as it is and moves to second place.
                if (prevPopup.gameObject.activeSelf)
                {
                    prevPopup.Close();
                    prevPopup.gameObject.SetActive(false);
                }

                BasePopup newPopup = GetPopup<T>();
                if (null == newPopup)
                    return;

                newPopup.gameObject.SetActive(true);
                newPopup.popupType = BasePopup.PopupType.SYSTEM;
                newPopup.Init(arg);
                newPopup.GetComponent<UIPanel>().Refresh();

                // The back collider may be hidden behind a normal popup held while popupActive is
                // false, so it is shown here too.
                JGUI.instance.isGameInputAllowed = false;
                this._cachedBackCollider.SetActive(true);
                this._cachedBackCollider.gameObject.GetComponent<UIPanel>().Refresh();

                PopupContainer container = new PopupContainer(newPopup.GetType(), arg);
                // Inserting at index 0 pushes the displaced popup to index 1, so the next Dequeue
                // closes this SYSTEM popup and re-initialises the displaced one with its stored
                // arg.
                this._popupList.Insert(0, container);
            }
            else if (BasePopup.PopupType.NORMAL == popupType)
            {
                //// NORMAL POPUP ////
                BasePopup newPopup = GetPopup<T>();
                if (null == newPopup)
                    return;

                newPopup.popupType = BasePopup.PopupType.NORMAL;

                PopupContainer container = new PopupContainer(newPopup.GetType(), arg);
                // Appended without being activated or initialised; Dequeue calls Init with this
                // stored arg when the entry reaches the front.
                this._popupList.Add(container);
            }
        }
        else
        {
            //// popupList에 데이터가 들어있지 않을 때 ////
            if (BasePopup.PopupType.SYSTEM == popupType)
            {
                //// SYSTEM POPUP ////
                BasePopup newPopup = GetPopup<T>();
                if (null == newPopup)
                    return;

                // With an empty list a SYSTEM popup becomes the front and is shown at once,
                // whatever popupActive is.
                newPopup.gameObject.SetActive(true);
                newPopup.popupType = BasePopup.PopupType.SYSTEM;
                newPopup.Init(arg);
                newPopup.GetComponent<UIPanel>().Refresh();

                JGUI.instance.isGameInputAllowed = false;
                this._cachedBackCollider.SetActive(true);
                this._cachedBackCollider.gameObject.GetComponent<UIPanel>().Refresh();

                PopupContainer container = new PopupContainer(newPopup.GetType(), arg);
                this._popupList.Add(container);
            }
            else
            {
                //// NORMAL POPUP ////
                BasePopup newPopup = GetPopup<T>();
                if (null == newPopup)
                    return;

                // Initialised now but visible only if popupActive is true; a later
                // SetPopupActive(true) activates it and the back collider and calls Init again.
                newPopup.gameObject.SetActive(popupActive);
                newPopup.popupType = BasePopup.PopupType.NORMAL;
                newPopup.Init(arg);
                newPopup.GetComponent<UIPanel>().Refresh();

                // Game input is blocked even when the popup stays hidden; this class re-enables it
                // only in Dequeue and Clear once the list is empty.
                JGUI.instance.isGameInputAllowed = false;
                this._cachedBackCollider.SetActive(popupActive);
                this._cachedBackCollider.gameObject.GetComponent<UIPanel>().Refresh();

                PopupContainer container = new PopupContainer(newPopup.GetType(), arg);
                this._popupList.Add(container);
            }
        }
    }

    /// <summary>
    /// Removes the front entry and shows the next one. If the front popup cannot be found, the
    /// entry stays in place and nothing changes.
    /// </summary>
    public void Dequeue()
    {
        if (0 == this._popupList.Count)
            return;

        PopupContainer popup = this._popupList.ElementAt(FIRST_INDEX);
        BasePopup prevPopup = GetPopupByType(popup.type);
        if (null == prevPopup)
            return;

        // Close runs before deactivation and removal, and the popup is hidden even if it was
        // already inactive.
        prevPopup.Close();
        prevPopup.gameObject.SetActive(false);
        prevPopup.gameObject.GetComponent<UIPanel>().Refresh();

        this._popupList.RemoveAt(FIRST_INDEX);

        if (0 == this._popupList.Count)
        {
            // Input is handed back only when WindowManager has no open window; if
            // WindowManager.instance is null, input stays blocked.
            if (null != WindowManager.instance && 0 == WindowManager.instance.count)
                JGUI.instance.isGameInputAllowed = true;

            this._cachedBackCollider.SetActive(false);
            this._cachedBackCollider.GetComponent<UIPanel>().Refresh();

            return;
        }

        popup = this._popupList.ElementAt(FIRST_INDEX);
        BasePopup curPopup = GetPopupByType(popup.type);
        if (null == curPopup)
            return;

        // The new front is shown if it is a SYSTEM popup or popupActive is set. It is
        // re-initialised from its stored arg, so a popup displaced by a SYSTEM popup returns with
        // its original data.
        curPopup.gameObject.SetActive(BasePopup.PopupType.SYSTEM == curPopup.popupType || popupActive);
        curPopup.Init(popup.arg);
        curPopup.GetComponent<UIPanel>().Refresh();
    }

    /// <summary>
    /// Closes and removes entries front to back. If any lookup fails the method returns at once,
    /// leaving that entry and those after it queued and the input flag and back collider unchanged.
    /// </summary>
    public void Clear()
    {
        while (0 < this._popupList.Count)
        {
            PopupContainer popup = this._popupList.ElementAt(FIRST_INDEX);
            BasePopup prevPopup = GetPopupByType(popup.type);
            if (null == prevPopup)
                return;

            prevPopup.Close();
            prevPopup.gameObject.SetActive(false);
            prevPopup.GetComponent<UIPanel>().Refresh();

            this._popupList.RemoveAt(FIRST_INDEX);
        }

        if (null != WindowManager.instance && 0 == WindowManager.instance.count)
            JGUI.instance.isGameInputAllowed = true;

        this._cachedBackCollider.SetActive(false);
        this._cachedBackCollider.GetComponent<UIPanel>().Refresh();
    }

    /// <summary>
    /// Stores the flag, then re-applies it to the front popup only: a SYSTEM front stays visible,
    /// while a NORMAL front and the back collider follow the flag. With a non-empty list, Init is
    /// called again with the stored arg and game input is blocked on every call, even when active
    /// is false.
    /// </summary>
    public void SetPopupActive(bool active)
    {
        popupActive = active;

        if (0 == this._popupList.Count)
            return;

        PopupContainer popup = this._popupList.ElementAt(FIRST_INDEX);
        BasePopup curPopup = GetPopupByType(popup.type);

        if (BasePopup.PopupType.SYSTEM == curPopup.popupType)
        {
            curPopup.gameObject.SetActive(true);
            curPopup.Init(popup.arg);
            curPopup.GetComponent<UIPanel>().Refresh();

            JGUI.instance.isGameInputAllowed = false;

            this._cachedBackCollider.SetActive(true);
            this._cachedBackCollider.gameObject.GetComponent<UIPanel>().Refresh();
        }
        else
        {
            curPopup.gameObject.SetActive(popupActive);
            curPopup.Init(popup.arg);
            curPopup.GetComponent<UIPanel>().Refresh();

            JGUI.instance.isGameInputAllowed = false;

            this._cachedBackCollider.SetActive(popupActive);
            this._cachedBackCollider.gameObject.GetComponent<UIPanel>().Refresh();
        }
    }

    private BasePopup GetPopup<T>() where T : BasePopup
    {
        return GetPopupByType(typeof(T));
    }

    /// <summary>
    /// Popups are keyed by the short type name, matching the keys added in Awake; two popup classes
    /// with the same name in different namespaces share one key.
    /// </summary>
    private BasePopup GetPopupByType(Type popupType)
    {
        return GetWindowByType(popupType.Name) as BasePopup;
    }

    /// <summary>
    /// True only when the list is non-empty and the front popup's GameObject is itself active, so a
    /// NORMAL popup held back by popupActive counts as not active.
    /// </summary>
    public bool IsPopupActive()
    {
        bool ret = false;

        if (0 < this._popupList.Count)
        {
            PopupContainer popup = this._popupList.ElementAt(FIRST_INDEX);
            BasePopup curPopup = GetPopupByType(popup.type);

            if (curPopup.gameObject.activeSelf)
                ret = true;
        }

        return ret;
    }

    /// <summary>
    /// Lets the front popup handle a back press when it allows user closing and either the tutorial
    /// is complete or the popup is not restricted in the tutorial. Returns false otherwise,
    /// including for an empty list.
    /// </summary>
    public bool OnCloseButtonPressed()
    {
        if (0 < this._popupList.Count)
        {
            PopupContainer popup = this._popupList[FIRST_INDEX];
            BasePopup currentPopup = this.GetPopupByType(popup.type);

            if (currentPopup.enableCloseByUser)
            {
                if (Main.instance.myPlayerDataManager.isTutorialComplete || !currentPopup.restrictBackButtonInTutorial)
                {
                    currentPopup.BackButton();

                    return true;
                }
            }
        }

        return false;
    }

    public void ShowMessageOK(LocalizationType title, LocalizationType msg, OneButtonPopup.OneButtonClickDelegate clickHandler = null, BasePopup.PopupType popupType = BasePopup.PopupType.NORMAL, bool autoClose = true, bool disableCloseButton = false)
    {
        // Resolves both localization keys to text and forwards to the string overload.
        ShowMessageOK(LocalizationTable.instance.GetString(title), LocalizationTable.instance.GetString(msg), clickHandler, popupType, autoClose, disableCloseButton);
    }

    public void ShowMessageOK(string title, string msg, OneButtonPopup.OneButtonClickDelegate clickHandler = null, BasePopup.PopupType popupType = BasePopup.PopupType.NORMAL, bool autoClose = true, bool disableCloseButton = false)
    {
        NguiController.instance.HideProgressDialog();

        OneButtonPopup.InitArguments args = new OneButtonPopup.InitArguments();
        args.titleText = title;
        args.descText = msg;
        args.resourceType = BasePopup.ResourceType.NONE;
        args.buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm); ;
        // With autoClose the handler is wrapped so a press dequeues the front popup first and then
        // calls clickHandler, which may be null. Without it the handler is passed as is, and this
        // code does not dequeue on press.
        if (autoClose)
            args.buttonClickHandler = new OneButtonPopup.OneButtonClickDelegate(new PopupAutoCloseDelegate<OneButtonPopup.OneButtonClickDelegate>(clickHandler).ButtonTouched);
        else
            args.buttonClickHandler = clickHandler;
        args.disableClose = disableCloseButton;

        // popupType defaults to NORMAL, so the message shows right away only when nothing is
        // queued and popupActive is true; otherwise it waits in line or, for SYSTEM, jumps to the
        // front.
        Enqueue<OneButtonPopup>(args, popupType);
    }

    public void ShowMessageYesNo(LocalizationType title, LocalizationType msg,
                                 TwoButtonPopup.FirstButtonClickDelegate yesHandler = null, TwoButtonPopup.SecondButtonClickDelegate noHandler = null,
                                 BasePopup.PopupType popupType = BasePopup.PopupType.NORMAL, bool autoClose = true, bool disableCloseButton = false)
    {
        ShowMessageYesNo(LocalizationTable.instance.GetString(title), LocalizationTable.instance.GetString(msg), yesHandler, noHandler, popupType, autoClose, disableCloseButton);
    }

    public void ShowMessageYesNo(string title, string msg,
                                 TwoButtonPopup.FirstButtonClickDelegate yesHandler = null, TwoButtonPopup.SecondButtonClickDelegate noHandler = null,
                                 BasePopup.PopupType popupType = BasePopup.PopupType.NORMAL, bool autoClose = true, bool disableCloseButton = false)
    {
        NguiController.instance.HideProgressDialog();

        TwoButtonPopup.InitArguments args = new TwoButtonPopup.InitArguments();
        args.titleText = title;
        args.descText = msg;
        args.resourceType = BasePopup.ResourceType.NONE;
        args.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroRequestPopup_Yes);
        args.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroRequestPopup_No);
        // Each button gets its own wrapper, so either button dequeues the popup before its handler
        // runs; a null handler still dequeues.
        if (autoClose)
        {
            args.firstButtonClickHandler = new TwoButtonPopup.FirstButtonClickDelegate(new PopupAutoCloseDelegate<TwoButtonPopup.FirstButtonClickDelegate>(yesHandler).ButtonTouched);
            args.secondButtonClickHandler = new TwoButtonPopup.SecondButtonClickDelegate(new PopupAutoCloseDelegate<TwoButtonPopup.SecondButtonClickDelegate>(noHandler).ButtonTouched);
        }
        else
        {
            args.firstButtonClickHandler = yesHandler;
            args.secondButtonClickHandler = noHandler;
        }
        args.disableClose = disableCloseButton;

        Enqueue<TwoButtonPopup>(args, popupType);
    }

    /// <summary>
    /// Queues the pre-review popup only when the server review flag is on, the player has not
    /// reviewed and the tutorial is complete. A stored count of 0 shows it at once, and GetInt
    /// returns 0 for a missing key. Later showings need a count below reviewPopupMaxCount and at
    /// least reviewDelayTime hours since the stored timestamp. E.g. with count 2, max 3 and delay
    /// 24, 30 hours elapsed shows it and 10 does not.
    /// </summary>
    public void ShowReviewBeforePopup()
    {
        if (!JWWW.instance.serverMessage.reviewFlag)
            return;
        if (Main.instance.myPlayerDataManager.playerData.basicData.isReviewed || !Main.instance.myPlayerDataManager.isTutorialComplete)
            return;

        int count = PlayerPrefs.GetInt("REVIEW_SHOWED_COUNT");
        if (count == 0)
            Enqueue<ReviewPopup>(true);
        else
        {
            string lastReviewShowTimeString = PlayerPrefs.GetString("REVIEW_SHOWED_TIME");

            // With no stored time the elapsed hours stay 0, so a later showing passes only if
            // reviewDelayTime is 0 or less; long.Parse throws if the stored string is not a
            // number.
            int lastReviewHourElapsed = 0;
            if (!string.IsNullOrEmpty(lastReviewShowTimeString))
            {
                long lastShowTimestamp = long.Parse(lastReviewShowTimeString);
                lastReviewHourElapsed = JWWW.instance.serverTimestamp.GetElapsedHourFromTimestamp(lastShowTimestamp);
            }

            int reviewDelay = ConfigDataTable.instance.reviewDelayTime;

            if (false == Main.instance.myPlayerDataManager.playerData.basicData.isReviewed &&
                count < ConfigDataTable.instance.reviewPopupMaxCount &&
                lastReviewHourElapsed >= reviewDelay)
            {
                Enqueue<ReviewPopup>(true);
            }
        }
    }

    public void ShowReviewAfterPopup()
    {
        // Passes false as the init argument where ShowReviewBeforePopup passes true, and checks no
        // conditions.
        Enqueue<ReviewPopup>(false);
    }

    ///////////////////////////////////////////////////////////////////////
    //// Unity Methods                                                   //
    ///////////////////////////////////////////////////////////////////////
    void Awake()
    {
        // Under ExecuteInEditMode the base Awake and instance assignment run in the editor too;
        // the popup table and back collider are built only while playing.
        base.Awake();

        instance = this;

        if (!Application.isPlaying)
            return;

        this.popupActive = false;

        // Passing true includes inactive children, so popups hidden in the scene are registered
        // too; only the first popup of each type name is kept.
        BasePopup[] popups = transform.GetComponentsInChildren<BasePopup>(true);
        foreach (BasePopup popup in popups)
        {
            if (!this._windows.ContainsKey(popup.GetType().Name))
                this._windows.Add(popup.GetType().Name, popup);
        }

        // The collider starts inactive and is parented after creation, so its local scale of 1500
        // by 1000 and its z of 1 are set afterwards in the manager's space.
        this._cachedBackCollider = UnityEngine.Object.Instantiate(this.backColliderPrefab) as GameObject;
        this._cachedBackCollider.SetActive(false);
        this._cachedBackCollider.transform.parent = this.transform;
        this._cachedBackCollider.transform.localScale = new Vector3(1500f, 1000f, 1f);
        this._cachedBackCollider.transform.localPosition = new Vector3(0f, 0f, 1f);
    }

    protected void OnDestroy()
    {
        base.OnDestroy();

        instance = null;
    }
}
