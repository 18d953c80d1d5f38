/*
 * Runs a damage-over-time area skill. After UseSkill stamps the start time, Update adds up frame
 * time and calls IntervalDamage each time the total reaches the table interval, until the lifetime
 * ends. On each tick, spots whose action time has passed show their effects and play their sound
 * once per cast. After their damage delay they hit enemy background objects, troops and heroes
 * within a range taken from the spot's scale, using the table's flat damage. Reset runs at the
 * start of each cast and hides the effect instances that Awake created, so the first tick that
 * reaches each spot shows them again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CompSkillDotDamageOnEffect : CompSkillObject {
    [System.Serializable]
    public class SpotEffect
    {
        public GameObject goEffect;
        [System.NonSerialized]
        public GameObject goInstantiated;
        public bool inheritRotation;
        public float scale = 1f;
    }

    [System.Serializable]
    public class Spot
    {
        public string name;
        public Transform trPosition;
        public float range;
        public List<SpotEffect> spotEffect;
        public string soundName;
        public float soundDelay;

        [System.NonSerialized]
        public float damage = 10f;
        public float damageDelay;
        public float actionTime = 1;

        [System.NonSerialized]
        public bool fired;
        [System.NonSerialized]
        public bool damageApplied;
        [System.NonSerialized]
        public bool soundPlayed;
    }

    public List<Spot> listSpot = new List<Spot>();
    public string soundName;
    private Player.PlayerData _myPlayerData;

    /// <summary>
    /// Zero means idle: Update returns at once. UseSkill sets it, and the end of the lifetime sets
    /// it back to 0.
    /// </summary>
    private float _startTime;
    /// <summary>
    /// Seconds between damage ticks, copied from the table in Arrange.
    /// </summary>
    private float _intervalTime;
    /// <summary>
    /// Frame time added up since the last tick.
    /// </summary>
    private float _intervalDeltaTime;
    public float lifeTime
    {
        get;
        private set;
    }

    private Player.Skill.SkillDotDamageOnEffectTable _skillTable;

    public GameObject goEffect;

    public override void Init(Player.Hero.HeroObject heroObject, Player.Skill.SkillCommonTable skillTable)
    {
        base.Init(heroObject, skillTable);
        _skillTable = skillTable as Player.Skill.SkillDotDamageOnEffectTable;
        _myPlayerData = heroObject.heroData.playerData;
    }

    public override void Arrange()
    {
        base.Arrange();

        // 초기화에서 계산할 필요가 없는 데이터들은 여기서 계산한다.
        lifeTime = _skillTable.lifeTime;
        _intervalTime = _skillTable.interval;
    }

    public override void Destroy(bool forceDestruction = true)
    {
        base.Destroy(forceDestruction);
    }

    /// <summary>
    /// The effect instances are root objects made by Instantiate without a parent, so they are
    /// destroyed here explicitly.
    /// </summary>
    public void OnDestroy()
    {
        foreach (Spot spot in listSpot)
        {
            foreach (SpotEffect se in spot.spotEffect)
            {
                if (se.goInstantiated)
                {
                    Destroy(se.goInstantiated);
                }
            }
        }
    }

    protected override void Awake()
    {
        foreach (Spot spot in listSpot)
        {
            foreach (SpotEffect se in spot.spotEffect)
            {
                Quaternion rot = Quaternion.identity;
                if (se.inheritRotation)
                {
                    rot = spot.trPosition.rotation;
                }
                else
                {
                    rot = spot.trPosition.localRotation;
                }

                if (se.goEffect != null)
                {
                    // Instances start hidden; Reset places them, and IntervalDamage shows them
                    // once their spot's action time has passed.
                    se.goInstantiated = Instantiate(se.goEffect, spot.trPosition.position, rot) as GameObject;
                    se.goInstantiated.SetActive(false);
                }
            }
        }
    }

    protected override void Start()
    {
    }

    protected override void Update()
    {
        if (_startTime == 0)
            return;

        float deltaTime = Time.time - _startTime;
        if (deltaTime > lifeTime)
        {
            foreach (Spot spot in listSpot)
            {
                foreach (SpotEffect se in spot.spotEffect)
                {
                    if (se.goInstantiated)
                    {
                        se.goInstantiated.SetActive(false);
                    }
                }
            }

            gameObject.SetActive(false);
            // Clearing the start time keeps Update idle if the object is reactivated before the
            // next UseSkill.
            _startTime = 0;

            return;
        }

        // The tick fires on the frame after the total reaches the interval, and any excess is
        // dropped. With an interval of 0.5 and frames of 0.2 seconds, the total goes 0.2, 0.4, 0.6
        // and the fourth frame ticks, so a tick comes every 0.8 seconds.
        if (_intervalDeltaTime >= _intervalTime)
        {
            _intervalDeltaTime = 0;

            IntervalDamage();
        }
        else
        {
            _intervalDeltaTime += Time.deltaTime;
        }
    }

    // 데미지를 처리하는 구간 이미 상위쪽에서 시간을 업데이트하고 있다.
    public void IntervalDamage()
    {
        // Clearing at the start of each tick scopes the AddTargetToDamageList check below to this
        // tick, shared by all spots in it.
        ClearTargetList();

        if (listSpot.Count > 0)
        {
            // 시간차를 주고 실행하는 부분
            float deltaTime = Time.time - _startTime;
            foreach (Spot spot in listSpot)
            {
                // Spots before their action time get no effect, sound or damage on this tick.
                if (spot.actionTime > deltaTime)
                    continue;

                Vector3 pos = spot.trPosition.position;
                // The range is the spot's x scale over the skill object's x scale; for example 3
                // over 1.5 gives 2.
                float range = spot.trPosition.localScale.x / gameObject.transform.localScale.x;

                foreach (SpotEffect se in spot.spotEffect)
                {
                    // An instance is shown only while it is inactive, so it appears on the first
                    // tick past its action time and stays visible until Reset or the end of the
                    // lifetime.
                    if ((se.goEffect) && se.goInstantiated != null && se.goInstantiated.activeSelf == false)
                    {
                        // 이팩트 발동
                        Quaternion rot = Quaternion.identity;
                        if (se.inheritRotation)
                        {
                            rot = spot.trPosition.rotation;
                        }
                        else
                        {
                            rot = spot.trPosition.localRotation;
                        }

                        se.goInstantiated.transform.position = pos;
                        se.goInstantiated.transform.rotation = rot;
                        se.goInstantiated.SetActive(true);
                    }
                }

                // soundPlayed makes this play at most once per cast.
                if (spot.soundPlayed == false && deltaTime > spot.actionTime + spot.soundDelay && Settings.instance.sound && AudioController.IsValidAudioID(spot.soundName))
                {
                    AudioController.Play(spot.soundName);
                    spot.soundPlayed = true;
                }

                // 리플레이는 처리하지 않는다.
                if (Main.instance.gameMode != Main.GameModeType.REPLAY)
                {
                    // 데미지 처리는 시간 딜레이와 interval Time을 계산해서 조절 한다.
                    if (deltaTime > spot.actionTime + spot.damageDelay)
                    {
                        // A tick before actionTime plus damageDelay only shows effects. With
                        // actionTime 1, damageDelay 0.5 and ticks about every 0.5 seconds, a tick
                        // at 1.2 seconds deals nothing and the first damage comes on the first
                        // tick after 1.5 seconds.
                        if (_myPlayerData.enemyPlayerData.bgData.totalBgObjects > 0)
                        {
                            List<Player.Bg.BgObject> bgObjects = _myPlayerData.enemyPlayerData.bgData.GetAliveBgObjectsOrderByDistance(pos, range, true);
                            foreach (var bg in bgObjects)
                            {
                                if (allowMultipleDamage == false)
                                {
                                    bool success = AddTargetToDamageList(bg as Player.Common.Interface.IDestructible);
                                    if (success == false)
                                    {
                                        continue;
                                    }
                                }

                                (bg as Player.Common.Interface.IDestructible).Damage((int)_skillTable.damage, transform.forward, heroObject);
                            }
                        }

                        if (_myPlayerData.enemyPlayerData.troopData.deployedTroopObjectCount > 0)
                        {
                            // Troops and heroes are pushed along the spot's forward, while
                            // background objects above use the skill object's forward.
                            IEnumerable<Player.Troop.TroopObject> troopObjects = _myPlayerData.enemyPlayerData.troopData.GetAliveDeployedTroopObjectsOrderByDistance(pos, range);
                            foreach (var troop in troopObjects)
                            {
                                if (allowMultipleDamage == false)
                                {
                                    bool success = AddTargetToDamageList(troop.compTroopObject as Player.Common.Interface.IDestructible);
                                    if (success == false)
                                    {
                                        continue;
                                    }
                                }

                                (troop.compTroopObject as Player.Common.Interface.IDestructible).Damage((int)_skillTable.damage, spot.trPosition.forward, heroObject);
                            }
                        }

                        if (_myPlayerData.enemyPlayerData.heroData.deployedHeroObjectCount > 0)
                        {
                            // Heroes get the same flat table damage, truncated to int.
                            IEnumerable<Player.Hero.HeroObject> heroObjects = _myPlayerData.enemyPlayerData.heroData.GetAliveDeployedHeroObjectsOrderByDistance(pos, range);
                            foreach (var hero in heroObjects)
                            {
                                if (allowMultipleDamage == false)
                                {
                                    bool success = AddTargetToDamageList(hero.compHeroObject as Player.Common.Interface.IDestructible);
                                    if (success == false)
                                    {
                                        continue;
                                    }
                                }

                                (hero.compHeroObject as Player.Common.Interface.IDestructible).Damage((int)_skillTable.damage, spot.trPosition.forward, heroObject);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The start time is set before IntervalDamage runs, so the immediate tick sees deltaTime 0.
    /// Spots with actionTime 0 show their effects at once, but their damage waits for a later tick,
    /// since 0 &gt; damageDelay is false for any delay of 0 or more.
    /// </summary>
    public override void UseSkill(Vector3 pos)
    {
        base.UseSkill(pos);

        _startTime = Time.time;

        // 리셋에서 시작시 발동 되는 부분들을 처리한다.
        Reset();

        _intervalDeltaTime = 0;
        IntervalDamage();
    }

    /// <summary>
    /// Hides the instances rather than showing them, so IntervalDamage's inactive check shows them
    /// again as each spot's action time passes. Clearing soundPlayed lets each spot's sound play
    /// once in the new cast.
    /// </summary>
    private void Reset()
    {
        foreach (Spot spot in listSpot)
        {
            spot.soundPlayed = false;

            foreach (SpotEffect se in spot.spotEffect)
            {
                Quaternion rot = Quaternion.identity;
                if (se.inheritRotation)
                {
                    rot = spot.trPosition.rotation;
                }
                else
                {
                    rot = spot.trPosition.localRotation;
                }

                if (se.goEffect != null)
                {
                    // Relies on Awake having created an instance for every non-null effect prefab.
                    se.goInstantiated.transform.position = spot.trPosition.position;
                    se.goInstantiated.transform.rotation = rot;
                    se.goInstantiated.SetActive(false);
                }
            }
        }
    }
}
