/*
 * Shows one hero slot in the guild war battle window. A filled slot shows the hero's UI model, a
 * lock overlay and thumbnails for each equipment slot; an empty slot shows a placeholder object
 * instead. Init stores the hero and rebuilds the model before the equipment. That order matters
 * because tearing down the model hides every equipment object, which SetEquipments then shows
 * again. The model is held in _UIHero and destroyed either directly or through the id-checked
 * overload when a given hero leaves the slot.
 */
using System;
using UnityEngine;
using Player.Hero;

public class GuildWarBattleWindowHeroComponent : MonoBehaviour {
    public GameObject heroModel;
    public GameObject buildTempleGo;
    public GameObject lockSprite;
    public GameObject[] equipList;
    public UITexture[] equipUITextureList;
    public GameObject[] equipBackgroundList1;

    private Player.Hero.HeroObject _heroObject;
    /// <summary>
    /// Model created for display from the hero; DestroyHeroModel destroys its game object.
    /// </summary>
    private Player.Hero.HeroObject _UIHero;

    public Player.Hero.HeroObject heroObject
    {
        get { return _heroObject; }
        set { _heroObject = value; }
    }

    /// <summary>
    /// isLocked defaults to true, so callers must pass false to hide the lock overlay.
    /// </summary>
    public void Init(Player.Hero.HeroObject heroObject, bool isLocked = true)
    {
        _heroObject = heroObject;
        lockSprite.SetActive(isLocked);
        SetHeroModel();
        SetEquipments();
    }

    public bool isEmptyHeroObject
    {
        get
        {
            if (_heroObject == null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Any previous model is destroyed first. A hero gets a new UI model and hides the placeholder;
    /// no hero shows the placeholder.
    /// </summary>
    private void SetHeroModel()
    {
        DestroyHeroModel();
        if (_heroObject != null)
        {
            _UIHero = Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(heroModel, _heroObject.heroProductTable, _heroObject.id, true);
            buildTempleGo.SetActive(false);
        }
        else
        {
            buildTempleGo.SetActive(true);
        }
    }

    /// <summary>
    /// Clears the slot only when it holds a hero with the same id; other heroes are ignored. The
    /// placeholder object is not reactivated here.
    /// </summary>
    public void DestroyHeroModel(Player.Hero.HeroObject heroObject)
    {
        if (_heroObject != null && _heroObject.id == heroObject.id)
        {
            DestroyHeroModel();
            _heroObject = null;
        }
    }

    /// <summary>
    /// Destroys the model if one was created and hides every equipment object, but leaves
    /// _heroObject as it is.
    /// </summary>
    public void DestroyHeroModel()
    {
        if (_UIHero != null)
            _UIHero.DestroyHeroGo();
        for (int i = 0; i < equipList.Length; i++)
        {
            equipList[i].SetActive(false);
        }
    }


    void SetEquipments()
    {
        if (_heroObject != null)
        {
            for (int i = 0; i < equipList.Length; i++)
            {
                equipList[i].SetActive(true);    
            }
            // Equipment slots come from the hero's type. equipBackgroundList1 must be at least as
            // long as equipUITextureList, because both are read at the same index.
            HeroTypeInfoTable heroTypeInfoTable = HeroTable.instance.heroTypeInfoTables[_heroObject.heroProductTable.heroType];
            for (int i = 0; i < equipUITextureList.Length; i++)
            {
                SetEquippedThumbnail(heroTypeInfoTable, i, _heroObject, equipUITextureList[i], equipBackgroundList1[i].GetComponent<UISprite>());    
            }
        }
        else
        {
            for (int i = 0; i < equipList.Length; i++)
            {
                equipList[i].SetActive(false); 
            }
        }
        
    }

    private void SetEquippedThumbnail(HeroTypeInfoTable heroTypeInfoTable, int index, HeroObject heroObject, UITexture equipmentIcon, UISprite background)
    {
        // The resource table for this index gives the slot type to look up among the hero's
        // equipped items.
        HeroEquipmentResourceTable heroEquipmentResourceTable = HeroTable.instance.GetHeroEquipmentResourceTable(heroTypeInfoTable, index);
        if (heroEquipmentResourceTable != null && heroObject.slotEquipmentList.ContainsKey(heroEquipmentResourceTable.slotType))
        {
            HeroEquipmentProductTable heroEquipmentProductTable = heroObject.slotEquipmentList[heroEquipmentResourceTable.slotType];
            equipmentIcon.mainTexture = heroEquipmentProductTable.thumbnail;
            equipmentIcon.gameObject.SetActive(true);
            // Grades 1, 2 and 3 each pick a background; any other grade leaves the sprite set by
            // an earlier call.
            if (heroEquipmentProductTable.grade == 1)
            {
                background.spriteName = "TicketBaseBig_Bad";
            }
            else if (heroEquipmentProductTable.grade == 2)
            {
                background.spriteName = "TicketBaseBig_Good";
            }
            else if (heroEquipmentProductTable.grade == 3)
            {
                background.spriteName = "TicketBaseBig_Best";
            }
        }
        else
        {
            if (heroEquipmentResourceTable != null)
            {
                // An empty slot shows a generic part icon named after the lower-cased slot type,
                // so slot type Abc loads hero/texture/CommonIcon_HeroParts_abc.
                string emptySlotThumbnailName = heroEquipmentResourceTable.slotType.ToString().ToLower();
                equipmentIcon.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("hero/texture/CommonIcon_HeroParts_" + emptySlotThumbnailName);
                equipmentIcon.gameObject.SetActive(true);
            }
            else
            {
                equipmentIcon.gameObject.SetActive(false);
            }
            
            // Empty and unknown slots always get the plain base background, whatever was shown
            // before.
            background.spriteName = "CommonButton_BigBase_BigStroke2";
        }
    }
}
