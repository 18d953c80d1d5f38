/*
 * Drives one hero entry in a placement list. Init checks the hero and the HeroListComponent on the
 * same GameObject and records whether the hero is a term hero. It then builds the face, level,
 * grade and status badges, and turns the entry's checkbox into a radio button whose click comes
 * back to this component by name and is passed to the caller's delegate. For a term HeroObject,
 * Update redraws the cooltime fill each frame from server time until it is full, then stops.
 * Guardian heroes show temple and queue badges from UpdatePlaceInfo instead of the hero badges.
 */
using UnityEngine;

using RenriVo.AssistantSystem.J;
using RenriVo.Controller;
using Player.Hero;
using Player;

using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components.ListComponent;
using RenriVo.GUI.Windows;

namespace RenriVo.GUI.Components.ListComponentUtility
{
	public class PlaceListButtonMsgHandler : MonoBehaviour
	{
		/// <summary>
		/// The handler receives this component, so the caller can read buttonHeroObject and
		/// heroListComponent from it.
		/// </summary>
		public delegate void PlaceListButtonDelegate(PlaceListButtonMsgHandler handler);
		PlaceListButtonDelegate _placeListButtonHandler;
		
		BaseHeroObject _buttonHeroObject;
		public BaseHeroObject buttonHeroObject
		{
			get
			{
				return _buttonHeroObject;
			}
		}
		
		HeroListComponent _heroListComponent;
		public HeroListComponent heroListComponent
		{
			get
			{
				return _heroListComponent;
			}
		}
		
		/// <summary>
		/// Set true only in CreateButtonLayout, for a HeroObject in HERO_SHIP state that is neither
		/// placed in a temple nor new; Init clears it first.
		/// </summary>
		public bool isDispatchedHero = false;
		/// <summary>
		/// _isTermHero and _isExpiredHero together decide whether Update polls the timer; the two
		/// times are refreshed by GetRemainingTimeRate.
		/// </summary>
		bool _isTermHero = false;
		bool _isExpiredHero = false;
		long _usedTime = 0L;
		long _remainingTime = 0L;
		
		/// <summary>
		/// Returns false for a null hero, a missing HeroListComponent, or a hero that is neither
		/// HeroObject nor GuardianHeroObject, and then skips layout and radio setup. The hero and
		/// handler are stored before the component check.
		/// </summary>
		public bool Init(BaseHeroObject buttonHeroObject, UICircularGrid draggableGrid, BaseHeroObject selectedHeroObejct, PlaceListButtonDelegate placeListButtonHandler)
		{
			if(buttonHeroObject == null) return false;
			
			_buttonHeroObject = buttonHeroObject;
			_placeListButtonHandler = placeListButtonHandler;
			// Flags are reset so a reused entry does not keep the dispatched or expired state of
			// the hero it showed before.
			isDispatchedHero = false;
			_isExpiredHero = false;
			
			_heroListComponent = gameObject.GetComponent<HeroListComponent>();
			if(_heroListComponent == null)
			{
				return false;
			}
			
			// Only term HeroObjects start with the cooltime overlay visible; guardians are never
			// term heroes.
			if(_buttonHeroObject is HeroObject)
			{
				HeroObject heroObject = _buttonHeroObject as HeroObject;
				_isTermHero = heroObject.isTermHeroType;
				_heroListComponent.cooltimeImage.gameObject.SetActive(heroObject.isTermHeroType);
			}
			else if(_buttonHeroObject is GuardianHeroObject)
			{
				_isTermHero = false;
				_heroListComponent.cooltimeImage.gameObject.SetActive(false);
			}
			else
			{
				return false;
			}
			
			CreateButtonLayout(selectedHeroObejct);
			CreateRadiobutton(draggableGrid);
			
			return true;
		}
		
		/// <summary>
		/// For a HeroObject the badge priority is placed in temple, then new, then dispatched,
		/// otherwise hidden. For example, level 30 at max gives the label "Lv30[MAX]".
		/// </summary>
		public void CreateButtonLayout(BaseHeroObject selectedHeroObject)
		{
			_heroListComponent.mainTexture.mainTexture = _buttonHeroObject.heroResourceTable.heroFaceTexture;
			_heroListComponent.mainTexture.MakePixelPerfect();
			_heroListComponent.nameLabel.text = string.Format("Lv{0}", _buttonHeroObject.heroProductTable.level);
			if(_buttonHeroObject.isMaxLevel)
			{
				_heroListComponent.nameLabel.text += "[MAX]";
			}
			_heroListComponent.heroGradeComponent.Init( _buttonHeroObject.heroProductTable, true );
			
			if(_buttonHeroObject is HeroObject)
			{
				HeroObject heroObject = _buttonHeroObject as HeroObject;
				_heroListComponent.newOrPlacedSprite.gameObject.SetActive(true);
				// The hero counts as placed only when it has a temple object and a non-empty
				// temple id.
				if(heroObject.currentBgHeroTemple != null && heroObject.currentBgHeroTempleId != string.Empty)
				{
					_heroListComponent.newOrPlacedSprite.spriteName = "CommonButton_PlaceButton_Normal";
				}
				else if(heroObject.isNewHero)
				{
					_heroListComponent.newOrPlacedSprite.spriteName = "CommonButton_NewButton_Normal";
				}
				else if(heroObject.state == HeroState.HERO_SHIP)
				{
					// A dispatched hero gets a fully covering overlay; for a term hero that has
					// not expired, Update overwrites this fill every frame.
					isDispatchedHero = true;
					_heroListComponent.newOrPlacedSprite.spriteName = "CommonIcon_HeroShip";
					_heroListComponent.cooltimeImage.gameObject.SetActive(true);
					_heroListComponent.cooltimeImage.fillAmount = 1.0f;
				}
				else
				{
					_heroListComponent.newOrPlacedSprite.gameObject.SetActive(false);
				}
				_heroListComponent.queueIndexGo.SetActive(false);
			}
			else if(_buttonHeroObject is GuardianHeroObject)
			{
				// Guardian badges come from UpdatePlaceInfo, and the grade display is hidden for
				// guardians.
				UpdatePlaceInfo();
				_heroListComponent.heroGradeComponent.gameObject.SetActive(false);
			}
			
			// With a null selection, selectedEffectGo keeps whatever state it already had.
			if(selectedHeroObject != null)
			{
				if(_buttonHeroObject.id == selectedHeroObject.id)
				{
					_heroListComponent.selectedEffectGo.SetActive(true);
				}
				else
				{
					_heroListComponent.selectedEffectGo.SetActive(false);
				}	
			}
		}
		
		/// <summary>
		/// Does nothing for non-guardians. A temple index of "1" to "3" picks the matching guild
		/// symbol, and a queue index of "2" picks CommonIcon_num2. Any other non-empty value shows
		/// the object but keeps its previous sprite name.
		/// </summary>
		public void UpdatePlaceInfo()
		{
			GuardianHeroObject guardianObject = _buttonHeroObject as GuardianHeroObject;
			if(guardianObject != null)
			{
				if(!string.IsNullOrEmpty(guardianObject.currentBgGuardinHeroTempleIndex))
				{
					_heroListComponent.newOrPlacedSprite.gameObject.SetActive(true);
					switch(guardianObject.currentBgGuardinHeroTempleIndex)
					{
					case "1":
						_heroListComponent.newOrPlacedSprite.spriteName = "HudIcon_guildsymbol1";
						break;
					case "2":
						_heroListComponent.newOrPlacedSprite.spriteName = "HudIcon_guildsymbol2";
						break;
					case "3":
						_heroListComponent.newOrPlacedSprite.spriteName = "HudIcon_guildsymbol3";
						break;
					}
				}
				else if(guardianObject.isNewHero)
				{
					_heroListComponent.newOrPlacedSprite.spriteName = "CommonButton_NewButton_Normal";
				}
				else
				{
					_heroListComponent.newOrPlacedSprite.gameObject.SetActive(false);
				}
				
				if(!string.IsNullOrEmpty(guardianObject.currentGuardianHeroQueueIndex))
				{
					_heroListComponent.queueIndexGo.SetActive(true);
					switch(guardianObject.currentGuardianHeroQueueIndex)
					{
					case "1":
						_heroListComponent.queueIndexSprite.spriteName = "CommonIcon_num1";
						break;
					case "2":
						_heroListComponent.queueIndexSprite.spriteName = "CommonIcon_num2";
						break;
					case "3":
						_heroListComponent.queueIndexSprite.spriteName = "CommonIcon_num3";
						break;
					}
				}
				else
				{
					_heroListComponent.queueIndexGo.SetActive(false);
				}
			}
		}
		
		/// <summary>
		/// Hides the image button and shows the checkbox. Children 0 and 1 of the checkbox must be
		/// the tribe and base sprites in that order.
		/// </summary>
		public void CreateRadiobutton(UICircularGrid draggableGrid)
		{
			_heroListComponent.imageButtonGo.SetActive(false);
			_heroListComponent.checkboxGo.SetActive(true);

			if(_buttonHeroObject.state == HeroState.SLEEPING)
			{
				_heroListComponent.sleepingGo.SetActive(true);
			}
			else
			{
				_heroListComponent.sleepingGo.SetActive(false);
			}

			UISprite tribeSprite = _heroListComponent.checkboxGo.transform.GetChild(0).GetComponent<UISprite>();
			UISprite baseSprite = _heroListComponent.checkboxGo.transform.GetChild(1).GetComponent<UISprite>();
			NguiController.instance.ChangeHeroButton(tribeSprite, baseSprite, _buttonHeroObject.heroProductTable);


			UICheckbox uiCheckbox = _heroListComponent.checkboxGo.GetComponent<UICheckbox>();
			// Using the grid as the radio root makes every checkbox under the same grid one
			// exclusive group.
			uiCheckbox.radioButtonRoot = draggableGrid.transform;
			
			UIButtonMessage uiButtonMessage = _heroListComponent.checkboxGo.GetComponent<UIButtonMessage>();
			// The click is sent by name to this GameObject, so the string must match the
			// OnClickPlaceListButton method below.
			uiButtonMessage.target = gameObject;
			uiButtonMessage.functionName = "OnClickPlaceListButton";
			uiButtonMessage.trigger = UIButtonMessage.Trigger.OnClick;
		}
		
		/// <summary>
		/// Fill is 1 minus the remaining share. For example, 30 min used and 90 min left gives
		/// 90/120 = 0.75, so the fill is 0.25. Once no time is left the rate is exactly 0, the fill
		/// is 1.0, and polling stops.
		/// </summary>
		void Update()
		{
			if(_isTermHero == true && _isExpiredHero == false)
			{			
				_heroListComponent.cooltimeImage.fillAmount = 1.0f - GetRemainingTimeRate();
				if(_heroListComponent.cooltimeImage.fillAmount == 1.0f)
				{
					_isExpiredHero = true;
				}
			}
		}
		
		/// <summary>
		/// Drops the component reference when this object is destroyed.
		/// </summary>
		void OnDestroy()
		{
			
			_heroListComponent = null;
		}
		
		/// <summary>
		/// Reached through the UIButtonMessage set up in CreateRadiobutton; the click is ignored if
		/// no handler was given.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		void OnClickPlaceListButton()
		{
			if(_placeListButtonHandler != null)
			{
				_placeListButtonHandler(this);
			}
		}
		
		/// <summary>
		/// Opens HeroInfoWindow through WindowManager for this entry's hero.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		void OnClickInfoButton()
		{
			WindowManager.instance.PushWindow<HeroInfoWindow>(_buttonHeroObject, true);
		}
		
		/// <summary>
		/// Returns remaining / (remaining + used) from server time, and 0 for non-HeroObjects.
		/// After the term ends it also hides the status badge and returns 0, which Update treats as
		/// expired.
		/// </summary>
		float GetRemainingTimeRate()
		{
			if(_buttonHeroObject is HeroObject)
			{
				HeroObject hero = _buttonHeroObject as HeroObject;
				_usedTime = JWWW.instance.serverTimestamp.GetDuration(hero.term_start_ts);
				_remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(hero.term_end_ts);
				
				if (_remainingTime > 0)
				{
					return (float)_remainingTime / (float)(_remainingTime + _usedTime);
				}
				else
				{
					_heroListComponent.newOrPlacedSprite.gameObject.SetActive(false);
					return 0.0f;
				}
			}
			return 0.0f;
		}
	}
}
