/*
 * Turns the hero into a walking bomb that goes off where the hero dies. Arrange builds the bomb
 * and aura effects under the skill object and precomputes how many tiles the blast covers.
 * UseSkill then starts ProccedSkill, which keeps the skill on the hero's position each frame while
 * it lives. When the hero dies, it swaps the aura for the bomb, plays the sound and calls
 * ApplyDamage before hiding the skill. Arrange has to run before UseSkill, since ProccedSkill uses
 * both effects and the tile count.
 */
using UnityEngine;
using System.Collections;
using RenriVo.Base;
using RenriVo.GUI;
using RenriVo.AssistantSystem;
using RenriVo.AssistantSystem.J;
using RenriVo.Manager;
using RenriVo.Controller;
using LocalizationSystem;
using Player.Component.Utilities;
using Player.Hero;
using Player.Common.Interface;

namespace Player.Skill
{
    public class CompSkillRadialSuicideBomb : CompSkillObject
    {
        private SkillRadialSuicideBombTable _skillTable;

        private GameObject _bombEffect;
        private GameObject _auraEffect;
        /// <summary>
        /// Number of tiles the blast visits: the circle area range * range * PI, truncated. Range 3
        /// gives 28.27, so the first 28 DeltaCache entries are read.
        /// </summary>
        int deltaRange;

        public override void Init(BaseHeroObject baseHeroObject, SkillCommonTable skillTable)
        {
            base.Init(baseHeroObject, skillTable);

            this._skillTable = skillTable as SkillRadialSuicideBombTable;
        }

        public override void Arrange()
        {
            base.Arrange();
            _bombEffect = (GameObject)GameObject.Instantiate(ResourceManager.instance.LoadResource<GameObject>(_skillTable.bombPath));
            // An existing transcend effect on the hero is reused as the aura; only a newly created
            // aura is reparented under this skill.
            if (baseHeroObject.TranscendEffectGo != null)
            {
                _auraEffect = baseHeroObject.TranscendEffectGo;
            }
            else 
            {
                _auraEffect = (GameObject)GameObject.Instantiate(ResourceManager.instance.LoadResource<GameObject>(_skillTable.auraPath));
                SetGameObject(_auraEffect);
            }

            ParticleSystem[] pts = _bombEffect.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < pts.Length; i++)
            {
                // Particle start sizes scale by range / 2, so range 4 doubles them and range 1
                // halves them.
                pts[i].startSize *= (_skillTable.range / 2f);
            }

            SetGameObject(_bombEffect);

            _bombEffect.SetActive(false);
            _auraEffect.SetActive(true);

            deltaRange = (int)(_skillTable.range * _skillTable.range * Mathf.PI);
        }

        public override void Destroy(bool forceDestruction = true)
        {
            base.Destroy(forceDestruction);
        }
        protected override bool IsPlaySoundOnStart()
        {
            // The start sound is suppressed; the skill's audio plays at the explosion instead.
            return false;
        }
        public override void UseSkill(Vector3 pos)
        {
            base.UseSkill(pos);
            StartCoroutine(ProccedSkill());
        }

        private void SetGameObject(GameObject obj)
        {
            obj.transform.parent = transform;
            obj.transform.localScale = Vector3.one;
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;
        }

        private void ApplyDamage()
        {
            // Damage is applied only in live play; in replays the effects still switch but this
            // returns.
            if (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.REPLAY)
            {
                return;
            }

            var sceneSoldiers = new System.Collections.Generic.List<IDestructible>();
            // Converts the world position to tile coordinates at two tiles per unit, with z
            // negated: (3.2, 0, 1.7) becomes (6, -3).
            IntVector2 szMainPosition = new IntVector2((int)(transform.position.x * 2.0f),  -(int)(transform.position.z * 2.0f));

            for (int i = 0; i < deltaRange; i++)
            {
                TrackingData trackingData;
                trackingData = RenriVo.Controller.Main.instance.currentBattleController.trackMap.GetTrankingDataOnTile(szMainPosition.x + DeltaCache.CacheX[i], szMainPosition.y + DeltaCache.CacheY[i]);
                // Gathers every attacker object on each visited tile, where the tile is offset
                // from the centre by the i-th DeltaCache pair.
                sceneSoldiers.AddRange(trackingData.compAttackerObjectList);
            }

            // 스킬 범위 내 모든 부대한테 (최대수명 * 스킬데미지) 의 고정대미지
            for (int i = 0; i < sceneSoldiers.Count; i++)
            {
                // Damage is a share of each unit's own maximum HP, truncated: maxHp 1200 with
                // damage 0.25 gives 300.
                int damage = (int)(sceneSoldiers[i].maxHp * _skillTable.damage);
                sceneSoldiers[i].Damage(damage, Vector3.forward, null);
            }
        }

        private IEnumerator ProccedSkill()
        {
            // Attacker heroes never arm the bomb, and the aura stays as Arrange left it.
            if (baseHeroObject.compHeroObject.isAttacker)
            {
                yield break;
            }

            // Follows the hero after each frame until it is no longer alive, so the blast centres
            // on where the hero fell.
            while (baseHeroObject.isAlive)
            {
                yield return null;
                transform.position = baseHeroObject.transformHero.position;
            }

            _auraEffect.SetActive(false);
            _bombEffect.SetActive(true);

            if (RenriVo.Base.Settings.instance.sound)
            {
                AudioController.Play(_skillTable.skillAudioId);
            }

            ApplyDamage();
            
            // Wait for effect done.
            yield return new WaitForSeconds(2.0f);

            // The two-second wait lets the bomb effect play before the whole skill object is
            // deactivated.
            gameObject.SetActive(false);
        }
    }
}
