/*
 * Runs a timed area-damage skill made of several spots, each a transform with its own effects,
 * sound and delays. Init stores the skill table, and Arrange reads it to give every spot a damage
 * value that blends from the table's start damage at the centre to its end damage at the farthest
 * spot. Awake creates hidden effect instances once. UseSkill stamps the start time and clears the
 * per-spot flags, and Update then fires each spot when its action time passes. After their own
 * delays it applies the spot's damage and sound, and it hides everything once the lifetime ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Player.Common.Interface;

public class CompSkillDamageOnEffect : CompSkillObject {
    [System.Serializable]
    public class SpotEffect
    {
        public GameObject goEffect;
        /// <summary>
        /// The scene copy made in Awake and reused on every cast; it is moved, rescaled and shown
        /// when its spot fires.
        /// </summary>
        [System.NonSerialized]
        public GameObject goInstantiated;
        /// <summary>
        /// When true, the instance takes the spot's world rotation; when false, the spot's local
        /// rotation is applied as if it were a world rotation.
        /// </summary>
        public bool inheritRotation = true;
        /// <summary>
        /// Applied only when greater than 0.1; smaller values leave the prefab's own scale.
        /// </summary>
        public float scale = 1f;
    }

    /// <summary>
    /// One point of the skill. The flags below are runtime state: UseSkill clears them for each
    /// cast and they are not saved with the prefab.
    /// </summary>
    [System.Serializable]
    public class Spot
    {
        public string name;
        public Transform trPosition;
        public List<SpotEffect> spotEffect;
        public string soundName;
        public float soundDelay;
        [System.NonSerialized]
        public float damage;
        public float damageDelay;
        /// <summary>
        /// Seconds after the cast before the spot fires; damageDelay and soundDelay count from the
        /// same cast start plus this value.
        /// </summary>
        public float actionTime = 1;
        public bool clearDamageTargetList;

        [System.NonSerialized]
        public bool fired;
        [System.NonSerialized]
        public bool damageApplied;
        [System.NonSerialized]
        public bool soundPlayed;
    }

    public List<Spot> listSpot = new List<Spot>();

    private Player.PlayerData _myPlayerData;

    /// <summary>
    /// Zero means no cast has started, and Update returns at once; UseSkill sets it to Time.time.
    /// </summary>
    private float _startTime;
    public float lifeTime
    {
        get;
        private set;
    }

    private Player.Skill.SkillDamageOnEffectTable _skillTable;
    private Dictionary<string, IDestructible> _destructibleObjects = new Dictionary<string, IDestructible>();

    public GameObject goEffect;

    public override void Init(Player.Hero.HeroObject heroObject, Player.Skill.SkillCommonTable skillTable)
    {
        base.Init(heroObject, skillTable);
        _skillTable = skillTable as Player.Skill.SkillDamageOnEffectTable;
        _myPlayerData = heroObject.heroData.playerData;
    }

    public override void Arrange()
    {
        base.Arrange();

        // 초기화에서 계산할 필요가 없는 데이터들은 여기서 계산한다.
        lifeTime = _skillTable.lifeTime;

        // Sorting a copy leaves listSpot in its inspector order, which Update iterates.
        List<Spot> sortedSpotList = listSpot.ToList();
        sortedSpotList.Sort((Spot cmp1, Spot cmp2) => {
            float dist1 = Vector3.Distance(cmp1.trPosition.localPosition, Vector3.zero);
            float dist2 = Vector3.Distance(cmp2.trPosition.localPosition, Vector3.zero);
            return dist1.CompareTo(dist2);
        });

        // After the sort, the last entry is the farthest spot, so listSpot must hold at least one
        // spot here.
        float maxLenFromMyCenter = Mathf.Max(0f, Vector3.Distance(Vector3.zero, sortedSpotList[sortedSpotList.Count -1].trPosition.localPosition));

        foreach (Spot spot in sortedSpotList)
        {
            float curLen = Vector3.Distance(Vector3.zero, spot.trPosition.localPosition);
            float localRate = 0;
            // If every spot sits at the centre, the maximum is 0, localRate stays 0 and every spot
            // gets the start damage instead of dividing by zero.
            if (maxLenFromMyCenter != 0)
            {
                localRate = curLen / maxLenFromMyCenter;
            }

            // Linear blend. With startDamage 100, endDamage 40 and spots at distances 0, 2 and 4,
            // the rates are 0, 0.5 and 1, giving damage of 100, 70 and 40.
            spot.damage = (1 - localRate) * _skillTable.startDamage + localRate * _skillTable.endDamage;
        }
    }

    public override void Destroy(bool forceDestruction = true)
    {
        base.Destroy(forceDestruction);
    }

    /// <summary>
    /// Instances are created once, at the spot's pose and inactive; each cast only moves and shows
    /// them again.
    /// </summary>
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
                    se.goInstantiated = Instantiate(se.goEffect, spot.trPosition.position, rot) as GameObject;
                    se.goInstantiated.SetActive(false);

                    if (se.scale > 0.1f)
                    {
                        // Multiplies the prefab's scale, so a scale of 2 on a prefab of scale 1.5
                        // gives 3.
                        se.goInstantiated.transform.localScale *= se.scale;
                    }
                }
            }
        }
    }

    protected override void Start()
    {
    }

    /// <summary>
    /// Instantiate with a position and rotation but no parent makes root objects, so they are not
    /// destroyed with this object and must be destroyed here.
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

    protected override void Update()
    {
        if (_startTime == 0)
            return;

        float deltaTime = Time.time - _startTime;
        // Past the lifetime, all instances are hidden and the object is deactivated, which stops
        // further Update calls. The spot loop below still runs for this frame, and _startTime
        // keeps its value until the next UseSkill.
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
        }

        if (listSpot.Count > 0)
        { 
            // 시간차를 주고 실행하는 부분
            foreach (Spot spot in listSpot)
            {
                // A fired spot only waits for its delayed damage and sound, each handled once, and
                // never fires again in the same cast.
                if (spot.fired)
                {
                    // With actionTime 1 and damageDelay 0.5, damage lands on the first frame after
                    // 1.5 seconds of the cast.
                    if (spot.damageApplied == false && deltaTime > spot.actionTime + spot.damageDelay)
                    {
                        if (spot.clearDamageTargetList)
                        {
                            ClearTargetList();
                        }

                        ApplyDamage(spot);
                        spot.damageApplied = true;
                    }

                    // When sound is off or the id is invalid, soundPlayed stays false and the
                    // check is repeated each frame until the spot's next reset.
                    if (spot.soundPlayed == false && deltaTime > spot.actionTime + spot.soundDelay && Settings.instance.sound && AudioController.IsValidAudioID(spot.soundName))
                    {
                        AudioController.Play(spot.soundName);
                        spot.soundPlayed = true;
                    }

                    continue;
                }

                // The spot's action time has not been reached yet.
                if (spot.actionTime > deltaTime)
                    continue;

                if (spot.fired == false)
                {
                    // 이팩트 발동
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
                            if (se.scale > 0.1f)
                            {
                                // Sets the instance to the prefab scale times se.scale, the same
                                // size as applied in Awake, on every cast.
                                se.goInstantiated.transform.localScale = se.goEffect.transform.localScale * se.scale;
                            }

                            // Moves the instance to the spot's current pose, since the spot may
                            // have moved since Awake placed it.
                            se.goInstantiated.transform.position = spot.trPosition.position;
                            se.goInstantiated.transform.rotation = rot;
                            se.goInstantiated.SetActive(true);
                        }
                    }

                    spot.fired = true;

                    // Damage and sound whose delay has already passed by the firing frame are
                    // handled here. The target-list clear also happens in the delayed branch above.
                    if (deltaTime > spot.actionTime + spot.damageDelay)
                    {
                        if (spot.clearDamageTargetList)
                        {
                            ClearTargetList();
                        }

                        ApplyDamage(spot);
                        spot.damageApplied = true;
                    }

                    if (deltaTime > spot.actionTime + spot.soundDelay && Settings.instance.sound && AudioController.IsValidAudioID(spot.soundName))
                    {
                        AudioController.Play(spot.soundName);
                        spot.soundPlayed = true;
                    }
                }
            }
        }
    }

    public override void UseSkill(Vector3 pos)
    {
        base.UseSkill(pos);

        _destructibleObjects.Clear();
        // Update measures every spot's action, damage and sound time from this moment.
        _startTime = Time.time;

        if (goEffect != null)
        {
            goEffect.SetActive(true);
        }

        foreach (Spot spot in listSpot)
        {
            // Only fired spots need clearing, because damageApplied and soundPlayed are set only
            // on spots that have fired.
            if (spot.fired)
            {
                spot.fired = false;
                spot.damageApplied = false;
                spot.soundPlayed = false;
            }
        }
    }

    /// <summary>
    /// Hits enemy background objects, then troops, then heroes within the spot's range, each with
    /// the spot's damage truncated to int (70.9 becomes 70) and pushed along the skill object's
    /// forward. In replay mode nothing is applied.
    /// </summary>
    private void ApplyDamage(Spot s)
    {
        if (Main.instance.gameMode == Main.GameModeType.REPLAY)
        {
            return;
        }

        // The range is the spot's x scale relative to the skill object's x scale: a spot scale of
        // 3 under a root scale of 1.5 gives a range of 2.
        float range = s.trPosition.localScale.x / gameObject.transform.localScale.x;

        // The count checks skip the distance queries when the enemy has nothing of that kind.
        if (_myPlayerData.enemyPlayerData.bgData.totalBgObjects > 0)
        {
            List<Player.Bg.BgObject> bgObjects = _myPlayerData.enemyPlayerData.bgData.GetAliveBgObjectsOrderByDistance(s.trPosition.position, range, true);
            foreach (var bg in bgObjects)
            {
                // With multiple damage disallowed, a false result from AddTargetToDamageList skips
                // the target. A spot with clearDamageTargetList calls ClearTargetList before it
                // gets here.
                if (allowMultipleDamage == false)
                {
                    bool success = AddTargetToDamageList(bg as IDestructible);
                    if (success == false)
                    {
                        continue;
                    }
                }

                (bg as IDestructible).Damage((int)s.damage, transform.forward, heroObject);
            }
        }

        if (_myPlayerData.enemyPlayerData.troopData.deployedTroopObjectCount > 0)
        {
            IEnumerable<Player.Troop.TroopObject> troopObjects = _myPlayerData.enemyPlayerData.troopData.GetAliveDeployedTroopObjectsOrderByDistance(s.trPosition.position, range);
            foreach (var troop in troopObjects)
            {
                if (allowMultipleDamage == false)
                {
                    bool success = AddTargetToDamageList(troop.compTroopObject as IDestructible);
                    if (success == false)
                    {
                        continue;
                    }
                }

                (troop.compTroopObject as IDestructible).Damage((int)s.damage, transform.forward, heroObject);
            }
        }

        if (_myPlayerData.enemyPlayerData.heroData.deployedHeroObjectCount > 0)
        {
            IEnumerable<Player.Hero.HeroObject> heroObjects = _myPlayerData.enemyPlayerData.heroData.GetAliveDeployedHeroObjectsOrderByDistance(s.trPosition.position, range);
            foreach (var hero in heroObjects)
            {
                if (allowMultipleDamage == false)
                {
                    bool success = AddTargetToDamageList(hero.compHeroObject as IDestructible);
                    if (success == false)
                    {
                        continue;
                    }
                }

                (hero.compHeroObject as IDestructible).Damage((int)s.damage, transform.forward, heroObject);
            }
        }
    }
}
