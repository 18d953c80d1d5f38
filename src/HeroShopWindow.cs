/*
 * Previews equipment on a hero model: the player picks a body type, then a hero, then moves parts
 * between a shop grid and an equipped grid. Init records each scroll panel's starting position and
 * clip range once, then loads the SM body type. SetHeroObject creates the UI hero and rebuilds
 * both grids. CheckParent handles equipment button clicks, changing the model's parts through
 * RefreshHeroModel, which rebuilds the equipped grid. Every grid is rebuilt the same way, by
 * destroying all children except the grid's own transform and instantiating fresh buttons.
 */
using System.Collections.Generic;

using UnityEngine;

using Player.Hero;

public class HeroShopWindow : BaseWindow
{
    public GameObject equipmentButtonPrefab;
    public GameObject heroButtonPrefab;

    public UIGrid heroListGrid;
    public UIGrid shopGrid;
    public UIGrid equippedGrid;

    public GameObject heroModel;

    /// <summary>
    /// Selects which body type's equipment table SetShopProduct loads.
    /// </summary>
    HeroBodyType _currentBodyType;
    HeroObject _heroObjectUI;
    /// <summary>
    /// Shop buttons keyed by resource name. CheckParent walks this dictionary to switch buttons on
    /// and off.
    /// </summary>
    Dictionary<string, HeroShopEquipmentButton> _shopProductList = new Dictionary<string, HeroShopEquipmentButton>();
    List<HeroProductTable> _heroList = new List<HeroProductTable>();
    List<HeroEquipmentResourceTable> _shopResourceTableList = new List<HeroEquipmentResourceTable>();
    List<HeroEquipmentResourceTable> _equippedResourceTableList = new List<HeroEquipmentResourceTable>();

    /// <summary>
    /// Scroll positions and clip ranges captured on the first Init, with zero marking "not yet
    /// captured". Restoring them scrolls a rebuilt list back to its start.
    /// </summary>
    Vector3 _orgShopPanelPosition = Vector3.zero;
    Vector4 _orgShopPanelClipRange = Vector4.zero;
    Vector3 _orgEquippedPanelPosition = Vector3.zero;
    Vector4 _orgEquippedPanelClipRange = Vector4.zero;
    Vector3 _orgHeroListPanelPosition = Vector3.zero;
    Vector4 _orgHeroListPanelClipRange = Vector4.zero;

    public override void Init(object windowInitArg)
    {
        base.Init(windowInitArg);
        _currentBodyType = HeroBodyType.SM;
        if (_orgShopPanelPosition == Vector3.zero)
        {
            _orgShopPanelPosition = shopGrid.transform.parent.GetComponent<UIDraggablePanel>().transform.localPosition;
            _orgShopPanelClipRange = shopGrid.transform.parent.GetComponent<UIPanel>().clipRange;

            _orgEquippedPanelPosition = equippedGrid.transform.parent.GetComponent<UIDraggablePanel>().transform.localPosition;
            _orgEquippedPanelClipRange = equippedGrid.transform.parent.GetComponent<UIPanel>().clipRange;

            _orgHeroListPanelPosition = heroListGrid.transform.parent.GetComponent<UIDraggablePanel>().transform.localPosition;
            _orgHeroListPanelClipRange = heroListGrid.transform.parent.GetComponent<UIPanel>().clipRange;
        }
        ChangeHeroToMan();
        // Sets the first UICheckbox found under the window to checked.
        GetComponentInChildren<UICheckbox>().isChecked = true;
    }

    public override void Close()
    {
        base.Close();
    }

    void OnClickCloseButton()
    {
        WindowManager.instance.PopWindow();
    }

    public void SetEquipped(bool reposition = false)
    {
        if (_heroObjectUI != null)
        {
            _equippedResourceTableList.Clear();
            // The results include the grid's own transform first, and the i == 1 skip keeps it.
            // Children are detached before the deferred Destroy so the grid stops listing them at
            // once.
            Transform[] go_children = equippedGrid.GetComponentsInChildren<Transform>(true);
            int i = 0;
            foreach (Transform go_child in go_children)
            {
                i++;
                if (i == 1)
                    continue;

                go_child.parent = null;
                Destroy(go_child.gameObject);
            }

            // The part list comes straight from the hero, and entries whose id contains "blank"
            // get no button.
            _equippedResourceTableList = _heroObjectUI.compHeroObject.GetParts();
            for (int j = 0; j < _equippedResourceTableList.Count; j++)
            {
                if (_equippedResourceTableList[j].id.Contains("blank"))
                    continue;

                GameObject go = Instantiate(equipmentButtonPrefab) as GameObject;
                HeroShopEquipmentButton equipmentButton = go.GetComponent<HeroShopEquipmentButton>();
                equipmentButton.transform.parent = equippedGrid.transform;
                equipmentButton.transform.localScale = Vector3.one;
                equipmentButton.transform.localPosition = Vector3.zero;
                equipmentButton.Init(_equippedResourceTableList[j]);
            }

            // Scroll and clip are only restored when the caller asks, as SetHeroObject does when a
            // new hero is loaded.
            if (reposition)
            {
                equippedGrid.transform.parent.GetComponent<UIDraggablePanel>().transform.localPosition = _orgEquippedPanelPosition;
                equippedGrid.transform.parent.GetComponent<UIPanel>().clipRange = _orgEquippedPanelClipRange;
            }
            equippedGrid.repositionNow = true;
        }
    }

    public void SetShopProduct(HeroEquipPartsType partsType, bool reposition = false)
    {
        Transform[] go_children = shopGrid.GetComponentsInChildren<Transform>(true);
        int i = 0;
        foreach (Transform go_child in go_children)
        {
            i++;
            if (i == 1)
                continue;

            go_child.parent = null;
            Destroy(go_child.gameObject);
        }

        _shopProductList.Clear();
        _shopResourceTableList.Clear();

        _shopResourceTableList = HeroTable.instance.GetHeroEquipmentResourceTableList(_currentBodyType, partsType);


        // Buttons are keyed by resourceName, so when several table rows share a name only the
        // first gets a button.
        for (int i2 = 0; i2 < _shopResourceTableList.Count; i2++)
        {
            string key = _shopResourceTableList[i2].resourceName;

            if (_shopResourceTableList[i2].id.Contains("blank"))
                continue;

            if (!_shopProductList.ContainsKey(key))
            {
                GameObject go = Instantiate(equipmentButtonPrefab) as GameObject;
                go.name = key;
                HeroShopEquipmentButton equipmentButton = go.GetComponent<HeroShopEquipmentButton>();
                equipmentButton.transform.parent = shopGrid.transform;
                equipmentButton.transform.localScale = Vector3.one;
                equipmentButton.transform.localPosition = Vector3.zero;
                equipmentButton.Init(_shopResourceTableList[i2]);
                _shopProductList.Add(go.name, equipmentButton);
                // Rows already on the hero get ChangeState(false). Contains compares table
                // references, so the equipped list must hold the same table objects the table
                // lookup returns.
                if (_equippedResourceTableList.Contains(_shopResourceTableList[i2]))
                {
                    equipmentButton.ChangeState(false);
                }
            }
        }

        if (reposition)
        {
            shopGrid.transform.parent.GetComponent<UIDraggablePanel>().transform.localPosition = _orgShopPanelPosition;
            shopGrid.transform.parent.GetComponent<UIPanel>().clipRange = _orgShopPanelClipRange;
        }
        shopGrid.repositionNow = true;
    }

    /// <summary>
    /// Empties both equipment grids with the same keep-the-first-transform loop as SetEquipped.
    /// </summary>
    void ResetAllProduct()
    {
        Transform[] go_children = equippedGrid.GetComponentsInChildren<Transform>(true);
        int i = 0;
        foreach (Transform go_child in go_children)
        {
            i++;
            if (i == 1)
                continue;

            go_child.parent = null;
            Destroy(go_child.gameObject);
        }

        go_children = shopGrid.GetComponentsInChildren<Transform>(true);
        i = 0;
        foreach (Transform go_child in go_children)
        {
            i++;
            if (i == 1)
                continue;

            go_child.parent = null;
            Destroy(go_child.gameObject);
        }
    }

    public void RefreshHeroModel(HeroEquipSlotType slotType, HeroEquipmentResourceTable equipmentResourceTable)
    {
        if (_heroObjectUI != null)
        {
            _heroObjectUI.compHeroObject.ChangeParts(slotType, equipmentResourceTable);
            // Re-applies the "2DGUI" layer to the whole model so newly attached parts render with
            // the UI camera.
            RenriVo.Base.RenriVoUtility.SetLayerRecursively(_heroObjectUI.compHeroObject.gameObject, "2DGUI");
            SetEquipped();
        }
    }

    public void CheckParent(HeroShopEquipmentButton equipmentButton)
    {
        // The blank fallback id is the first three '_' segments plus "blank"; for example
        // "a_b_c_d" becomes "a_b_c_blank". The id needs at least three segments, and the lookup
        // may return null when no fallback row exists.
        string[] ids = equipmentButton.heroEquipmentResourceTable.id.Split('_');
        string blankId = ids[0] + "_" + ids[1] + "_" + ids[2] + "_" + "blank";
        HeroEquipmentResourceTable woundTable = HeroTable.instance.GetHeroEquipmentResourceTable(blankId);

        // The button's parent grid decides the action: shop buttons toggle equipping, and equipped
        // buttons remove the part.
        if (equipmentButton.transform.parent == shopGrid.transform)   //상점에서 선택
        {
            // On unequip, a blank fallback is put into the slot and the method returns early.
            // Without one, the remaining parts are rearranged and the equipped grid is rebuilt.
            if (equipmentButton.isAlreadyPressed)  //상점에서 해제
            {
                equipmentButton.ChangeState(false);
                _heroObjectUI.compHeroObject.RemoveParts(equipmentButton.equipSlotType);

                if (woundTable != null)
                {
                    RefreshHeroModel(equipmentButton.equipSlotType, woundTable);
                    return;
                }
                else
                {
                    _heroObjectUI.compHeroObject.ArrangeEquips();
                    SetEquipped();
                }
            }
            else  //상점에서 장착
            {
                // Every shop button except the clicked one is marked pressed, then all of them,
                // the clicked one included, get ChangeState(false).
                foreach (KeyValuePair<string, HeroShopEquipmentButton> p in _shopProductList)   //on, off
                {
                    if (p.Key != equipmentButton.name)
                        p.Value.isAlreadyPressed = true;

                    p.Value.ChangeState(false);
                }
                // A blank entry changes nothing on the model.
                if(equipmentButton.heroEquipmentResourceTable.id.Contains("blank"))
                    return;

                // When a blank fallback exists, the slot is cleared before the new part is
                // applied.
                if (woundTable != null)
                {
                    _heroObjectUI.compHeroObject.RemoveParts(equipmentButton.equipSlotType);
                }

                RefreshHeroModel(equipmentButton.equipSlotType, equipmentButton.heroEquipmentResourceTable);
            }
        }
        else if (equipmentButton.transform.parent == equippedGrid.transform)    //장착창에서 해제
        {
            // The matching shop button is found by GameObject name and switched off.
            foreach (KeyValuePair<string, HeroShopEquipmentButton> p in _shopProductList)   //상점 off
            {
                if (p.Key == equipmentButton.name)
                {
                    p.Value.ChangeState(false);
                    break;
                }
            }

            if(equipmentButton.heroEquipmentResourceTable.id.Contains("blank"))
                return;
            
            _heroObjectUI.compHeroObject.RemoveParts(equipmentButton.equipSlotType);

            if (woundTable != null)
            {
                RefreshHeroModel(equipmentButton.equipSlotType, woundTable);
                return;
            }
            else
            {
                // Without a fallback, only this button is destroyed and the grid relaid, instead
                // of rebuilding the whole equipped grid.
                _heroObjectUI.compHeroObject.ArrangeEquips();
                equipmentButton.transform.parent = null;
                Destroy(equipmentButton.gameObject);
                equippedGrid.repositionNow = true;
            }
        }
        heroEquipmentDebug();
    }

    /// <summary>
    /// Builds one tab-separated line over slot indices 0 to 20, putting the equipped part id or a
    /// space in each field: 21 fields with 20 tabs between them.
    /// </summary>
    public void heroEquipmentDebug()
    {
        string text = string.Empty;
        HeroEquipSlotType type = HeroEquipSlotType.FACE;
        for (int i = 0; i < 21; i++)
        {
            type = (HeroEquipSlotType)i;
            if (_heroObjectUI.compHeroObject.goEquipList.ContainsKey(type))
                text += _heroObjectUI.compHeroObject.goEquipList[type].heroEquipmentResourceTable.id;
            else
                text += " ";

            if(i != 20)
                text +="\t";
        }
    }

    public void DestroyHero()
    {
        if (_heroObjectUI != null)
        {
            _heroObjectUI.DestroyHeroGo();
            _heroObjectUI = null;
        }
    }

    /// <summary>
    /// The list is hidden and the previous model destroyed before the new UI hero is created at 0.6
    /// scale. The model control is reset, then both grids are rebuilt with their scroll restored.
    /// </summary>
    public void SetHeroObject(HeroProductTable heroProductTable, bool isHighPolygon, SkinQuality skinQulity = SkinQuality.Auto)
    {
        heroListGrid.gameObject.SetActive(false);
        DestroyHero();
        _heroObjectUI = Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(heroModel.gameObject, heroProductTable, new Vector3(0.6f, 0.6f, 0.6f), "temp", true, isHighPolygon, skinQulity);
        transform.GetComponent<ControlModel>().Reset();
        SetEquipped(true);
        SetShopProduct(HeroEquipPartsType.ALL, true);
        GetComponentInChildren<UICheckbox>().isChecked = true;
    }

    /// <summary>
    /// Switches the body type, clears the model and both equipment grids, and rebuilds the hero
    /// list. Each hero product gets two buttons, initialized with false and then true as the last
    /// argument.
    /// </summary>
    void RefreshHeroList(HeroBodyType bodyType)
    {
        _currentBodyType = bodyType;
        DestroyHero();
        ResetAllProduct();
        _heroList.Clear();
        Transform[] go_children = heroListGrid.GetComponentsInChildren<Transform>(true);
        int i = 0;
        foreach (Transform go_child in go_children)
        {
            i++;
            if (i == 1)
                continue;

            go_child.parent = null;
            Destroy(go_child.gameObject);
        }

        _heroList = HeroTable.instance.GetHeroProductTable(bodyType);
        for (int i2 = 0; i2 < _heroList.Count; i2++)
        {
            GameObject go = Instantiate(heroButtonPrefab) as GameObject;
            HeroShopHeroButton heroButton = go.GetComponent<HeroShopHeroButton>();
            heroButton.transform.parent = heroListGrid.transform;
            heroButton.transform.localScale = Vector3.one;
            heroButton.transform.localPosition = Vector3.zero;
            heroButton.Init(_heroList[i2],_currentBodyType,false);

            go = Instantiate(heroButtonPrefab) as GameObject;
            heroButton = go.GetComponent<HeroShopHeroButton>();
            heroButton.transform.parent = heroListGrid.transform;
            heroButton.transform.localScale = Vector3.one;
            heroButton.transform.localPosition = Vector3.zero;
            heroButton.Init(_heroList[i2],_currentBodyType,true);
        }

        // The hero list's scroll is always restored here, unlike the equipment grids, which only
        // restore it on request.
        heroListGrid.transform.parent.GetComponent<UIDraggablePanel>().transform.localPosition = _orgHeroListPanelPosition;
        heroListGrid.transform.parent.GetComponent<UIPanel>().clipRange = _orgHeroListPanelClipRange;
        heroListGrid.repositionNow = true;
    }

    /// <summary>
    /// The three body-type handlers differ only in the type they load, and each re-shows the list
    /// that SetHeroObject hides.
    /// </summary>
    public void ChangeHeroToMan()
    {
        RefreshHeroList(HeroBodyType.SM);
        heroListGrid.gameObject.SetActive(true);
    }

    public void ChangeHeroToWoman()
    {
        RefreshHeroList(HeroBodyType.SF);
        heroListGrid.gameObject.SetActive(true);
    }

    public void ChangeHeroToGiant()
    {
        RefreshHeroList(HeroBodyType.ST);
        heroListGrid.gameObject.SetActive(true);
    }


}
