/*
 * Holds one hero's collection entry: its three reward objects, three reward states (collecting,
 * max level and full equipment), and the hero's max level looked up from its grade. Init sets all
 * three states to Impossible. SetRewardState overwrites them, except a full-equipment state that
 * is already Disabled. The three single setters only ever raise a state along the numeric order of
 * CompensateState.
 */
using UnityEngine;

public class HeroCollectionObject
{
    /// <summary>
    /// The setters compare these numeric values, so the order Impossible, Possible, AlreadyGot,
    /// Disabled matters.
    /// </summary>
    public enum CompensateState
    {
        Impossible = 0, // 보상을 받을 수 없는 상태 
        Possible = 1, // 보상을 받을 수 있는 상태
        AlreadyGot = 2, // 이미 보상을 받았다
        Disabled = 3, // 기능이 비활성화...
    }

    public enum CompensateType
    {
        GET,
        MLV,
        FSET
    }

    public long collectTime = 0;
    public bool isNew = false;
    public int maxLevel = 0;
    public Player.Hero.HeroCollectionReward levelReward = new Player.Hero.HeroCollectionReward();
    public Player.Hero.HeroCollectionReward equipReward = new Player.Hero.HeroCollectionReward();
    public Player.Hero.HeroCollectionReward collectReward = new Player.Hero.HeroCollectionReward();

    /// <summary>
    /// 영웅 수집 리스트 리턴용
    /// </summary>
    public HeroCollectionObject(string heroType, Player.Hero.HeroCollectionTable heroCollectionTable, Player.Hero.HeroCollectionReward levelReward, Player.Hero.HeroCollectionReward equipReward, Player.Hero.HeroCollectionReward collectReward, bool isNew)
    {
        Init(heroType, heroCollectionTable, levelReward, equipReward, collectReward, isNew);
    }

    public string heroType { get; private set; }
    public Player.Hero.HeroCollectionTable heroCollectionTable { get; private set; }
    public CompensateState get { get; private set; }
    public CompensateState isMaxLevel { get; private set; }
    public CompensateState fullEquipment { get; private set; }

    public void Init(string heroType, Player.Hero.HeroCollectionTable heroCollectionTable, Player.Hero.HeroCollectionReward levelReward, Player.Hero.HeroCollectionReward equipReward, Player.Hero.HeroCollectionReward collectReward, bool isNew)
    {
        this.heroType = heroType;
        this.heroCollectionTable = heroCollectionTable;
        this.levelReward = levelReward;
        this.equipReward = equipReward;
        this.collectReward = collectReward;
        this.isNew = isNew;

        // 최초 보상은 불가능한 상태로
        get = CompensateState.Impossible;
        isMaxLevel = CompensateState.Impossible;
        fullEquipment = CompensateState.Impossible;

        // When no product table exists for the hero type, maxLevel keeps its current value, 0 for
        // a new object.
        Player.Hero.HeroProductTable heroGrade = Player.Hero.HeroTable.instance.GetHeroProductTable(heroType);
        if(heroGrade != null)
        {
            maxLevel = Player.Hero.HeroTable.instance.GetHeroMaxLevel((heroGrade.grade));
        }
    }


    public void SetRewardState(CompensateState RewardCollectingHero, CompensateState RewardMaxLevelHero, CompensateState RewardFullEquipmentHero)
    {
        get = RewardCollectingHero;
        isMaxLevel = RewardMaxLevelHero;

        // Once full equipment is Disabled, this method leaves it unchanged.
        if(fullEquipment != CompensateState.Disabled)
        {
            fullEquipment = RewardFullEquipmentHero;
        }
    }

    public void SetGetRewardState(CompensateState RewardCollectingHero)
    {
        int Reward = (int)RewardCollectingHero;
        // Only moves upward. From AlreadyGot (2), passing Possible (1) is ignored, while Disabled
        // (3) is accepted.
        if ((int)this.get < Reward)
        {
            this.get = (CompensateState)Reward;
        }
    }

    public void SetMaxLevelRewardState(CompensateState RewardMaxLevelHero)
    {
        int Reward = (int)RewardMaxLevelHero;
        if ((int)this.isMaxLevel < Reward)
        {
            this.isMaxLevel = (CompensateState)Reward;
        }
    }

    public void SetFullEquipmentRewardState(CompensateState RewardFullEquipmentHero)
    {
        int Reward = (int)RewardFullEquipmentHero;
        if ((int)this.fullEquipment < Reward)
        {
            this.fullEquipment = (CompensateState)Reward;
        }
    }
}
