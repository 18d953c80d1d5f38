/*
 * Shows the rewards of a hero collection entry: the hero name as the title, plus up to three
 * reward components for the GET, MLV and FSET compensation types. The third component appears only
 * when the hero type has any equipment, as counted by checkEquipmentSlotMax from the hero table.
 */
using LocalizationSystem;
using RenriVo.Base;
using RenriVo.GameData;
using JWWW;
using UnityEngine;
using Player.Hero;

public class HeroCollectionRewardPopup : BasePopup {

    public struct InitArguments {

        public string heroName;

        public HeroCollectionObject heroCollection;


    }


    public UILabel popupTitleLabel;
    public GameObject[] rewardComponent;

    public GameObject fireWorkEffect;
   


    public override void Init(object arg)
    {
        base.Init(arg);
        // Any other argument type leaves the popup unchanged. rewardComponent must hold at least
        // three objects.
        if( arg is InitArguments )
        {
            InitArguments arguments = (InitArguments)arg;
            popupTitleLabel.text = arguments.heroName;

            rewardComponent[0].GetComponent<HeroCollectionRewardComponent>().init(arguments.heroCollection,HeroCollectionObject.CompensateType.GET);
            rewardComponent[1].GetComponent<HeroCollectionRewardComponent>().init(arguments.heroCollection, HeroCollectionObject.CompensateType.MLV);

            // This checks whether any equipment list of the hero type is non-empty. The same check
            // then decides whether the FSET component is initialised.
            rewardComponent[2].gameObject.SetActive(checkEquipmentSlotMax(arguments.heroCollection.heroType) > 0);
            if (checkEquipmentSlotMax(arguments.heroCollection.heroType) > 0)
            {
                rewardComponent[2].GetComponent<HeroCollectionRewardComponent>().init(arguments.heroCollection, HeroCollectionObject.CompensateType.FSET);
            }
			fireWorkEffect.SetActive(false);
        }


    }
   

    public override void Close()
    {
        base.Close();
		fireWorkEffect.SetActive(false);
    }

    public override void BackButton()
    {
        OnClickCloseButton();
    }

    private void OnClickCloseButton()
    {
        PopupManager.instance.Dequeue();
    }

    /// <summary>
    /// Counts how many of the hero type's four equipment lists are non-empty, giving a result from
    /// 0 to 4. For example, if only lists 1 and 3 have entries, the result is 2.
    /// </summary>
    public int checkEquipmentSlotMax(string heroType)
    {
        HeroTypeInfoTable heroInfo = HeroTable.instance.GetHeroTypeInfoTable(heroType);

        int answer = 0;
        if (heroInfo.heroEquipmentList1.Count > 0)
        {
            answer++;
        }
        if (heroInfo.heroEquipmentList2.Count > 0)
        {
            answer++;
        }
        if (heroInfo.heroEquipmentList3.Count > 0)
        {
            answer++;
        }
        if (heroInfo.heroEquipmentList4.Count > 0)
        {
            answer++;
        }

        return answer;
    }
}
