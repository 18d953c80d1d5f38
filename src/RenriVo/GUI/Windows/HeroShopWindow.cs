using UnityEngine;
using System.Collections.Generic;
using Player.Hero;
using RenriVo.GUI.Components;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;

namespace RenriVo.GUI.Windows
{
	/// <summary>
	/// Hero shop window.
	/// </summary>
	public class HeroShopWindow : BaseWindow
	{
		/// <summary>
		/// The equipment button prefab.
		/// </summary>
		public GameObject equipmentButtonPrefab;

		/// <summary>
		/// The hero button prefab.
		/// </summary>
		public GameObject heroButtonPrefab;

		/// <summary>
		/// The hero list grid.
		/// </summary>
		public UIGrid heroListGrid;

		/// <summary>
		/// The shop grid.
		/// </summary>
		public UIGrid shopGrid;

		/// <summary>
		/// The equipped grid.
		/// </summary>
		public UIGrid equippedGrid;

		/// <summary>
		/// The hero model.
		/// </summary>
		public GameObject heroModel;

		/// <summary>
		/// The current type of the body.
		/// </summary>
		private HeroBodyType _currentBodyType;
		
		/// <summary>
		/// The hero data.
		/// </summary>
		private HeroObject _heroObjectUI;
	
		/// <summary>
		/// The product list.
		/// </summary>
		private Dictionary<string, HeroShopEquipmentButton> _shopProductList = new Dictionary<string, HeroShopEquipmentButton>();
	
		/// <summary>
		/// The hero list.
		/// </summary>
		private List<HeroProductTable> _heroList = new List<HeroProductTable>();
	
		/// <summary>
		/// The shop resource table list.
		/// </summary>
		private List<HeroEquipmentResourceTable> _shopResourceTableList = new List<HeroEquipmentResourceTable>();

		/// <summary>
		/// The equipped resource table list.
		/// </summary>
		private List<HeroEquipmentResourceTable> _equippedResourceTableList = new List<HeroEquipmentResourceTable>();

		/// <summary>
		/// The org shop panel position.
		/// </summary>
		private Vector3 _orgShopPanelPosition = Vector3.zero;

		/// <summary>
		/// The org shop panel clip range.
		/// </summary>
		private Vector4 _orgShopPanelClipRange = Vector4.zero;

		/// <summary>
		/// The org equipped panel position.
		/// </summary>
		private Vector3 _orgEquippedPanelPosition = Vector3.zero;

		/// <summary>
		/// The org equipped panel clip range.
		/// </summary>
		private Vector4 _orgEquippedPanelClipRange = Vector4.zero;

		/// <summary>
		/// The org hero list panel position.
		/// </summary>
		private Vector3 _orgHeroListPanelPosition = Vector3.zero;

		/// <summary>
		/// The org hero list panel clip range.
		/// </summary>
		private Vector4 _orgHeroListPanelClipRange = Vector4.zero;

		/// <summary>
		/// Init the specified windowInitArg.
		/// </summary>
		/// <param name="windowInitArg">Window init argument.</param>
		public override void Init(object windowInitArg)
		{
			base.Init(windowInitArg);
			_currentBodyType = HeroBodyType.SM;
			// The original panel positions and clip ranges are read once, on the first Init, while
			// _orgShopPanelPosition is still zero. Later Inits keep those values, so scroll state
			// left over from a previous visit does not replace them. If the shop panel really sits
			// at the origin, the values are read again on every Init.
			if (_orgShopPanelPosition == Vector3.zero) {
				_orgShopPanelPosition = shopGrid.transform.parent.GetComponent<UIDraggablePanel>().transform.localPosition;
				_orgShopPanelClipRange = shopGrid.transform.parent.GetComponent<UIPanel>().clipRange;
				_orgEquippedPanelPosition = equippedGrid.transform.parent.GetComponent<UIDraggablePanel>().transform.localPosition;
				_orgEquippedPanelClipRange = equippedGrid.transform.parent.GetComponent<UIPanel>().clipRange;
				_orgHeroListPanelPosition = heroListGrid.transform.parent.GetComponent<UIDraggablePanel>().transform.localPosition;
				_orgHeroListPanelClipRange = heroListGrid.transform.parent.GetComponent<UIPanel>().clipRange;
			}

			// Init always starts on the SM body type with a freshly built hero list and no hero
			// selected.
			ChangeHeroToMan();
			this.GetComponentInChildren<UICheckbox>().isChecked = true;
		}

		public override void Close()
		{
			base.Close();
		}

		/// <summary>
		/// Raises the click close button event.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename()]
		private void OnClickCloseButton()
		{
			WindowManager.instance.PopWindow(null);
		}

		/// <summary>
		/// Sets the equipped.
		/// </summary>
		/// <param name="reposition">If set to <c>true</c> reposition.</param>
		public void SetEquipped(bool reposition = false)
		{
			if (null != _heroObjectUI) {
				RenriVoUtility.DeleteChildObject(equippedGrid.gameObject, true);
				_equippedResourceTableList.Clear();
				// The list is replaced by the hero's current parts on every call, not merged with
				// the previous contents.
				_equippedResourceTableList = _heroObjectUI.compHeroObject.GetParts();
				foreach (var I in _equippedResourceTableList) {
					// Blank placeholder parts fill a slot on the model but are never listed as
					// buttons.
					if (true == I.id.Contains("blank")) {
						continue;
					}
					GameObject newButtonInstance = (GameObject)GameObject.Instantiate(equipmentButtonPrefab);
					HeroShopEquipmentButton heroShopEquipButton = newButtonInstance.GetComponent<HeroShopEquipmentButton>();
					heroShopEquipButton.transform.parent = equippedGrid.transform;
					heroShopEquipButton.transform.localScale = Vector3.one;
					heroShopEquipButton.transform.localPosition = Vector3.zero;
					heroShopEquipButton.Init(I);
				}
				if (true == reposition) {
					equippedGrid.transform.parent.GetComponent<UIDraggablePanel>().transform.localPosition = _orgEquippedPanelPosition;
					equippedGrid.transform.parent.GetComponent<UIPanel>().clipRange = _orgEquippedPanelClipRange;
				}
				// The grid is repositioned on every rebuild. Only reposition also resets the
				// scroll offset and clip range to the values cached in Init.
				equippedGrid.repositionNow = true;
			}
		}

		/// <summary>
		/// Sets the shop product.
		/// </summary>
		/// <param name="partsType">Parts type.</param>
		/// <param name="reposition">If set to <c>true</c> reposition.</param>
		public void SetShopProduct(HeroEquipPartsType partsType, bool reposition = false)
		{
			RenriVoUtility.DeleteChildObject(shopGrid.gameObject, true);
			_shopProductList.Clear();

			_shopResourceTableList.Clear();
			_shopResourceTableList = HeroTable.instance.GetHeroEquipmentResourceTableList(_currentBodyType, partsType);
			for (int i = 0; i < _shopResourceTableList.Count; i++) {
				string id = _shopResourceTableList[i].resourceName;

				if (true == _shopResourceTableList[i].id.Contains("blank")) {
					continue;
				}

				// Rows that share a resourceName get a single button. The first row in the table
				// order wins.
				if (false == _shopProductList.ContainsKey(id)) {
					GameObject newButtonInstance = (GameObject)GameObject.Instantiate(equipmentButtonPrefab);
					newButtonInstance.name = id;
					HeroShopEquipmentButton heroShopEquipButton = newButtonInstance.GetComponent<HeroShopEquipmentButton>();
					heroShopEquipButton.transform.parent = shopGrid.transform;
					heroShopEquipButton.transform.localScale = Vector3.one;
					heroShopEquipButton.transform.localPosition = Vector3.zero;
					heroShopEquipButton.Init(_shopResourceTableList[i]);
					_shopProductList.Add(newButtonInstance.name, heroShopEquipButton);
					// The equipped list comes from the last SetEquipped call, so SetEquipped must
					// run before this for the equipped items to show as equipped.
					if (true == _equippedResourceTableList.Contains(_shopResourceTableList[i])) {
						heroShopEquipButton.ChangeState(false);
					}
				}
			}

			if (true == reposition) {
				shopGrid.transform.parent.GetComponent<UIDraggablePanel>().transform.localPosition = _orgShopPanelPosition;
				shopGrid.transform.parent.GetComponent<UIPanel>().clipRange = _orgShopPanelClipRange;
			}
			shopGrid.repositionNow = true;
		}

		/// <summary>
		/// Resets the all product.
		/// </summary>
		private void ResetAllProduct()
		{
			RenriVoUtility.DeleteChildObject(equippedGrid.gameObject, true);
			RenriVoUtility.DeleteChildObject(shopGrid.gameObject, true);
			RenriVoUtility.DeleteChildObject(heroListGrid.gameObject, true);
		}

		/// <summary>
		/// Refreshs the hero model.
		/// </summary>
		/// <param name="slotType">Slot type.</param>
		/// <param name="equipmentResourceTable">Equipment resource table.</param>
		public void RefreshHeroModel(HeroEquipSlotType slotType, HeroEquipmentResourceTable equipmentResourceTable)
		{
			if (null != _heroObjectUI) {
				_heroObjectUI.compHeroObject.ChangeParts(slotType, equipmentResourceTable);
				// Runs after ChangeParts so that newly attached part objects are also moved to the
				// "2DGUI" layer.
				RenriVoUtility.SetLayerRecursively(_heroObjectUI.compHeroObject.gameObject, "2DGUI");
				// Rebuilds the equipped grid from the model, so the grid always follows the model
				// rather than the clicked button.
				SetEquipped();
			}
		}

		/// <summary>
		/// Checks the parent.
		/// </summary>
		/// <param name="equipmentButton">Equipment button.</param>
		public void CheckParent(HeroShopEquipmentButton equipmentButton)
		{
			// Requires the equipment id to have at least three '_'-separated segments, or indexing
			// splitEquipID throws. For example, "a_b_c_d" gives the fallback id "a_b_c_blank".
			string[] splitEquipID = equipmentButton.heroEquipmentResourceTable.id.Split('_');
			string searchRootBlankID = splitEquipID[0] + "_" + splitEquipID[1] + "_" + splitEquipID[2] + "_blank";
			// resourceTable is the slot's "blank" part, or null when the table has none. Each
			// removal path below uses it to decide between equipping the blank part and dropping
			// the slot entirely.
			HeroEquipmentResourceTable resourceTable = HeroTable.instance.GetHeroEquipmentResourceTable(searchRootBlankID);

			// The same button type lives in both grids. Its parent tells a shop click apart from a
			// click on an already-equipped item.
			if (equipmentButton.transform.parent == shopGrid.transform) {
				if (true == equipmentButton.isAlreadyPressed) {
					equipmentButton.ChangeState(false);
					_heroObjectUI.compHeroObject.RemoveParts(equipmentButton.equipSlotType);
					if (null != resourceTable) {
						RefreshHeroModel(equipmentButton.equipSlotType, resourceTable);		
					} else {
						_heroObjectUI.compHeroObject.ArrangeEquips();
						SetEquipped();
					}
				} else {
					// Before equipping, every shop button is put back to its unequipped state, and
					// every button except the clicked one is flagged isAlreadyPressed.
					foreach (var I in _shopProductList) {
						if (I.Key != equipmentButton.name) {
							I.Value.isAlreadyPressed = true;
						}
						I.Value.ChangeState(false);
					}
					// A blank item only resets the button states. It never changes the model.
					if (true == equipmentButton.heroEquipmentResourceTable.id.Contains("blank")) {
						return;
					}
					if (null != resourceTable) {
						_heroObjectUI.compHeroObject.RemoveParts(equipmentButton.equipSlotType);
					}
					RefreshHeroModel(equipmentButton.equipSlotType, equipmentButton.heroEquipmentResourceTable);
				}
			} else if (equipmentButton.transform.parent == equippedGrid.transform) {
				// Shop buttons are keyed by resourceName, which is also the GameObject name, so
				// the name matches an equipped button to its shop twin.
				foreach (var I in _shopProductList) {
					if (I.Key == equipmentButton.name) {
						I.Value.ChangeState(false);
						break;
					}
				}
				if (true == equipmentButton.heroEquipmentResourceTable.id.Contains("blank")) {
					return;
				}
				_heroObjectUI.compHeroObject.RemoveParts(equipmentButton.equipSlotType);
				if (null != resourceTable) {
					RefreshHeroModel(equipmentButton.equipSlotType, resourceTable);
				} else {
					_heroObjectUI.compHeroObject.ArrangeEquips();
					// Detaching before Destroy keeps the button out of this frame's grid
					// reposition, because Destroy only takes effect at the end of the frame.
					equipmentButton.transform.parent = null;
					Destroy(equipmentButton.gameObject);
					equippedGrid.repositionNow = true;
				}
			}
		}

		/// <summary>
		/// Destroies the hero.
		/// </summary>
		public void DestroyHero()
		{
			if (null != _heroObjectUI) {
				_heroObjectUI.DestroyHeroGo();
				_heroObjectUI = null;
			}
		}

		/// <summary>
		/// Sets the hero object.
		/// </summary>
		/// <param name="heroProductTable">Hero product table.</param>
		/// <param name="isHighPolygon">If set to <c>true</c> is high polygon.</param>
		/// <param name="skinQulity">Skin qulity.</param>
		public void SetHeroObject(HeroProductTable heroProductTable, bool isHighPolygon, SkinQuality skinQulity = SkinQuality.Auto)
		{
			// The hero list is hidden while a hero is previewed. The ChangeHeroTo methods show it
			// again.
			heroListGrid.gameObject.SetActive(false);
			DestroyHero();
			// Any previous preview is destroyed first, so only one UI hero exists at a time. The
			// model is created at 0.6 scale under heroModel.
			_heroObjectUI = Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(heroModel.gameObject, heroProductTable, new Vector3(0.6f, 0.6f, 0.6f), "temp", true, isHighPolygon, skinQulity);
			transform.GetComponent<ControlModel>().Reset();
			// Equipped items are built before the shop list so that SetShopProduct can mark them.
			// Both lists scroll back to the top.
			SetEquipped(true);
			// The shop always opens on the FACE category when a new hero is chosen.
			SetShopProduct(HeroEquipPartsType.FACE, true);
			this.GetComponentInChildren<UICheckbox>().isChecked = true;
		}

		/// <summary>
		/// Refreshs the hero list.
		/// </summary>
		/// <param name="bodyType">Body type.</param>
		private void RefreshHeroList(HeroBodyType bodyType)
		{
			_currentBodyType = bodyType;
			// Clearing _heroObjectUI here turns SetEquipped and RefreshHeroModel into no-ops until
			// a hero is picked again.
			DestroyHero();
			ResetAllProduct();
			_heroList.Clear();
			_heroList = HeroTable.instance.GetHeroProductTable(bodyType);
			// Each hero product gets two buttons, one initialised with false and one with true.
			for (int i = 0; i < _heroList.Count; i++) {
				GameObject newListInstance = (GameObject)GameObject.Instantiate(heroButtonPrefab);
				HeroShopHeroButton heroShopHeroButton = newListInstance.GetComponent<HeroShopHeroButton>();
				heroShopHeroButton.transform.parent = heroListGrid.transform;
				heroShopHeroButton.transform.localScale = Vector3.one;
				heroShopHeroButton.transform.localPosition = Vector3.zero;
				heroShopHeroButton.Init(_heroList[i], bodyType, false);

				newListInstance = (GameObject)GameObject.Instantiate(heroButtonPrefab);
				heroShopHeroButton = newListInstance.GetComponent<HeroShopHeroButton>();
				heroShopHeroButton.transform.parent = heroListGrid.transform;
				heroShopHeroButton.transform.localScale = Vector3.one;
				heroShopHeroButton.transform.localPosition = Vector3.zero;
				heroShopHeroButton.Init(_heroList[i], bodyType, true);
			}
			// The hero list scroll is always reset, because the list content changes with the body
			// type.
			heroListGrid.transform.parent.GetComponent<UIDraggablePanel>().transform.localPosition = _orgHeroListPanelPosition;
			heroListGrid.transform.parent.GetComponent<UIPanel>().clipRange = _orgHeroListPanelClipRange;
			heroListGrid.repositionNow = true;
		}
		
		/// <summary>
		/// Changes the hero to man.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename()]
		public void ChangeHeroToMan()
		{
			RefreshHeroList(HeroBodyType.SM);
			heroListGrid.gameObject.SetActive(true);
		}
		
		/// <summary>
		/// Changes the hero to woman.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename()]
		public void ChangeHeroToWoman()
		{
			RefreshHeroList(HeroBodyType.SF);
			heroListGrid.gameObject.SetActive(true);
		}
		
		/// <summary>
		/// Changes the hero to giant.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename()]
		public void ChangeHeroToGiant()
		{
			RefreshHeroList(HeroBodyType.ST);
			heroListGrid.gameObject.SetActive(true);
		}
		
		/// <summary>
		/// Changes the hero to dragon.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename()]
		public void ChangeHeroToDragon()
		{
			RefreshHeroList(HeroBodyType.SD);
			heroListGrid.gameObject.SetActive(true);
		}
	}
}
