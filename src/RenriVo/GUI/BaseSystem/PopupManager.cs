/*
 * Keeps an ordered list of popup types with the argument each was queued with; index 0 is the
 * popup being shown, and later entries wait their turn. Enqueue either puts a SYSTEM popup at the
 * front, hiding the current one, or appends a NORMAL popup, and Dequeue closes the front popup and
 * re-initialises the next one with its stored argument. The popupActive flag, changed through
 * SetPopupActive, decides whether NORMAL popups and the shared back collider are visible, while
 * SYSTEM popups always show. Game input on JGUI is switched off whenever a popup is put up or
 * reapplied, and is switched back on only when the list empties and WindowManager reports no open
 * windows. Popup instances are registered in Awake by their type name, and the ShowMessage helpers
 * build argument objects that can wrap button handlers so a press dequeues first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.AssistantSystem.J;
using RenriVo.GUI.Popup;

namespace RenriVo.GUI.BaseSystem
{
    [ExecuteInEditMode]
    public class PopupManager : UILoadManager
    {
        #region Private structs.
        /// <summary>
        /// One queue entry: the popup's runtime type plus the argument it was enqueued with, kept
        /// so the popup can be re-initialised when it comes back to the front.
        /// </summary>
        private struct PopupContainer
        {
            public Type type;
            public object arg;

            public PopupContainer(Type type, object arg)
            {
                this.type = type;
                this.arg = arg;
            }
        }

        /// <summary>
        /// Wraps a user button handler so that a press first dequeues the front popup through the
        /// static instance and then calls the handler; a null handler casts to a null Delegate, and
        /// ButtonTouched then only dequeues.
        /// </summary>
        private class PopupAutoCloseDelegate<DelegateType>
        {
            private Delegate _userHandler;
            public PopupAutoCloseDelegate(DelegateType userHandler)
            {
                _userHandler = userHandler as Delegate;
            }

            public void ButtonTouched(object arg)
            {
                instance.Dequeue();
                if (_userHandler != null)
                {
                    // DynamicInvoke calls the wrapped delegate late-bound, passing the button's
                    // arg as its single argument.
                    _userHandler.DynamicInvoke(arg);
                }
            }
        }
        #endregion Private structs.

        /// <summary>
        /// Index 0 is the front of the queue, the popup that is shown or would be shown.
        /// </summary>
        private const int FIRST_INDEX = 0;
        
        /// <summary>
        /// Set in Awake and cleared in OnDestroy; PopupAutoCloseDelegate reaches the manager only
        /// through this field.
        /// </summary>
        public static PopupManager instance;
        /// <summary>
        /// While false, a NORMAL popup at the front and the back collider are kept inactive; SYSTEM
        /// popups ignore this flag.
        /// </summary>
        public bool popupActive { get; private set; }

        /// <summary>
        /// Instantiated once in Awake into _cachedBackCollider, which is shown together with the
        /// front popup and hidden when the queue empties.
        /// </summary>
        public GameObject backColliderPrefab;
		private GameObject _cachedBackCollider;

		/// <summary>
		/// SYSTEM entries are inserted at index 0 when the list is not empty, and NORMAL entries
		/// are always appended, so older entries wait behind newer SYSTEM ones.
		/// </summary>
		private List<PopupContainer> _popupList = new List<PopupContainer> ();

        public BasePopup curPopup
        {
            get
            {
				// ElementAt(0) on an empty list throws, so callers must know a popup is queued
				// before reading this.
				return GetPopupByType(_popupList.ElementAt(FIRST_INDEX).type);
            }
        }

        /// <summary>
        /// The base loader is given BasePopup as the window type it handles.
        /// </summary>
        public PopupManager() : base(typeof(BasePopup))
		{
        }

        /// <summary>
        /// Enqueue a popup.
        /// </summary>
        /// <typeparam name="T">Generic Popup type.</typeparam>
        /// <param name="popupType">SYSTEM popup is showed at once in front of the existing popups, while NORMAL popups are added to the end of the queue.</param>
        public void Enqueue<T>(object arg = null, BasePopup.PopupType popupType = BasePopup.PopupType.NORMAL) where T : BasePopup
        {
            if (_popupList.Count > 0)
            {
                // The current front popup is closed and deactivated but stays in the list, moving
                // to index 1 once the new entry is inserted, so Dequeue can bring it back later
                // with its original arg.
                if (popupType == BasePopup.PopupType.SYSTEM)
                {
                    // A new SYSTEM popup goes in front of the existing popups, which stay hidden behind it.
                    PopupContainer firstPopupInList = _popupList.ElementAt(FIRST_INDEX);
                    BasePopup firstPopup = GetPopupByType(firstPopupInList.type);
                    if (firstPopup == null)
                    {
                        // If the front popup cannot be found, the new popup is not queued at all.
                        return;
                    }

                    if (firstPopup.gameObject.activeSelf == true)
                    {
                        firstPopup.Close();
                        firstPopup.gameObject.SetActive(false);
                    }

                    // we hide the first popup in the list and put the new popup in the first index of the list.
                    BasePopup newPopup = GetPopup<T>() as T;
                    if (newPopup == null)
                    {
                        return;
                    }

					newPopup.gameObject.SetActive(true);
					newPopup.popupType = BasePopup.PopupType.SYSTEM;
					newPopup.Init(arg);
                    newPopup.GetComponent<UIPanel>().Refresh();

                    // A SYSTEM popup shows regardless of popupActive, so input is blocked and the
                    // collider shown unconditionally.
                    JGUI.instance.isGameInputAllowed = false;
                    _cachedBackCollider.SetActive(true);
                    _cachedBackCollider.gameObject.GetComponent<UIPanel>().Refresh();

                    PopupContainer newPopupInList = new PopupContainer(newPopup.GetType(), arg);
                    _popupList.Insert(FIRST_INDEX, newPopupInList);
                }
                else if (popupType == BasePopup.PopupType.NORMAL)
                {
                    // A NORMAL popup behind others is only recorded, not initialised or shown;
                    // Init runs with the stored arg when Dequeue brings it to the front.
                    BasePopup newPopup = GetPopup<T>() as T;
                    if (newPopup == null)
                    {
                        return;
                    }

                    newPopup.popupType = BasePopup.PopupType.NORMAL;

                    PopupContainer newPopupInList = new PopupContainer(newPopup.GetType(), arg);
                    _popupList.Add(newPopupInList);
                }
            }
            else
            {
				// Empty queue: the SYSTEM popup becomes the only entry and is shown at once.
				if (popupType == BasePopup.PopupType.SYSTEM)
				{
                    BasePopup newPopup = GetPopup<T>() as T;
                    if (newPopup == null)
                    {
                        return;
                    }

					newPopup.gameObject.SetActive(true);
					newPopup.popupType = BasePopup.PopupType.SYSTEM;
					newPopup.Init(arg);
                    newPopup.GetComponent<UIPanel>().Refresh();

					JGUI.instance.isGameInputAllowed = false;
					_cachedBackCollider.SetActive (true);
                    _cachedBackCollider.gameObject.GetComponent<UIPanel>().Refresh();

                    PopupContainer newPopupInList = new PopupContainer(newPopup.GetType(), arg);
					_popupList.Add (newPopupInList);
				}
				else 
				{
                    BasePopup newPopup = GetPopup<T>() as T;
                    if (newPopup == null)
                    {
                        return;
                    }

					// An empty-queue NORMAL popup is initialised and becomes the front, but is
					// visible only if popupActive; e.g. with popupActive false the popup and
					// collider stay hidden while input is still blocked, until
					// SetPopupActive(true) shows them.
					newPopup.gameObject.SetActive(popupActive);	
					newPopup.popupType = BasePopup.PopupType.NORMAL;
					newPopup.Init(arg);
                    newPopup.GetComponent<UIPanel>().Refresh();

					JGUI.instance.isGameInputAllowed = false;
					_cachedBackCollider.SetActive (popupActive);
                    _cachedBackCollider.gameObject.GetComponent<UIPanel>().Refresh();

                    PopupContainer newPopupInList = new PopupContainer(newPopup.GetType(), arg);
					_popupList.Add (newPopupInList);
				}
            }
        }

        /// <summary>
        /// Removes the front entry and either tears down the popup layer or brings the next entry
        /// forward.
        /// </summary>
        public void Dequeue()
        {
			if (_popupList.Count == 0)
			{
				return;
			}

            PopupContainer firstPopupInList = _popupList.ElementAt(FIRST_INDEX);
            BasePopup firstPopup = GetPopupByType(firstPopupInList.type);
            if (firstPopup == null)
            {
                // When the lookup fails the entry is not removed, so the queue keeps it at the
                // front.
                return;
            }

            firstPopup.Close();
            firstPopup.gameObject.SetActive(false);
            firstPopup.gameObject.GetComponent<UIPanel>().Refresh();

            // Removed only after Close, so the popup is still the front entry while it closes.
            _popupList.RemoveAt(FIRST_INDEX);

			if (_popupList.Count == 0)
			{
				// Input comes back only if WindowManager exists and reports zero windows;
				// otherwise the flag is left false, while the collider is hidden either way.
				if (WindowManager.instance != null && WindowManager.instance.count == 0)
				{
					JGUI.instance.isGameInputAllowed = true;
				}

				_cachedBackCollider.SetActive (false);
                _cachedBackCollider.GetComponent<UIPanel>().Refresh();
			}
			else
			{
				// E.g. NORMAL A is shown and SYSTEM B is enqueued, giving [B, A]; dequeuing B
				// re-inits A with its original arg and shows it if popupActive. The collider and
				// input flag are left as they were in this branch.
				PopupContainer firstPopupRemainInTheList = _popupList.ElementAt(FIRST_INDEX);
                BasePopup firstPopupRemainInList = GetPopupByType(firstPopupRemainInTheList.type);
                if (firstPopupRemainInList == null)
                {
                    return;
                }

				// A NORMAL popup is shown only while popupActive is true, and Init resets it with
				// the arg it was queued with.
				firstPopupRemainInList.gameObject.SetActive(firstPopupRemainInList.popupType == BasePopup.PopupType.SYSTEM || popupActive);
				firstPopupRemainInList.Init(firstPopupRemainInTheList.arg);
                firstPopupRemainInList.GetComponent<UIPanel>().Refresh();
			}
		}

        /// <summary>
        /// Closes entries front to back until the list is empty, then applies the same input and
        /// collider reset as Dequeue.
        /// </summary>
        public void Clear()
        {
			while (_popupList.Count > 0)
            {
				PopupContainer firstPopupInList = _popupList.ElementAt(FIRST_INDEX);
                BasePopup firstPopup = GetPopupByType(firstPopupInList.type);
                if (firstPopup == null)
                {
                    // A failed lookup returns at once, leaving the remaining entries queued and
                    // skipping the input and collider reset below.
                    return;
                }

                firstPopup.Close();
                firstPopup.gameObject.SetActive(false);
                firstPopup.GetComponent<UIPanel>().Refresh();

				_popupList.RemoveAt(FIRST_INDEX);
            }

			if (WindowManager.instance != null && WindowManager.instance.count == 0)
			{
				JGUI.instance.isGameInputAllowed = true;
			}
			
			_cachedBackCollider.SetActive (false);
            _cachedBackCollider.GetComponent<UIPanel>().Refresh();
        }

        /// <summary>
        /// Stores the flag and reapplies it to the front popup, re-running Init with its stored arg
        /// on every call even if the popup was already showing.
        /// </summary>
        public void SetPopupActive(bool active)
        {
            popupActive = active;

            if (_popupList.Count == 0)
            {
                return;
            }

            PopupContainer firstPopupInList = _popupList.ElementAt(FIRST_INDEX);
            BasePopup firstPopup = GetPopupByType(firstPopupInList.type);
			// Branches on the popupType stored on the popup instance by Enqueue, not on the queue
			// entry.
			if (firstPopup.popupType == BasePopup.PopupType.SYSTEM)
			{
				firstPopup.gameObject.SetActive(true);
				firstPopup.Init(firstPopupInList.arg);
                firstPopup.GetComponent<UIPanel>().Refresh();

				JGUI.instance.isGameInputAllowed = false;
				_cachedBackCollider.SetActive (true);
                _cachedBackCollider.gameObject.GetComponent<UIPanel>().Refresh();
			}
			else
			{
				firstPopup.gameObject.SetActive (popupActive);
				firstPopup.Init(firstPopupInList.arg);
                firstPopup.GetComponent<UIPanel>().Refresh();

				// Input stays blocked even when active is false and the NORMAL popup is hidden;
				// only Dequeue and Clear turn it back on.
				JGUI.instance.isGameInputAllowed = false;
				_cachedBackCollider.SetActive (popupActive);
                _cachedBackCollider.gameObject.GetComponent<UIPanel>().Refresh();
			}
        }

        private BasePopup GetPopup<T>() where T : BasePopup
        {
			return GetPopupByType (typeof(T));
        }

		/// <summary>
		/// Looks up by the type's simple Name, the same key Awake registers under, so two popup
		/// classes sharing a Name would map to one registered instance.
		/// </summary>
		private BasePopup GetPopupByType(Type popupType)
		{
            return GetWindowByType(popupType.Name) as BasePopup;
        }

        /// <summary>
        /// Check whether a popup is active.
        /// </summary>
        /// <returns><c>true</c>, if active, <c>false</c> otherwise.</returns>
        public bool IsPopupActive()
        {
            // Only the front entry is checked; a queued NORMAL popup kept hidden by popupActive
            // false counts as not active.
            bool popupIsActive = false;

            if (_popupList.Count > 0)
            {
                PopupContainer firstPopupInList = _popupList.ElementAt(FIRST_INDEX);
				BasePopup firstPopup = GetPopupByType (firstPopupInList.type);
                if (firstPopup.gameObject.activeSelf)
                {
                    popupIsActive = true;
                }
            }

            return popupIsActive;
        }

		/// <summary>
		/// Handles the back button for the first popup in the queue.
		/// </summary>
		/// <returns><c>true</c>, if triggered for the active popup, <c>false</c> otherwise.</returns>
		public bool OnCloseButtonPressed()
		{
			// Only the front popup is offered the back press; true means BackButton was invoked,
			// false means the press was not handled here.
			if (_popupList.Count > 0)
			{
                PopupContainer firstPopupInList = _popupList[FIRST_INDEX];
				BasePopup firstPopup = GetPopupByType(firstPopupInList.type);
                if (firstPopup.enableCloseByUser)
                {
                    // Before the tutorial is complete, popups flagged restrictBackButtonInTutorial
                    // ignore the back button.
                    if(Main.instance.myPlayerDataManager.isTutorialComplete || !firstPopup.restrictBackButtonInTutorial)
                    {
                        firstPopup.BackButton();
                        return true;
                    }
                }
			}

			return false;
		}
		
		/// <summary>
		/// Shows the message wit an OK button.
		/// </summary>
		/// <param name="title">Title.</param>
		/// <param name="msg">Message.</param>
		/// <param name="clickHandler">Click handler.</param>
		/// <param name="popupType">Popup type.</param>
		/// <param name="autoClose">If set to <c>true</c> auto close.</param>
        public void ShowMessageOK(LocalizationSystem.LocalizationType title, LocalizationSystem.LocalizationType msg, OneButtonPopup.OneButtonClickDelegate clickHandler = null, BasePopup.PopupType popupType = BasePopup.PopupType.NORMAL, bool autoClose = true, bool disableCloseButton = false)
		{
			// Resolves both localization keys to text and forwards every other option unchanged to
			// the string overload.
			ShowMessageOK(LocalizationSystem.LocalizationTable.instance.GetString(title), 
				LocalizationSystem.LocalizationTable.instance.GetString(msg),
				clickHandler, popupType, autoClose, disableCloseButton);
		}
		
		/// <summary>
		/// Shows the message wit an OK button.
		/// </summary>
		/// <param name="title">Title.</param>
		/// <param name="msg">Message.</param>
		/// <param name="clickHandler">Click handler - invoked after the popup is dequeued when auto close is set.</param>
		/// <param name="popupType">Popup type.</param>
		/// <param name="autoClose">If set to <c>true</c> auto close.</param>
        public void ShowMessageOK(string title, string msg, OneButtonPopup.OneButtonClickDelegate clickHandler = null, BasePopup.PopupType popupType = BasePopup.PopupType.NORMAL, bool autoClose = true, bool disableCloseButton = false)
        {
            NguiController.instance.HideProgressDialog(false);
            OneButtonPopup.InitArguments args = new OneButtonPopup.InitArguments();
            args.titleText = title;
            args.descText = msg;
            args.resourceType = BasePopup.ResourceType.NONE;
            args.buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm);
            // With autoClose, a press dequeues the popup and then runs clickHandler, even a null
            // one; without it the raw handler is used and this manager does not dequeue on the
            // press.
            if (autoClose)
            {
                args.buttonClickHandler = new PopupAutoCloseDelegate<OneButtonPopup.OneButtonClickDelegate>(clickHandler).ButtonTouched;
            }
            else
            {
                args.buttonClickHandler = clickHandler;
            }
            args.disableClose = disableCloseButton;
            // popupType decides between showing at the front and waiting at the back of the queue.
            Enqueue<OneButtonPopup>(args, popupType);
        }

		/// <summary>
		/// Shows the message with yes and no button.
		/// </summary>
		/// <param name="title">Title.</param>
		/// <param name="msg">Message.</param>
		/// <param name="yesHandler">Yes handler.</param>
		/// <param name="noHandler">No handler.</param>
		/// <param name="popupType">Popup type.</param>
		/// <param name="autoClose">If set to <c>true</c> auto close.</param>
        public void ShowMessageYesNo(LocalizationSystem.LocalizationType title, LocalizationSystem.LocalizationType msg, TwoButtonPopup.ButtonClickDelegate yesHandler = null, TwoButtonPopup.ButtonClickDelegate noHandler = null, BasePopup.PopupType popupType = BasePopup.PopupType.NORMAL, bool autoClose = true, bool disableCloseButton = false)
		{
			// Resolves both localization keys to text and forwards every other option unchanged to
			// the string overload.
			ShowMessageYesNo(LocalizationSystem.LocalizationTable.instance.GetString(title),
				LocalizationSystem.LocalizationTable.instance.GetString(msg),
				yesHandler, noHandler, popupType, autoClose, disableCloseButton);
		}

		/// <summary>
		/// Shows the message with yes and no button.
		/// </summary>
		/// <param name="title">Title.</param>
		/// <param name="msg">Message.</param>
		/// <param name="yesHandler">Yes handler.</param>
		/// <param name="noHandler">No handler.</param>
		/// <param name="popupType">Popup type.</param>
		/// <param name="autoClose">If set to <c>true</c> auto close.</param>
        public void ShowMessageYesNo(string title, string msg, TwoButtonPopup.ButtonClickDelegate yesHandler = null, TwoButtonPopup.ButtonClickDelegate noHandler = null, BasePopup.PopupType popupType = BasePopup.PopupType.NORMAL, bool autoClose = true, bool disableCloseButton = false)
        {
            NguiController.instance.HideProgressDialog(false);
            TwoButtonPopup.InitArguments args = new TwoButtonPopup.InitArguments();
            args.titleText = title;
            args.descText = msg;
            args.resourceType = BasePopup.ResourceType.NONE;
            args.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroRequestPopup_Yes);
            args.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroRequestPopup_No);
            // Each button gets its own wrapper, so whichever is pressed dequeues once and then
            // runs its own handler.
            if (autoClose)
            {
                args.firstButtonClickHandler = new PopupAutoCloseDelegate<TwoButtonPopup.ButtonClickDelegate>(yesHandler).ButtonTouched;
                args.secondButtonClickHandler = new PopupAutoCloseDelegate<TwoButtonPopup.ButtonClickDelegate>(noHandler).ButtonTouched;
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
		/// Show review popup.
		/// </summary>
		public void ShowReviewBeforePopup()
		{
            // The review popup needs the server's reviewFlag, a player who has not reviewed and a
            // completed tutorial.
            if(!JWWW.instance.serverMessage.reviewFlag)
            {
                return;
            }

			if (Main.instance.myPlayerDataManager.playerData.basicData.isReviewed || 
                !Main.instance.myPlayerDataManager.isTutorialComplete)
			{
				return;
			}//if

			// PlayerPrefs.GetInt returns 0 for a missing key, so the first check ever enqueues
			// without any time test; neither this count nor the time key is written here.
			int reviewShowedCount = PlayerPrefs.GetInt ("REVIEW_SHOWED_COUNT");
			if (reviewShowedCount == 0)
			{
				Enqueue<ReviewPopup> (true, BasePopup.PopupType.NORMAL);
				return;
			}//if

			// A missing or empty stored time leaves elapsedHours at 0; a non-numeric string makes
			// long.Parse throw.
			string reviewPopupShowedTimeString = PlayerPrefs.GetString ("REVIEW_SHOWED_TIME");
			int elapsedHours = 0;
			if(!string.IsNullOrEmpty(reviewPopupShowedTimeString))
			{
				long reviewPopupShowedTime = long.Parse(reviewPopupShowedTimeString);
				elapsedHours = JWWW.instance.serverTimestamp.GetElapsedHourFromTimestamp(reviewPopupShowedTime);
			}//if
			// reviewDelayTime is compared as is against elapsedHours; e.g. with a delay of 3, a
			// count below the configured maximum and 5 elapsed hours, the popup is enqueued.
			int delayedDays = ConfigDataTable.instance.reviewDelayTime;
			if (Main.instance.myPlayerDataManager.playerData.basicData.isReviewed == false &&
				reviewShowedCount < ConfigDataTable.instance.reviewPopupMaxCount && 
				elapsedHours >= delayedDays)
			{
				Enqueue<ReviewPopup> (true, BasePopup.PopupType.NORMAL);
			}//if
		}

		/// <summary>
		/// Shows the review popup in its after-review state.
		/// </summary>
		public void ShowReviewAfterPopup()
		{
			Enqueue<ReviewPopup> (false, BasePopup.PopupType.NORMAL);
		}

        /// <summary>
        /// Called when the script instance is being loaded.
        /// </summary>
        private new void Awake()
        {
            // Runs the base setup first; instance is assigned even in edit mode because of
            // ExecuteInEditMode.
            base.Awake();

            instance = this;

            // Registration and collider creation happen only in play mode, so in edit mode
            // _cachedBackCollider stays unset.
            if (Application.isPlaying)
            {
                popupActive = false;

                // Passing true includes inactive children, so popups hidden in the scene are
                // registered too.
                BasePopup[] popupInChildren = transform.GetComponentsInChildren<BasePopup>(true);
                foreach (BasePopup popup in popupInChildren)
                {
                    // The first popup found for a type name is kept and later ones with the same
                    // name are ignored.
                    if (!_windows.ContainsKey(popup.GetType().Name))
                    {
                        _windows.Add(popup.GetType().Name, popup);
                    }
                }

                // The collider starts hidden, is parented under the manager and then scaled to
                // 1500 by 1000 with a local z of 1.
                _cachedBackCollider = Instantiate(backColliderPrefab) as GameObject;
                _cachedBackCollider.SetActive(false);

                _cachedBackCollider.transform.parent = transform;
                _cachedBackCollider.transform.localScale = new Vector3(1500, 1000, 1);
                _cachedBackCollider.transform.localPosition = new Vector3(0, 0, 1);
                
            }
        }

        /// <summary>
        /// This function is called when the MonoBehaviour will be destroyed.
        /// </summary>
        protected void OnDestroy()
        {
            // Base cleanup runs first, then the static reference is cleared so
            // PopupAutoCloseDelegate no longer reaches a destroyed manager.
            base.OnDestroy();
            instance = null;
        }

    }
}
