/*
 * Models one owned hero on top of the shared hero base. It adds the hero's term status, its temple
 * placement, and its cooldown ("sleep"), dispatch and combination timers, as well as equipment
 * stat bonuses and level-based skill choice. Most timed states are driven by property setters.
 * Assigning a nonzero timestamp sets the hero state and, in build mode, registers a server-time
 * timer keyed by the hero id whose callback later moves the hero on. Assigning zero removes that
 * timer. Init rebuilds stats and skills from the product table, and the exp setter calls Init
 * again on level-up. Deserialize feeds saved values back through most of these setters, so states
 * and timers are rebuilt on load.
 */
using System;
using System.Collections.Generic;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using LocalizationSystem;
using Player.Bg;
using Player.Skill;
using UnityEngine;

namespace Player.Hero
{
    /// <summary>
    /// Concrete hero returned by CreateBaseHeroObject. The temple object and its id are kept
    /// together, and linking or unlinking also updates the temple's currentHero back-pointer.
    /// </summary>
    public class HeroObject : BaseHeroObject
    {
        // 이벤트 아이템으로 얻은 영구 영웅인지 판별용
        private TermHeroType _termheroType;

        // 영웅 유효 시작 시간
        private long _term_start_ts;

        // 영웅 유효 종료 시간
        private long _term_end_ts;

        /// <summary>
        /// Temple block this hero is placed in. While set, the defense ranges and the defense block
        /// are read from it instead of from the hero's own values.
        /// </summary>
        private BgHeroTemple _currentBgHeroTemple;

        /// <summary>
        /// Server timestamp at which the cooldown began; 0 means the hero is not cooling down.
        /// </summary>
        private long _sleepStartTime;

        /// <summary>
        /// Dispatch end timestamp; any nonzero value puts the hero into HERO_SHIP.
        /// </summary>
        private long _heroDispatchEndTime;

        /// <summary>
        /// Server timestamp at which combination finishes; 0 means no combination is pending.
        /// </summary>
        private long _heroCombineCompleteTime;

        public HeroObject()
        {
        }

        // 레벨업 이펙트 때문에 오버라이드
        public override int exp
        {
            get
            {
                return _exp;
            }

            set
            {
                _exp = value;

                // Level implied by the new exp for this grade. Only a rise above the current level
                // triggers the rebuild below; lowering exp just stores the value.
                int level = HeroTable.instance.GetHeroLevelFromExp(heroProductTable.grade, _exp);

                // 레벨업
                if (level > this.level)
                {
                    // This local shadows the property, so this.heroProductTable still refers to
                    // the old table until Init replaces it.
                    HeroProductTable heroProductTable = HeroTable.instance
                        .GetHeroProductTableFromTypeAndLevel(
                            this.heroProductTable.heroType, level);

                    // Init swaps in the new level's table, resets _exp to that level's base exp,
                    // sets state to IDLE and recomputes stats and skills. That is why _exp is
                    // written again afterwards.
                    Init(id, heroData, heroProductTable, slotEquipmentList, ownerID);

                    // isMaxLevel now reflects the new level, so reaching the cap marks the
                    // collection's max-level reward as claimable.
                    if (isMaxLevel && heroData.heroCollectionObjects.ContainsKey(this.heroProductTable.heroType))
                    {
                        heroData.heroCollectionObjects[this.heroProductTable.heroType].SetMaxLevelRewardState(
                            HeroCollectionObject.CompensateState.Possible);
                    }

                    // 계산 결과
                    _exp = value;
                }
            }
        }

        /// <summary>
        /// The setter always writes the hero's own range, even while a temple is linked. The getter
        /// prefers the temple's table for as long as the link exists.
        /// </summary>
        public override int defenseNearRange
        {
            get
            {
                // 영웅 성전에 건설 중일 때는 영웅 성전 블록에 설정된 공격 근거리 거리 반환
                if (currentBgHeroTemple != null)
                {
                    return currentBgHeroTemple.bgProductTable.nearRange;
                }

                // 영웅이 방어 스킬로 공격 가능한 근거리 거리 반환
                return _defenseNearRange;
            }

            set { _defenseNearRange = value; }
        }

        public override int defenseAttackRange
        {
            get
            {
                // 영웅 성전안에서 공격시에는 영웅 성전의 공격 거리 반환
                if (currentBgHeroTemple != null)
                {
                    return currentBgHeroTemple.bgProductTable.attackRange;
                }

                // 영웅이 방어 스킬로 공격 가능한 원거리 거리 반환
                return _defenseAttackRange;
            }

            set { _defenseAttackRange = value; }
        }

        // 영웅 방어 스킬을 위한 블록 위치. 
        // UnitObject에서 건축검사를 건너뛰도록 해야 한다.
        public override BgObject defenseBgObject
        {
            get
            {
                if (currentBgHeroTemple != null)
                {
                    return currentBgHeroTemple;
                }

                return _defenseBgObject;
            }

            set { _defenseBgObject = value; }
        }

        public bool isLimited { get; set; }
        public TermHeroType termHeroType { get{return _termheroType;} set{_termheroType=value;} }
        /// <summary>
        /// True for both TERM and TERM_GROWTH; only NONE counts as a permanent hero.
        /// </summary>
        public bool isTermHeroType
        {
            get
            {
                return _termheroType == TermHeroType.NONE ? false : true;
            }
        }
        /// <summary>
        /// Narrower than isTermHeroType: false for TERM_GROWTH.
        /// </summary>
        public bool isOnlyTermHeroType
        {
            get
            {
                return _termheroType == TermHeroType.TERM ? true : false;
            }
        }

        public bool isOnlyTermGrowthHeroType
        {
            get
            {
                return _termheroType == TermHeroType.TERM_GROWTH ? true : false;
            }
        }

        /// <summary>
        /// Saved and loaded under the NEED_LEVEL key.
        /// </summary>
        public int getHeroLevel { get; set; }
        /// <summary>
        /// Saved as VIEW. While true, the term_end_ts setter neither expires the hero nor starts
        /// its term timer.
        /// </summary>
        public bool isView { get; set; }
        public int termRenewalCount { get; set; }
        /// <summary>
        /// Always serialized as GET_TS, even when 0.
        /// </summary>
        public long term_get_ts { get; set; }

        public long term_start_ts
        {
            get { return _term_start_ts; }
            set { _term_start_ts = value; }
        }

        /// <summary>
        /// Setting the end time is also how a term hero is checked for expiry and scheduled. For
        /// this to work, the term type and isView must already be set when this runs, which
        /// Deserialize ensures by reading TERM, TERM_GROWTH and VIEW before TERM_END_TS.
        /// </summary>
        public long term_end_ts
        {
            get { return _term_end_ts; }
            set
            {
                _term_end_ts = value;

                if (value == 0)
                {
                    // 이벤트로 받은 영웅은 시간이 되면 사라지게 된다.
                    if (TimerManager.instance.IsTimerExist(GetTermTimerId()))
                        TimerManager.instance.RemoveTimerItem(GetTermTimerId());
                }
                else
                {
                    // Expiry and timer setup apply only to term heroes and only in BUILD mode. In
                    // other modes the value is stored and nothing else happens.
                    if (isTermHeroType) // if it is term hero type
                    {
                        // 만료된 영웅 판별
                        if (!isView && JWWW.instance.serverTimestamp.GetRemainingTime(_term_end_ts) <= 0 && RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.BUILD)
                        {
                            // The temple is cleared before the state becomes EXPIRED_HERO. As a
                            // result, the currentBgHeroTemple setter takes its normal null branch
                            // and also clears the temple's currentHero.
                            currentBgHeroTemple = null;
                            currentBgHeroTempleId = string.Empty;
                            state = HeroState.EXPIRED_HERO;
                        }

                        // Covers both this call's expiry and a hero that was already expired by an
                        // earlier call or by FinishTermHeroNow.
                        if (state != HeroState.EXPIRED_HERO)
                        {
                            if (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.BUILD)
                            {
                                if (!isView)
                                {
                                    // An existing timer is left as it is, so changing the end time
                                    // while one runs does not reschedule it. AddTermEndTimestamp
                                    // removes the timer for that reason.
                                    if (!TimerManager.instance.IsTimerExist(GetTermTimerId()))
                                    {
                                        long duration = JWWW.instance.serverTimestamp.GetRemainingTime(term_end_ts);
                                        // No timer is added when the remaining time is zero or
                                        // less. The expiry check above already handles that case
                                        // when isView is false.
                                        if (duration > 0)
                                        {
                                            TimerManager.instance.AddTimerItem(TimerManager.TimerType.ServerTime
                                                                               , GetTermTimerId()
                                                                               , FinishTermHeroCallback
                                                                               , this
                                                                               , duration);
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Setting a temple links both ways and records its id. Setting null unlinks the old
        /// temple, found through the stored id.
        /// </summary>
        public BgHeroTemple currentBgHeroTemple
        {
            get { return _currentBgHeroTemple; }
            set
            {
                // 만료된 영웅은 성전에 연결할 수 없음.
                if (isTermHeroType && state == HeroState.EXPIRED_HERO)
                {
                    _currentBgHeroTemple = null;
                    currentBgHeroTempleId = string.Empty;
                    return;
                }

                _currentBgHeroTemple = value;

                if (_currentBgHeroTemple != null)
                {
                    // Back-pointer, so the temple knows which hero occupies it. The id is kept for
                    // Serialize and ArrangeData.
                    _currentBgHeroTemple.currentHero = this;
                    currentBgHeroTempleId = _currentBgHeroTemple.id;
                }
                else
                {
                    // The previous temple is located by id rather than by the old object. If the
                    // id is empty or no longer resolves, only this side is cleared.
                    if (!String.IsNullOrEmpty(currentBgHeroTempleId))
                    {
                        BgHeroTemple bgHeroTemple = playerData.bgData.GetBgObject(currentBgHeroTempleId) as BgHeroTemple;
                        if (bgHeroTemple != null)
                        {
                            bgHeroTemple.currentHero = null;
                        }
                    }

                    currentBgHeroTempleId = string.Empty;
                }
            }
        }

        /// <summary>
        /// Serialized under the replaced MY_BGHEROTEMPLE_ID key. ArrangeData turns it back into the
        /// temple object.
        /// </summary>
        public string currentBgHeroTempleId { get; set; }

        /// <summary>
        /// Assigning the cooldown start both sets the state and, in build mode, schedules the
        /// wake-up timer. It reads _heroProductTable.coolTime, so the product table must be set
        /// before this runs.
        /// </summary>
        public long sleepStartTime
        {
            get { return _sleepStartTime; }
            set
            {
                _sleepStartTime = value;

                // 쿨타임에서 해제됐을 경우
                if (value == 0)
                {
                    if (TimerManager.instance.IsTimerExist(GetSleepTimerID()))
                        TimerManager.instance.RemoveTimerItem(GetSleepTimerID());

                    state = HeroState.IDLE;
                }
                else // 쿨타임이 시작됐을 경우
                {
                    // Still sleeping while elapsed time is under coolTime. Example: coolTime 600
                    // and 200 elapsed gives SLEEPING with a 400 timer; 700 elapsed gives IDLE.
                    state = (JWWW.instance.serverTimestamp.GetDuration(_sleepStartTime) < _heroProductTable.coolTime)
                            ? HeroState.SLEEPING : HeroState.IDLE;

                    if (state == HeroState.SLEEPING)
                    {
                        // Outside BUILD mode the state can be SLEEPING with no timer. In that case
                        // the remaining-time getters below report 0.
                        if (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.BUILD)
                        {
                            if (!TimerManager.instance.IsTimerExist(GetSleepTimerID()))
                            {
                                long duration = JWWW.instance.serverTimestamp.GetDuration(_sleepStartTime);
                                long time = _heroProductTable.coolTime - duration;
                                if (time > 0)
                                {
                                    TimerManager.instance.AddTimerItem(TimerManager.TimerType.ServerTime, GetSleepTimerID(), FinishSleepCallback,
                                                                       this, time);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A cooldown that has already run out is stored as 0, so Serialize drops
                        // it and the getters treat the hero as awake.
                        _sleepStartTime = 0;
                    }
                }

            }
        }

        /// <summary>
        /// Reads the live timer rather than the timestamp. Returns "0s" when not sleeping, when no
        /// timer exists, or when no time is left.
        /// </summary>
        public string remainingSleepTimeString
        {
            get
            {
                if (_sleepStartTime != 0)
                {
                    if (TimerManager.instance.IsTimerExist(GetSleepTimerID()))
                    {
                        long time = TimerManager.instance.GetRemainingTime(GetSleepTimerID());
                        if (time > 0)
                            return JWWW.instance.serverTimestamp.GetRemainingTimeToString(time, false);

                    }

                }

                return "0s";
            }
        }

        /// <summary>
        /// Raw remaining time taken from the sleep timer, or 0 when the hero is not sleeping or no
        /// timer is registered.
        /// </summary>
        public long remainingSleepTime
        {
            get
            {
                if (_sleepStartTime != 0)
                {
                    if (TimerManager.instance.IsTimerExist(GetSleepTimerID()))
                    {
                        return TimerManager.instance.GetRemainingTime(GetSleepTimerID());
                    }
                }

                return 0;
            }
        }

        /// <summary>
        /// Fraction of the cooldown already served. Example: coolTime 600 with 150 remaining gives
        /// (600 - 150) / 600 = 0.75.
        /// </summary>
        public float progressSleepTime
        {
            get
            {
                if (_sleepStartTime != 0)
                {
                    long remainedTime = TimerManager.instance.GetRemainingTime(GetSleepTimerID());
                    long coolTime = heroProductTable.coolTime;

                    return (float) (coolTime - remainedTime) / (float) coolTime;
                }

                return 0f;
            }
        }

        /// <summary>
        /// A nonzero value only sets HERO_SHIP and registers no timer. Zero removes any dispatch
        /// timer but leaves the state unchanged.
        /// </summary>
        public long heroDispatchEndTime
        {
            get { return _heroDispatchEndTime; }
            set
            {
                _heroDispatchEndTime = value;

                if (value == 0)
                {
                    if (TimerManager.instance.IsTimerExist(GetHeroShipTimerID()))
                        TimerManager.instance.RemoveTimerItem(GetHeroShipTimerID());
                }
                else
                {
                    state = HeroState.HERO_SHIP;
                }

            }
        }

        /// <summary>
        /// A nonzero completion time gives COMBINING if it lies in the future, otherwise
        /// COMBINE_COMPLETE_AND_STANDBY. Zero ends combination and returns the hero to IDLE.
        /// </summary>
        public long heroCombineCompleteTime
        {
            get { return _heroCombineCompleteTime; }
            set
            {
                _heroCombineCompleteTime = value;

                if (value == 0)
                {
                    if (TimerManager.instance.IsTimerExist(GetHeroCombineTimerID()))
                        TimerManager.instance.RemoveTimerItem(GetHeroCombineTimerID());

                    state = HeroState.IDLE;
                }
                else
                {
                    state = (JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() < _heroCombineCompleteTime)
                            ? HeroState.COMBINING : HeroState.COMBINE_COMPLETE_AND_STANDBY;

                    if (state == HeroState.COMBINING)
                    {
                        if (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.BUILD)
                        {
                            if (!TimerManager.instance.IsTimerExist(GetHeroCombineTimerID()))
                            {
                                // The timer length is the time left until completion. When it
                                // fires, HeroCombineCompleteCallback switches the state to
                                // standby.
                                long time = JWWW.instance.serverTimestamp.GetRemainingTime(_heroCombineCompleteTime);
                                if (time > 0)
                                {
                                    TimerManager.instance.AddTimerItem(TimerManager.TimerType.ServerTime, GetHeroCombineTimerID(), HeroCombineCompleteCallback,
                                                                       this, time);
                                }
                            }
                        }
                    }
                    else if (state == HeroState.COMBINE_COMPLETE_AND_STANDBY)
                    {
                    }

                }
            }
        }

        /// <summary>
        /// Saved as PERMANENT_BUY_CNT. Any value above 0 makes isPurchase refuse.
        /// </summary>
        public int termHeroBuyCount { get; set; }

        /// <summary>
        /// Reset to false by both ArrangeData and Reset.
        /// </summary>
        public bool isAffectedBySkillImmortal { get; set; }

        /// <summary>
        /// Worth of this hero when used as enhancement material: its exp scaled by a percentage
        /// from the grade table, plus the exp of every equipped item. Example: exp 1000, rate 50
        /// and items worth 30 and 20 give 1000 * 50 / 100 + 50 = 550.
        /// </summary>
        public override int GetHeroEnhanceMaterialValue(int enhanceTargetGrade)
        {
            int reinforceGrade = enhanceTargetGrade;
            int materialGrade = heroProductTable.grade;
            // The percentage depends on the target's grade and this hero's own grade.
            int rate = HeroTable.instance.getHeroLevelUpRatioFromGrade(reinforceGrade, materialGrade);

            int equipmentExp = 0;
            foreach (KeyValuePair<HeroEquipSlotType, HeroEquipmentObject> slot in slotEquipmentList)
            {
                equipmentExp += slot.Value.heroEquipmentProductTable.exp;
            }

            // Integer math: multiplying before dividing by 100 keeps the percentage from being
            // truncated to zero for small rates.
            return exp * rate / 100 + equipmentExp;
        }

        /// <summary>
        /// Factory typed as the base class, so callers can create heroes without naming this type.
        /// </summary>
        public static BaseHeroObject CreateBaseHeroObject()
        {
            return new HeroObject();
        }

        public override void Init(string heroID, HeroData heroData, HeroProductTable heroProductTable,
                                  Dictionary<HeroEquipSlotType, HeroEquipmentObject> slotEquipmentList = null, string ownerID = "")
        {
            // The base runs first; the steps below rely on the fields it sets.
            base.Init(heroID, heroData, heroProductTable, slotEquipmentList, ownerID);

            // A null list becomes an empty dictionary so that the equipment loops in
            // CalculateHpDamageSpeed and elsewhere always have something to iterate.
            if (slotEquipmentList == null)
                slotEquipmentList = new Dictionary<HeroEquipSlotType, HeroEquipmentObject>();

            this.slotEquipmentList = slotEquipmentList;
            // Init always resets the state to IDLE, including when it is called from the exp
            // setter on level-up.
            state = HeroState.IDLE;
            // exp is reset to the minimum exp of the current level.
            _exp = HeroTable.instance.GetHeroExpFromLevel(heroProductTable.grade, level);

            // Stats are computed before skills, and both need the equipment list assigned just
            // above.
            CalculateHpDamageSpeed();
            InitSkillTable();
        }

        // 장비 아이템으로 강화된 능력치를 계산하여 설정해준다.

        public override void CalculateHpDamageSpeed()
        {
            // Equipment bonuses are added on top of what the base computed, and the fever
            // multipliers scale the table value plus equipment. Example: table hp 100, equipment
            // hp 20 and feverHp 0.1 add 20 + (int)(120 * 0.1) = 32 hp.
            base.CalculateHpDamageSpeed();

            int equipmentHp = 0;
            int equipmentAttackDamage = 0;
            float equipmentSpeed = 0f;

            if (slotEquipmentList.Count > 0)
            {
                foreach (KeyValuePair<HeroEquipSlotType, HeroEquipmentObject> current in slotEquipmentList)
                {
                    equipmentAttackDamage += current.Value.GetFinalDamage(true);
                    equipmentHp += current.Value.GetFinalHp(true);
                    equipmentSpeed += current.Value.GetFinalSpeed();
                }
            }

            hp += equipmentHp + (int) ((heroProductTable.hp + equipmentHp) * feverHp);
            // maxHp includes all bonuses, so Reset refills to the boosted value.
            maxHp = hp;
            attackDamage += equipmentAttackDamage + (int) ((heroProductTable.attackDamage + equipmentAttackDamage) * feverDamage);
            speed += equipmentSpeed + (heroProductTable.movementSpeed + equipmentSpeed) * feverSpeed;

            // A recorded prevHp is restored after recalculation, so recomputing stats does not
            // heal a damaged hero.
            if (prevHp > 0)
            {
                hp = prevHp;
            }
        }

        public override void InitSkillTable()
        {
            // Skill names from the type info table are resolved through SkillTable. Names missing
            // from SkillTable are skipped without error.
            base.InitSkillTable();

            HeroTypeInfoTable heroTypeInfoTable = HeroTable.instance.GetHeroTypeInfoTable(heroProductTable.heroType);

            // Without type info, no skills are added here and UpdateSkillInfo is not called from
            // this method.
            if (heroTypeInfoTable != null)
            {
                foreach (string currentSkill in heroTypeInfoTable.passiveSkillList)
                {
                    if (SkillTable.instance.skillTableList.ContainsKey(currentSkill))
                    {
                        SkillCommonTable skillTable = SkillTable.instance.skillTableList[currentSkill];
                        heroPassiveSkillTableList.Add(skillTable);
                    }
                }

                foreach (string currentSkill in heroTypeInfoTable.activeSkillList)
                {
                    if (SkillTable.instance.skillTableList.ContainsKey(currentSkill))
                    {
                        SkillCommonTable skillTable = SkillTable.instance.skillTableList[currentSkill];
                        heroActiveSkillTableList.Add(skillTable);
                    }
                }

                if (!String.IsNullOrEmpty(heroTypeInfoTable.defenseSkill) && SkillTable.instance.skillTableList.ContainsKey(heroTypeInfoTable.defenseSkill))
                {
                    currentHeroDefenseSkillTable = SkillTable.instance.skillTableList[heroTypeInfoTable.defenseSkill];
                }

                UpdateSkillInfo();
            }
        }

        public override void UpdateSkillInfo()
        {
            base.UpdateSkillInfo();

            // The passive skill is always the first one listed.
            if (heroPassiveSkillTableList.Count > 0)
            {
                currentHeroPassiveSkillTable = heroPassiveSkillTableList[0];
            }

            // The config list holds ascending level thresholds, and threshold i selects active
            // skill i. Example: thresholds [1, 10, 20] with level 15 match [10, 20), so the second
            // active skill is chosen. Level 25 picks the third.
            if (heroActiveSkillTableList.Count > 0)
            {
                List<int> changeHeroActiveSkillLevelList = ConfigDataTable.instance.changeActiveSkillByHeroLevelList;

                for (int i = 0; i < changeHeroActiveSkillLevelList.Count; i++)
                {
                    // 마지막이 아니면
                    if (changeHeroActiveSkillLevelList.Count > i + 1)
                    {
                        // The bounds are half-open, so a level equal to the next threshold falls
                        // into the next range.
                        if (level >= changeHeroActiveSkillLevelList[i] && level < changeHeroActiveSkillLevelList[i + 1])
                        {
                            // A threshold with no matching active skill is ignored.
                            if (i < heroActiveSkillTableList.Count)
                                currentHeroActiveSkillTable = heroActiveSkillTableList[i];
                        }
                    }
                    else
                    {
                        // The last range ends below 99. Level 99 or higher, or a level under the
                        // first threshold, matches nothing and keeps whatever active skill was set
                        // before.
                        if (level >= changeHeroActiveSkillLevelList[i] && level < 99)
                        {
                            if (i < heroActiveSkillTableList.Count)
                                currentHeroActiveSkillTable = heroActiveSkillTableList[i];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the saved temple id into the temple object once player data is in place. It
        /// then clears the immortal flag.
        /// </summary>
        public override void ArrangeData(bool isMine)
        {
            base.ArrangeData(isMine);

            // The currentBgHeroTemple setter re-establishes the temple's back-pointer. If the id
            // does not resolve, its null branch also clears the id. If the hero is an expired term
            // hero, the setter clears the link instead.
            if (currentBgHeroTemple == null && currentBgHeroTempleId != null)
                currentBgHeroTemple = heroData.playerData.bgData.GetBgObject(currentBgHeroTempleId) as BgHeroTemple;

            isAffectedBySkillImmortal = false;
        }

        /// <summary>
        /// Restores battle-time values: not deployed, full hp at maxHp, and no immortal effect.
        /// </summary>
        public void Reset()
        {
            isDeployed = false;
            hp = maxHp;
            isAffectedBySkillImmortal = false;
        }

        /// <summary>
        /// If the hero is still cooling down when its object is destroyed, the component is told to
        /// end the sleep motion. The sleep timestamp and state stay as they are.
        /// </summary>
        public override void DestroyHeroGo()
        {
            base.DestroyHeroGo();

            if (sleepStartTime != 0)
            {
                if (compHeroObject != null)
                {
                    compHeroObject.CompleteSleep();
                }
            }
        }

        /// <summary>
        /// Ends the cooldown at once. It writes the field directly rather than through the setter,
        /// then removes the timer and plays the wake-up motion and effect. FinishSleepCallback also
        /// routes here when the timer runs out.
        /// </summary>
        public void FinishSleepNow()
        {
            state = HeroState.IDLE;
            _sleepStartTime = 0;

            if (TimerManager.instance.IsTimerExist(GetSleepTimerID()))
                TimerManager.instance.RemoveTimerItem(GetSleepTimerID());

            // 잠자는 모션 종료
            if ((compHeroObject != null) && (compHeroObject.baseHeroObject != null))
            {
                compHeroObject.CompleteSleep();
                compHeroObject.CreateEffectCompleteSleep();
            }
        }

        /// <summary>
        /// Removes the timer first, then assigns 0 through the setter, which puts the hero back
        /// into IDLE.
        /// </summary>
        public void CompleteHeroCombine()
        {
            if (TimerManager.instance.IsTimerExist(GetHeroCombineTimerID()))
                TimerManager.instance.RemoveTimerItem(GetHeroCombineTimerID());
            
            heroCombineCompleteTime = 0;
        }

        #region 영웅 조합

        /// <summary>
        /// Per-hero timer key. Adding and removing must use the same id, so each timer type builds
        /// its key from the hero id in one place.
        /// </summary>
        string GetHeroCombineTimerID()
        {
            return ("HeroCombinationTimer_" + id);
        }

        /// <summary>
        /// Only changes the state. The completion time stays stored until CompleteHeroCombine
        /// clears it.
        /// </summary>
        void HeroCombineCompleteCallback(System.Object arg)
        {
            state = HeroState.COMBINE_COMPLETE_AND_STANDBY;
        }

        #endregion

        #region 기절

        private void FinishSleepCallback(System.Object arg)
        {
            FinishSleepNow();
        }

        /// <summary>
        /// Key under which the cooldown timer is added, queried and removed.
        /// </summary>
        public string GetSleepTimerID()
        {
            return ("sleep" + id);
        }

        #endregion

        #region 영웅 출항

        private void FinishHeroMissionCallback(System.Object arg)
        {
        }

        /// <summary>
        /// Key used when clearing the dispatch timer.
        /// </summary>
        public string GetHeroShipTimerID()
        {
            return ("heroship" + id);
        }

        #endregion

        #region 장비 슬롯 관련 (남은 슬롯 / 장착중인 장비 / 장비 하기 / 장비해제한 장비도 첫 번째 이미지로 출력되도록)

        /// <summary>
        /// Number of equipment slots this hero type allows, from 0 to 4: one for each non-empty
        /// equipment list in its type info. Returns 0 when the slot dictionary is null.
        /// </summary>
        public int GetEquipmentSlotCount()
        {
            if (slotEquipmentList == null)
                return 0;

            HeroTypeInfoTable heroTypeInfoTable = HeroTable.instance.GetHeroTypeInfoTable(heroProductTable.heroType);

            int equipableCount = 0;

            if (heroTypeInfoTable.heroEquipmentList1.Count > 0)
            {
                equipableCount++;
            }

            if (heroTypeInfoTable.heroEquipmentList2.Count > 0)
            {
                equipableCount++;
            }

            if (heroTypeInfoTable.heroEquipmentList3.Count > 0)
            {
                equipableCount++;
            }

            if (heroTypeInfoTable.heroEquipmentList4.Count > 0)
            {
                equipableCount++;
            }

            return equipableCount;
        }

        /// <summary>
        /// True when every equipped slot other than BACK2 holds max-grade equipment and the
        /// equipped count covers all allowed slots. Example: 3 allowed and 3 max-grade items leaves
        /// the counter at 0, so true. With only 2 items the counter stays at 1, so false.
        /// </summary>
        public bool isFullMaxGradeSlot()
        {
            if (slotEquipmentList == null)
                return false;

            HeroTypeInfoTable heroTypeInfoTable = HeroTable.instance.GetHeroTypeInfoTable(heroProductTable.heroType);

            int equipableCount = 0;

            if (heroTypeInfoTable.heroEquipmentList1.Count > 0)
            {
                equipableCount++;
            }

            if (heroTypeInfoTable.heroEquipmentList2.Count > 0)
            {
                equipableCount++;
            }

            if (heroTypeInfoTable.heroEquipmentList3.Count > 0)
            {
                equipableCount++;
            }

            if (heroTypeInfoTable.heroEquipmentList4.Count > 0)
            {
                equipableCount++;
            }

            foreach (HeroEquipSlotType heroEquipSlotType in slotEquipmentList.Keys)
            {
                if (heroEquipSlotType == HeroEquipSlotType.BACK2)
                {
                    continue;
                }

                // A single non-max-grade item returns false immediately, whatever else is
                // equipped.
                if (slotEquipmentList[heroEquipSlotType].heroEquipmentProductTable.grade != HeroTable.EQUIPMENT_MAX_GRADE)
                {
                    return false;
                }

                equipableCount--;
            }

            // 장비 장착할 수 있는 최대한도까지 장착했는지
            if (equipableCount > 0)
                return false;

            return true;
        }

        /// <summary>
        /// Counts equipped slots other than BACK2 and returns true only when that count equals the
        /// allowed slot count exactly. Example: 4 allowed and 3 equipped leaves 1, so false.
        /// </summary>
        public bool isFullSlot()
        {
            if (slotEquipmentList == null)
                return false;

            HeroTypeInfoTable heroTypeInfoTable = HeroTable.instance.GetHeroTypeInfoTable(heroProductTable.heroType);

            int equipableCount = 0;

            if (heroTypeInfoTable.heroEquipmentList1.Count > 0)
            {
                equipableCount++;
            }

            if (heroTypeInfoTable.heroEquipmentList2.Count > 0)
            {
                equipableCount++;
            }

            if (heroTypeInfoTable.heroEquipmentList3.Count > 0)
            {
                equipableCount++;
            }

            if (heroTypeInfoTable.heroEquipmentList4.Count > 0)
            {
                equipableCount++;
            }

            // The keys are copied into a list before being walked.
            List<HeroEquipSlotType> tempEquipmentSlotList = new List<HeroEquipSlotType>(slotEquipmentList.Keys);

            for (int i = 0; i < tempEquipmentSlotList.Count; i++)
            {
                if (tempEquipmentSlotList[i] == HeroEquipSlotType.BACK2)
                {
                    continue;
                }
                else
                {
                    equipableCount--;
                }
            }

            // 장비 장착할 수 있는 최대한도까지 장착했는지
            if (equipableCount == 0)
                return true;

            return false;
        }

        /// <summary>
        /// Stores or replaces the item for the slot. For permanent heroes with a collection entry,
        /// it then marks the full-equipment and full-max-grade rewards as claimable. These rewards
        /// are only ever raised to Possible here, never lowered.
        /// </summary>
        public void EquipmentSlot(HeroEquipSlotType slotType, HeroEquipmentObject heroEquipmentObject)
        {
            // 장비 슬롯을 직접 터치하여 장비 아이템을 장착하는 경우 실패해서 처리하지 않았지만
            // 장비 아이템을 터치하는 경우 원하는 슬롯에 장비를 장착하도록 수정하는 과정에서 문제가 발생하고 있어 슬롯에 해당 장비 아이템을 저장하는 코드는 남겨둠

            if (slotEquipmentList.ContainsKey(slotType))
                slotEquipmentList[slotType] = heroEquipmentObject;
            else
                slotEquipmentList.Add(slotType, heroEquipmentObject);

            if (!isTermHeroType && heroData.heroCollectionObjects.ContainsKey(heroProductTable.heroType))
            {
                if (this.isFullSlot())
                {
                    heroData.heroCollectionObjects[heroProductTable.heroType].SetFullEquipmentRewardState(
                        HeroCollectionObject.CompensateState.Possible);
                }

                if (this.isFullMaxGradeSlot())
                {
                    heroData.heroCollectionObjects[heroProductTable.heroType].SetFullMaxLevelEquipmentRewardState(
                        HeroCollectionObject.CompensateState.Possible);
                }
            }
        }

        /// <summary>
        /// Picks the visual resource for a slot. The equipped item's resource is used first,
        /// matched to this hero's body type. Otherwise the default equipmentList entry is used, and
        /// null is returned when neither exists.
        /// </summary>
        public HeroEquipmentResourceTable GetHeroEquipmentProductTable(HeroEquipSlotType slotType)
        {
            HeroEquipmentResourceTable heroEquipmentProductTable = null;

            if (slotEquipmentList.ContainsKey(slotType))
            {
                heroEquipmentProductTable = GetEquipmentResourceTableByBodyType(slotEquipmentList[slotType].heroEquipmentProductTable);
            }

            if (heroEquipmentProductTable == null)
            {
                if (equipmentList.ContainsKey(slotType))
                {
                    heroEquipmentProductTable = equipmentList[slotType];
                }
            }

            return heroEquipmentProductTable;
        }

        #endregion

        /// <summary>
        /// Extra action-log fields: HERO_UID for sell, equipment buy, equipment equip and immediate
        /// cooldown logs. Every other log type gets an empty dictionary.
        /// </summary>
        public virtual Dictionary<string, object> SerializeActionLog(RenriVo.Manager.ActionLogType actionLogType)
        {
            Dictionary<string, System.Object> actionLogExtraInfo = new Dictionary<string, System.Object>();

            if (actionLogType == RenriVo.Manager.ActionLogType.HERO_SELL ||
                actionLogType == RenriVo.Manager.ActionLogType.HERO_EQUIPMENT_BUY ||
                actionLogType == RenriVo.Manager.ActionLogType.HERO_EQUIPMENT_EQUIP ||
                actionLogType == RenriVo.Manager.ActionLogType.HERO_COOLTIME_IMMEDIATE)
            {
                actionLogExtraInfo.Add(("HERO_UID"), id);
            }

            return actionLogExtraInfo;
        }

        #region 영웅 기간 만료 관련

        /// <summary>
        /// Expires a term hero: it sets EXPIRED_HERO, drops the term timer, destroys the hero's
        /// game object if present, shows the expiry message for 5 seconds and unlinks the temple.
        /// </summary>
        public void FinishTermHeroNow()
        {
            // The state is set first. Because of that, the currentBgHeroTemple setter below takes
            // its expired-hero branch, which does not touch the temple, so the temple's
            // currentHero is cleared by hand before it.
            state = HeroState.EXPIRED_HERO;

            if (TimerManager.instance.IsTimerExist(GetTermTimerId()))
                TimerManager.instance.RemoveTimerItem(GetTermTimerId());

            if ((compHeroObject != null) && (compHeroObject.baseHeroObject != null))
            {
                GameObject.Destroy(heroObjectGo);
            }
            RenriVo.GUI.NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_ExpireHero), 5f);

            if (currentBgHeroTemple != null)
            {
                if (!String.IsNullOrEmpty(currentBgHeroTempleId))
                {
                    BgHeroTemple bgHeroTemple = playerData.bgData.GetBgObject(currentBgHeroTempleId) as BgHeroTemple;
                    if (bgHeroTemple != null)
                    {
                        bgHeroTemple.currentHero = null;
                    }
                }

                currentBgHeroTemple = null;
                currentBgHeroTempleId = string.Empty;
            }

        }

        /// <summary>
        /// Key for the term timer that FinishTermHeroCallback answers.
        /// </summary>
        public string GetTermTimerId()
        {
            return ("term" + id);
        }

        private void FinishTermHeroCallback(System.Object arg)
        {
            FinishTermHeroNow();
        }

        /// <summary>
        /// Decides whether this term hero may be bought outright and shows the reason when it may
        /// not. Already bought gives CannotPurchase2. Term already over gives Expire. A negative
        /// gem price on the level-1 product table gives CannotPurchase. Otherwise it returns true.
        /// </summary>
        public bool isPurchase()
        {
            bool isPossible = false;
            if (termHeroBuyCount > 0)
            {
                RenriVo.GUI.NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_CannotPurchase2), 5f);
            }
            else if (term_end_ts > RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
            {
                var heroType = _heroProductTable.heroType;
                HeroProductTable heroProduct = HeroTable.instance.GetHeroProductTable(heroType, 1);
                if (heroProduct.priceGem < 0)
                {
                    RenriVo.GUI.NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_CannotPurchase), 5f);
                }
                else
                {
                    isPossible = true;
                }
            }
            else
            {
                RenriVo.GUI.NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_Expire), 5f);
            }

            return isPossible;
        }

        /// <summary>
        /// Extends the term by the given amount. It removes the running timer and writes the field
        /// directly, so no new timer is scheduled until term_end_ts is assigned again.
        /// </summary>
        public void AddTermEndTimestamp(long timestamp)
        {
            if (TimerManager.instance.IsTimerExist(GetTermTimerId()))
                TimerManager.instance.RemoveTimerItem(GetTermTimerId());
            
            _term_end_ts += timestamp;
        }

        #endregion



        /// <summary>
        /// Revive cost in gems for this grade, read from config for grades 1 to 7. Any other grade
        /// uses the grade-1 cost.
        /// </summary>
        public int GetReviveGem()
        {
            switch (heroProductTable.grade)
            {
                case 1:
                    return ConfigDataTable.instance.winningStreakGrade1HeroReviveCost;

                case 2:
                    return ConfigDataTable.instance.winningStreakGrade2HeroReviveCost;

                case 3:
                    return ConfigDataTable.instance.winningStreakGrade3HeroReviveCost;

                case 4:
                    return ConfigDataTable.instance.winningStreakGrade4HeroReviveCost;

                case 5:
                    return ConfigDataTable.instance.winningStreakGrade5HeroReviveCost;

                case 6:
                    return ConfigDataTable.instance.winningStreakGrade6HeroReviveCost;

                case 7:
                    return ConfigDataTable.instance.winningStreakGrade7HeroReviveCost;
                
                default:
                    return ConfigDataTable.instance.winningStreakGrade1HeroReviveCost;
            }
        }

        public override void UseSkillExecutor()
        {
        }

        /// <summary>
        /// Attacker heroes get an active skill with its UI, except during defense or
        /// defense-mission modes. Defenders get one with UI in those defense modes, and without UI
        /// in attack missions whose mission table enables defense skills. In all other cases no
        /// active skill is created.
        /// </summary>
        public override void CreateActiveSkill()
        {
            if (compHeroObject.isAttacker)
            {
                // 방어전 중일 때 공격용 영웅 생성시는 ActiveSkill 생성하지 않음
                if (
                    RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.DEFENSE ||
                    RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.DEFENSE_MISSION)
                {
                    return;
                }

                if (currentHeroActiveSkillTable != null)
                {
                    compHeroObject.activeSkill = CompSkillObject.Create(this, currentHeroActiveSkillTable);

                    compHeroObject.uiHeroSkillInfo =
                        RenriVo.GUI.NguiController.instance.CreateUIHeroSkillInfo(this);
                }
            }
            else
            {
                if (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.DEFENSE ||
                    RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.DEFENSE_MISSION)
                {
                    if (currentHeroActiveSkillTable != null)
                    {
                        compHeroObject.activeSkill = CompSkillObject.Create(this, currentHeroActiveSkillTable);

                        compHeroObject.uiHeroSkillInfo =
                            RenriVo.GUI.NguiController.instance.CreateUIHeroSkillInfo(this);
                    }
                }
                else if (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.ATTACK_MISSION &&
                         RenriVo.Controller.Main.instance.currentBattleController.currentMissionTable.useDefenseSkill == true)
                {
                    if (currentHeroActiveSkillTable != null)
                    {
                        compHeroObject.activeSkill = CompSkillObject.Create(this, currentHeroActiveSkillTable);
                    }
                }
            }
        }

        /// <summary>
        /// Only attacker-side heroes get a passive skill.
        /// </summary>
        public override void CreatePassiveSkill()
        {
            if (compHeroObject.isAttacker)
            {

                if (currentHeroPassiveSkillTable != null)
                {
                    compHeroObject.passiveSkill = CompSkillObject.Create(this, currentHeroPassiveSkillTable);
                }
            }
        }

        // 방어전용 패시브 스킬
        public override void CreateDefenseSkill()
        {
            // Only defenders at max level get the defense skill, and it is used immediately at the
            // component's attackable position once created.
            if (compHeroObject.isAttacker == false)
            {
                // 만렙 영웅만 가능함.
                if (isMaxLevel == false)
                    return;

                if (currentHeroDefenseSkillTable != null)
                {
                    compHeroObject.defenseSkill = CompSkillObject.Create(this, currentHeroDefenseSkillTable);
                    if (compHeroObject.defenseSkill != null)
                        compHeroObject.defenseSkill.UseSkill(compHeroObject.attackablePosition);
                }

            }
        }

        public override void CreateExecutorSkill()
        {
        }


        // 영웅 데이터 관리
        public override Dictionary<string, object> Serialize()
        {
            // Optional values are written only when nonzero or non-empty, so Deserialize must
            // treat missing keys as defaults. The temple id and IS_LIMITED keys go through
            // OptimizationKeyTable, and Deserialize looks them up the same way.
            Dictionary<string, System.Object> dic = base.Serialize();

            if (!String.IsNullOrEmpty(currentBgHeroTempleId))
                dic.Add((RenriVo.Base.OptimizationKeyTable.instance.GetReplaceKey("MY_BGHEROTEMPLE_ID")), currentBgHeroTempleId);

            if (sleepStartTime != 0)
                dic.Add("SLEEP_START_TIME", sleepStartTime);

            if (heroCombineCompleteTime != 0)
                dic.Add("HERO_COMBINE_COMPLETE_TIME", heroCombineCompleteTime);

            // 서버에서 처리하는 영구/기간제 영웅 데이터 관리
            switch (_termheroType)
            {
                // Both flags are always written. NONE is stored as false/false, and each term type
                // sets exactly one flag.
                case TermHeroType.NONE:
                    dic.Add("TERM", false);
                    dic.Add("TERM_GROWTH", false);
                    break;
                case TermHeroType.TERM:
                    dic.Add("TERM", true);
                    dic.Add("TERM_GROWTH", false);
                    break;
                case TermHeroType.TERM_GROWTH:
                    dic.Add("TERM", false);
                    dic.Add("TERM_GROWTH", true);
                    break;
            }
            dic.Add("VIEW", isView);
            dic.Add("NEED_LEVEL", getHeroLevel);
            dic.Add("TERM_EXTEND_COUNT", termRenewalCount);
            dic.Add("GET_TS", term_get_ts);
            if (term_start_ts != 0)
                dic.Add("TERM_START_TS", term_start_ts);
            if (term_end_ts != 0)
                dic.Add("TERM_END_TS", term_end_ts);
            if (heroDispatchEndTime != 0)
                dic.Add("DISPATCH_END_TS", heroDispatchEndTime);
            if (termHeroBuyCount != 0)
                dic.Add("PERMANENT_BUY_CNT", termHeroBuyCount);

            dic.Add(RenriVo.Base.OptimizationKeyTable.instance.GetReplaceKey("IS_LIMITED"), isLimited);
            return dic;
        }

        public override void Deserialize(Dictionary<string, object> dic)
        {
            // Order matters here. The base fields come first, the term type and VIEW are read
            // before TERM_END_TS, and the final expiry check runs last.
            base.Deserialize(dic);
            if (dic.ContainsKey("SLEEP_START_TIME"))
            {
                // Goes through the setter, so the SLEEPING or IDLE state and the wake-up timer are
                // rebuilt.
                sleepStartTime = dic.GetLong("SLEEP_START_TIME");
            }

            if (dic.ContainsKey("HERO_COMBINE_COMPLETE_TIME"))
            {
                // Written to the field directly, so loading does not change the state or start a
                // combination timer.
                _heroCombineCompleteTime = dic.GetLong("HERO_COMBINE_COMPLETE_TIME");
            }

            if (dic.ContainsKey("DISPATCH_END_TS"))
            {
                // The setter sets HERO_SHIP for nonzero values, overriding any state set above by
                // sleep. The check below repeats this.
                heroDispatchEndTime = dic.GetLong("DISPATCH_END_TS");

                if (heroDispatchEndTime != 0)
                {
                    state = HeroState.HERO_SHIP;
                }
            }

            if (dic.ContainsKey(RenriVo.Base.OptimizationKeyTable.instance.GetReplaceKey("IS_LIMITED")))
            {
                isLimited = dic.GetBool(RenriVo.Base.OptimizationKeyTable.instance.GetReplaceKey("IS_LIMITED"));
            }

            // Starts as NONE, so a record without either flag loads as a permanent hero.
            _termheroType = TermHeroType.NONE;

            if (dic.ContainsKey("TERM"))
            {
                bool bTerm = dic.GetBool("TERM");
                if (bTerm)
                    _termheroType = TermHeroType.TERM;
            }

            // If both flags were true, TERM_GROWTH wins because it is read last.
            if (dic.ContainsKey("TERM_GROWTH"))
            {
                bool bTermGrowth = dic.GetBool("TERM_GROWTH");
                if (bTermGrowth)
                    _termheroType = TermHeroType.TERM_GROWTH;
            }

            if (dic.ContainsKey("VIEW"))
            {
                isView = dic.GetBool("VIEW");
            }
            if (dic.ContainsKey("NEED_LEVEL"))
            {
                getHeroLevel = dic.GetInt("NEED_LEVEL");
            }
            if (dic.ContainsKey("TERM_EXTEND_COUNT"))
            {
                termRenewalCount = dic.GetInt("TERM_EXTEND_COUNT");
            }
            if (dic.ContainsKey("GET_TS"))
            {
                term_get_ts = dic.GetLong("GET_TS");
            }
            if (dic.ContainsKey("TERM_START_TS"))
            {
                term_start_ts = dic.GetLong("TERM_START_TS");
            }
            if (dic.ContainsKey("TERM_END_TS"))
            {
                // Runs the term_end_ts setter with the type and VIEW already loaded, which may
                // expire the hero or start its term timer.
                term_end_ts = dic.GetLong("TERM_END_TS");
            }
            if (dic.ContainsKey("PERMANENT_BUY_CNT"))
            {
                termHeroBuyCount = dic.GetInt("PERMANENT_BUY_CNT");
            }

            if (dic.ContainsKey(RenriVo.Base.OptimizationKeyTable.instance.GetReplaceKey("MY_BGHEROTEMPLE_ID")))
            {
                currentBgHeroTempleId = dic.GetString(RenriVo.Base.OptimizationKeyTable.instance.GetReplaceKey("MY_BGHEROTEMPLE_ID"));
            }

            // 만료된 영웅 판별
            if (isTermHeroType && term_end_ts <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
            {
                _currentBgHeroTemple = null;
                currentBgHeroTempleId = String.Empty;
                _state = HeroState.EXPIRED_HERO;
            }
        }
    }
}
