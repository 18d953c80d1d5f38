/*
 * Sets up one hero entry in the transcend list. Init stores the hero, finds the sibling
 * HeroListComponent and builds the layout. The click on the entry's checkbox comes back by name to
 * this component, which hands itself to HeroTranscendWindow. Unlike the placement list, the base
 * sprite is fixed and drags on the checkbox go to the given scroll panel.
 */
using UnityEngine;

using RenriVo.AssistantSystem.J;
using RenriVo.Controller;
using Player.Hero;
using Player;

using RenriVo.GUI.Components.ListComponent;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;

namespace RenriVo.GUI.Components.ListComponentUtility
{
	public class TranscendListButtonMsgHandler : MonoBehaviour
	{
		HeroObject _buttonHeroObject;
		public HeroObject buttonHeroObject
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
		/// A null hero or missing HeroListComponent returns with no layout built; _buttonHeroObject
		/// is stored even when it is null.
		/// </summary>
		public void Init(HeroObject buttonHeroObject, UIDraggablePanel draggablePanel, UIGrid draggableGrid)
		{
			_buttonHeroObject = buttonHeroObject;
			if(_buttonHeroObject == null) return;

			_heroListComponent = gameObject.GetComponent<HeroListComponent>();
			if(_heroListComponent == null)
			{
				return;
			}
			
			CreateButtonLayout(draggablePanel);
		}
		
		public void CreateButtonLayout(UIDraggablePanel draggablePanel)
		{
			_heroListComponent.mainTexture.mainTexture = _buttonHeroObject.heroResourceTable.heroFaceTexture;
			_heroListComponent.mainTexture.MakePixelPerfect();
			_heroListComponent.nameLabel.text = string.Format("Lv{0}", _buttonHeroObject.heroProductTable.level);
			_heroListComponent.heroGradeComponent.Init(_buttonHeroObject.heroProductTable, true);
			// Links the checkbox to the panel so dragging on an entry scrolls the list.
			_heroListComponent.checkboxGo.GetComponent<UIDragPanelContents>().draggablePanel = draggablePanel;
			
			// Badge priority: placed in temple, then new, otherwise hidden.
			if (_buttonHeroObject.currentBgHeroTemple != null && _buttonHeroObject.currentBgHeroTempleId != string.Empty)
			{
				_heroListComponent.newOrPlacedSprite.spriteName = "CommonButton_PlaceButton_Normal";
			}
			else if (_buttonHeroObject.isNewHero)
			{
				_heroListComponent.newOrPlacedSprite.spriteName = "CommonButton_NewButton_Normal";
			}
			else
			{
				_heroListComponent.newOrPlacedSprite.gameObject.SetActive(false);
			}
			
			// Sleeping and queue indicators are always hidden in this list.
			_heroListComponent.imageButtonGo.SetActive(false);
			_heroListComponent.checkboxGo.SetActive(true);
			_heroListComponent.sleepingGo.SetActive(false);
			_heroListComponent.queueIndexGo.SetActive(false);
			
			UISprite tribeSprite = _heroListComponent.checkboxGo.transform.GetChild(0).GetComponent<UISprite>();
			UISprite baseSprite = _heroListComponent.checkboxGo.transform.GetChild(1).GetComponent<UISprite>();
			
			// The base sprite name is set here, and ChangeHeroButton receives only the tribe
			// sprite.
			baseSprite.spriteName = "CommonButton_BigBaseSelect";
			NguiController.instance.ChangeHeroButton(tribeSprite, _buttonHeroObject.heroProductTable,true);
			
			UIButtonMessage uiButtonMessage = _heroListComponent.checkboxGo.GetComponent<UIButtonMessage>();
			uiButtonMessage.target = gameObject;
			// Must match the OnClickCombineListButton method below, which is invoked by name.
			uiButtonMessage.functionName = "OnClickCombineListButton";
			uiButtonMessage.trigger = UIButtonMessage.Trigger.OnClick;
		}

		void OnDestroy()
		{
			_heroListComponent = null;
		}
		
		/// <summary>
		/// Passes this handler to HeroTranscendWindow, which can reach the hero and list component
		/// through the public getters.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		void OnClickCombineListButton()
		{
			HeroTranscendWindow heroTranscendWindow = WindowManager.instance.GetWindow<HeroTranscendWindow>();
			heroTranscendWindow.OnClickCombineListButton(this);
		}
		
		/// <summary>
		/// Opens HeroInfoWindow through WindowManager for this entry's hero.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		void OnClickInfoButton()
		{
			WindowManager.instance.PushWindow<HeroInfoWindow>(_buttonHeroObject, true);
		}
	}
}
