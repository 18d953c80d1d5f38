/*
 * Tracks, for one hero type, the state of each collection reward: collecting the hero, reaching
 * max level, max-level equipment, full equipment and three transcend steps. Instances come only
 * from the factory, which calls Init to set every state to Impossible, look up the max level for
 * the hero's grade and create three transcend slots. SetRewardState overwrites all states at once,
 * except that equipment and transcend states already Disabled stay Disabled. The single-state
 * setters only move a state to a higher numeric value. GetRewardCount counts the states that are
 * Possible, giving a result from 0 to 7.
 */
using UnityEngine;
using System.Collections.Generic;
using Player.Hero;

namespace Player.Hero
{
public class HeroCollectionObject {

    #region Variable
    public HeroCollectionReward collectReward;
    public HeroCollectionReward levelReward;
    public HeroCollectionReward maxLevelEquipReward;
    public HeroCollectionReward fullEquipReward;
    public List<HeroCollectionReward> transcendRewardList;
    public long collectTime;
    public bool isNew;
    /// <summary>
    /// Left unchanged (0 on a fresh object) when no product table exists for the hero type.
    /// </summary>
    public int maxLevel;
    #endregion

    #region Property
    public string heroType { get; private set; }
    public HeroCollectionTable heroCollectionTable { get; private set; }
    public CompensateState get { get; private set; }
    public CompensateState isMaxLevel { get; private set; }
    public CompensateState fullMAXLevelEquipment{ get; private set; }
    public CompensateState fullEquipment { get; private set; }
    public List<CompensateState> transcendList { get; private set; }
    #endregion

    #region Enum
    [Beebyte.Obfuscator.Skip]
    public enum CompensateState
    {
        Impossible = 0,
        Possible,
        AlreadyGot,
        Disabled,
    }
    [Beebyte.Obfuscator.Skip]
    public enum CompensateType
    {
        GET = 0,
        MLV,
        FSET,
        ASET,
        TRS1,
        TRS2,
        TRS3,
    }
    #endregion

    /// <summary>
    /// Private so that objects are built through CreateHeroCollectionObject, which always runs
    /// Init.
    /// </summary>
    private HeroCollectionObject() { }

    public static HeroCollectionObject CreateHeroCollectionObject(string heroType, HeroCollectionTable heroCollectionTable, HeroCollectionReward levelReward
                                                                  , HeroCollectionReward maxLevelEquipReward, HeroCollectionReward collectReward, HeroCollectionReward fullEquipReward
                                                                  , List<HeroCollectionReward> transcendRewardList, bool isNew)
    {
        HeroCollectionObject retValue = new HeroCollectionObject();
        retValue.Init(heroType, heroCollectionTable, levelReward, maxLevelEquipReward, collectReward, fullEquipReward, transcendRewardList, isNew);
        return retValue;
    }

    public void Init(string heroType, HeroCollectionTable heroCollectionTable, HeroCollectionReward levelReward, HeroCollectionReward maxLevelEquipReward, HeroCollectionReward collectReward
                     , HeroCollectionReward fullEquipReward, List<HeroCollectionReward> transcendRewardList, bool isNew)
    {
        this.heroType = heroType;
        this.heroCollectionTable = heroCollectionTable;
        this.levelReward = levelReward;
        this.maxLevelEquipReward = maxLevelEquipReward;
        this.collectReward = collectReward;
        this.fullEquipReward = fullEquipReward;
        this.transcendRewardList = transcendRewardList;
        this.isNew = isNew;
        this.get = CompensateState.Impossible;
        this.isMaxLevel = CompensateState.Impossible;
        this.fullMAXLevelEquipment = CompensateState.Impossible;
        this.fullEquipment = CompensateState.Impossible;

        HeroProductTable heroProductTable = HeroTable.instance.GetHeroProductTable(heroType);

        if (heroProductTable != null)
            this.maxLevel = HeroTable.instance.GetHeroMaxLevel(heroProductTable.grade);

        transcendList = new List<CompensateState>();

        // Exactly three slots; SetRewardState and GetRewardCount index 0 to 2 directly.
        for (int i = 0; i < 3; i++)
        {
            transcendList.Add(CompensateState.Impossible);
        }
    }

    public void SetRewardState(CompensateState RewardCollectingHero, CompensateState RewardMaxLevelHero, CompensateState RewardFullMaxLevelEquipmentHero, CompensateState RewardFullEquipmentHero
                              , CompensateState RewardTranscend1, CompensateState RewardTranscend2, CompensateState RewardTranscend3)
    {
        this.get = RewardCollectingHero;
        // Unlike the equipment and transcend states, these two are overwritten even when Disabled.
        this.isMaxLevel = RewardMaxLevelHero;

        {
            if (this.fullMAXLevelEquipment != CompensateState.Disabled)
                this.fullMAXLevelEquipment = RewardFullMaxLevelEquipmentHero;
            if (this.fullEquipment != CompensateState.Disabled)
                this.fullEquipment = RewardFullEquipmentHero;
        }

        {
            if (this.transcendList[0] != CompensateState.Disabled)
                this.transcendList[0] = RewardTranscend1;
            if (this.transcendList[1] != CompensateState.Disabled)
                this.transcendList[1] = RewardTranscend2;
            if (this.transcendList[2] != CompensateState.Disabled)
                this.transcendList[2] = RewardTranscend3;
        }
    }

    /// <summary>
    /// Example: if get is AlreadyGot (2), passing Possible (1) leaves it AlreadyGot, while passing
    /// Disabled (3) replaces it.
    /// </summary>
    public void SetGetRewardState(CompensateState RewardCollectingHero)
    {
        int _RewardCollectingHero = (int)RewardCollectingHero;
        if ((int)this.get < _RewardCollectingHero)
            this.get = (CompensateState)_RewardCollectingHero;
    }

    public void SetMaxLevelRewardState(CompensateState RewardMaxLevelHero)
    {
        int _RewardMaxLevelHero = (int)RewardMaxLevelHero;
        if ((int)this.isMaxLevel < _RewardMaxLevelHero)
            this.isMaxLevel = (CompensateState)_RewardMaxLevelHero;
    }

    /// <summary>
    /// Same raise-only rule, applied to the max-level equipment state.
    /// </summary>
    public void SetFullMaxLevelEquipmentRewardState(CompensateState RewardFullEquipmentHero)
    {
        int _RewardFullMaxLevelEquipmentHero = (int)RewardFullEquipmentHero;
        if ((int)this.fullMAXLevelEquipment < _RewardFullMaxLevelEquipmentHero)
            this.fullMAXLevelEquipment = (CompensateState)_RewardFullMaxLevelEquipmentHero;
    }

    public void SetFullEquipmentRewardState(CompensateState RewardFullEquipmentHero)
    {
        int _RewardFullEquipmentHero = (int)RewardFullEquipmentHero;
        if ((int)this.fullEquipment < _RewardFullEquipmentHero)
            this.fullEquipment = (CompensateState)_RewardFullEquipmentHero;
    }

    /// <summary>
    /// transcendStep counts from 1, so step 1 maps to slot 0. A step whose index is 3 or more
    /// returns without changing anything.
    /// </summary>
    public void SetTranscendRewardState(CompensateState RewardTranscend, int transcendStep)
    {
        int rewardIndex = transcendStep - 1;

        if (transcendList.Count <= rewardIndex)
            return;

        int _RewardTranscend = (int)RewardTranscend;

        // Possible also raises every lower step. Example: step 3 with Possible moves slots 0, 1
        // and 2 to Possible wherever they were Impossible. Any other state changes only the slot
        // for that step.
        if (RewardTranscend == CompensateState.Possible)
        {
            for (int i = 0; i < transcendStep; i++)
            {
                if ((int)transcendList[i] < _RewardTranscend)
                    transcendList[i] = (CompensateState)_RewardTranscend;
            }
        }
        else
        {
            if ((int)this.transcendList[rewardIndex] < _RewardTranscend)
                this.transcendList[rewardIndex] = (CompensateState)_RewardTranscend;
        }

    }

    /// <summary>
    /// Counts only Possible. States that are AlreadyGot or Disabled do not count as pending
    /// rewards.
    /// </summary>
    public int GetRewardCount()
    {
        int rewardTotalCount = 0;

        if (this.get == CompensateState.Possible)
            rewardTotalCount++;

        if (this.fullMAXLevelEquipment == CompensateState.Possible)
            rewardTotalCount++;

        if (this.isMaxLevel == CompensateState.Possible)
            rewardTotalCount++;
        
        if (this.fullEquipment == CompensateState.Possible)
            rewardTotalCount++;

        if (this.transcendList[0] == CompensateState.Possible)
            rewardTotalCount++;
        if (this.transcendList[1] == CompensateState.Possible)
            rewardTotalCount++;
        if (this.transcendList[2] == CompensateState.Possible)
            rewardTotalCount++;

        return rewardTotalCount;
    }
}
}
