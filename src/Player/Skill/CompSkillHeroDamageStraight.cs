/*
 * A skill that slides from the hero's position to a target point over moveDuration, then stays
 * there for stayDuration. While moving it deals moveDamage every moveDamageInterval, and while
 * staying it deals stayDamage every stayDamageInterval. It hits every enemy background object,
 * troop and hero within range, without a per-target list. Each hit spawns an explosion effect at
 * the current position, and OnDestroy destroys all of them. UseSkill sets the path and starts the
 * timer; Update does nothing until then.
 */
using UnityEngine;
using System.Collections.Generic;
using RenriVo.Controller;

namespace Player.Skill
{
    public class CompSkillHeroDamageStraight : CompSkillObject
    {
        public GameObject skillEffectGo;
        public GameObject explosionEffectGo;

        private Vector3 _startPosition;
        private Vector3 _endPosition;
        private Vector3 _direction;

        private float _velocity;
        private float _startTime;
        private float _moveInterval;
        private float _stayInterval;

        private PlayerData _myPlayerData;
        private SkillHeroDamageStraightTable _skillTable;
        private List<GameObject> _effectGoList = new List<GameObject>();

        public override void Init(Hero.BaseHeroObject baseHeroObject, SkillCommonTable skillTable)
        {
            base.Init(baseHeroObject, skillTable);
            _skillTable = skillTable as SkillHeroDamageStraightTable;
            _myPlayerData = baseHeroObject.heroData.playerData;

            // The visual is scaled evenly by the table's skillScale.
            skillEffectGo.transform.localScale = new Vector3(_skillTable.skillScale, _skillTable.skillScale, _skillTable.skillScale);

            _startTime = 0f;
            _moveInterval = 0f;
            _stayInterval = 0f;
            _velocity = 0f;

            _startPosition = Vector3.zero;
            _endPosition = Vector3.zero;
            _direction = Vector3.zero;
        }

        public override void Arrange()
        {
            base.Arrange();
        }

        protected override void Awake()
        {
          
        }

        protected override void Start()
        {
            
        }

        protected void OnDestroy()
        {
            if (_effectGoList.Count > 0)
            {
                for (int i = 0; i < _effectGoList.Count; i++)
                {
                    GameObject effectGo = _effectGoList[i];
                    GameObject.Destroy(effectGo);
                }
                _effectGoList.Clear();
            }
        }

        protected override void Update()
        {
            base.Update();
            // _startTime stays 0 until UseSkill, so nothing moves or deals damage before the first
            // cast.
            if (_startTime == 0f)
            {
                return;
            }

            float deltaTime = Time.time - _startTime;
            // Turns the object off once both phases are over; the rest of this frame still runs.
            if (deltaTime > _skillTable.moveDuration + _skillTable.stayDuration)
            {
                this.gameObject.SetActive(false);
            }

            if (deltaTime < _skillTable.moveDuration)
            {
                _moveInterval += Time.deltaTime;
                // At most one hit per frame. Subtracting the interval keeps the remainder, so with
                // a 0.2 s interval and a 0.25 s frame, one hit lands and 0.05 s carries over.
                if (_moveInterval >= _skillTable.moveDamageInterval)
                {
                    ApplyDamage(_skillTable.moveDamage);
                    _moveInterval -= _skillTable.moveDamageInterval;
                }
                // The direction is in world space, so the move is applied in world space.
                this.transform.position += _direction * _velocity * Time.deltaTime;
            }
            else if (deltaTime < _skillTable.moveDuration + _skillTable.stayDuration)
            {
                // The stay phase has its own timer, starting from 0, so its first hit comes one
                // stayDamageInterval after the move ends.
                _stayInterval += Time.deltaTime;
                if (_stayInterval >= _skillTable.stayDamageInterval)
                {
                    ApplyDamage(_skillTable.stayDamage);
                    _stayInterval -= _skillTable.stayDamageInterval;
                }
            }
        }

        public override void UseSkill(Vector3 pos)
        {
            base.UseSkill(pos);

            this.transform.position = baseHeroObject.transformHero.position;
            _startPosition = baseHeroObject.transformHero.position;
            _endPosition = pos;
            // If the target equals the start position, the direction is the zero vector and the
            // object does not move.
            _direction = (_endPosition - _startPosition).normalized;

            _startTime = Time.time;
            _moveInterval = 0f;
            _stayInterval = 0f;

            float moveDistance = (_endPosition - _startPosition).magnitude;
            float moveTime = _skillTable.moveDuration;
            // The speed is chosen so the trip takes exactly moveDuration; 10 units over 2 s gives
            // 5 units per second.
            _velocity = moveDistance / moveTime;
        }

        /// <summary>
        /// In replay mode no explosion is spawned and no damage is dealt.
        /// </summary>
        private void ApplyDamage(float damage)
        {
            if (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.REPLAY)
            {
                return;
            }

            GameObject effectGo = GameObject.Instantiate<GameObject>(explosionEffectGo);
            effectGo.transform.position = this.transform.position;
            // Every hit adds a new explosion object that stays listed until OnDestroy destroys the
            // whole list.
            _effectGoList.Add(effectGo);

            if (_myPlayerData.enemyPlayerData.bgData.totalBgObjects > 0)
            {
                var bgObjectsList = _myPlayerData.enemyPlayerData.bgData.GetAliveBgObjectsOrderByDistance(this.transform.position, _skillTable.range, true);
                foreach (var bgObject in bgObjectsList)
                {
                    ((Common.Interface.IDestructible)bgObject).Damage((int)damage, this.transform.forward, baseHeroObject);
                }
            }

            if (_myPlayerData.enemyPlayerData.troopData.deployedTroopObjectCount > 0)
            {
                var troopObjList = _myPlayerData.enemyPlayerData.troopData.GetAliveDeployedTroopObjectsOrderByDistance(this.transform.position, _skillTable.range);
                foreach (var troopObj in troopObjList)
                {
                    ((Common.Interface.IDestructible)troopObj.compTroopObject).Damage((int)damage, this.transform.forward, baseHeroObject);
                }
            }

            if (_myPlayerData.enemyPlayerData.heroData.deployedHeroObjectCount > 0)
            {
                var heroObjectsList = _myPlayerData.enemyPlayerData.heroData.GetAliveDeployedBaseHeroObjectsByDistance(this.transform.position, _skillTable.range);
                for (int i = 0; i < heroObjectsList.Count; i++)
                {
                       ((Common.Interface.IDestructible)heroObjectsList[i].compHeroObject).Damage((int)damage, this.transform.forward, baseHeroObject);
                }
            }
        }

    }
}
