/*
 * Reflects part of the damage the hero takes back onto the attacker. Init hooks OnTargetDamaged
 * into the hero component's reflect callback, and OnDestroy clears it. LateUpdate keeps the skill
 * on the hero and deactivates it once the hero dies, which also stops reflection.
 */
using UnityEngine;
using RenriVo.Controller;
using Player.Hero;

namespace Player.Skill
{
    public class CompSkillReflectDamage : CompSkillObject
    {
        //--------------------------------------------------------------------------------
        // Private variables
        //--------------------------------------------------------------------------------
        private SkillReflectDamageTable skillReflectDamageTable;

        public override void Init(BaseHeroObject baseHeroObject, SkillCommonTable skillTable)
        {
            base.Init(baseHeroObject, skillTable);
            // The handler assigned below replaces whatever onTargetDamagedReflectSkill held;
            // OnDestroy sets it back to null.
            this.skillReflectDamageTable = skillTable as SkillReflectDamageTable;

            // damaged 처리
            baseHeroObject.compHeroObject.onTargetDamagedReflectSkill = this.OnTargetDamaged;
        }

        public override void Arrange()
        {
            base.Arrange();
        }

        // lateUpdate
        void LateUpdate()
        {
            if (baseHeroObject.isAlive == true)
            {
                transform.position = baseHeroObject.position;
                // skill이 hero의 rotation 영향을 받지 않도록
                transform.localEulerAngles = Vector3.zero;
            }
            else
            {
                // Deactivating makes OnTargetDamaged return early through its activeInHierarchy
                // check.
                gameObject.SetActive(false);
            }
        }

        protected void OnDestroy()
        {
            baseHeroObject.compHeroObject.onTargetDamagedReflectSkill = null;
        }

        private void OnTargetDamaged(int damage, System.Object attacker)
        {
            if (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.REPLAY)
            {
                return;
            }

            if (gameObject.activeInHierarchy == false)
            {
                return;
            }

            // Only positive damage from an IDestructible attacker is returned, truncated and
            // credited to the hero: 150 damage with reflectRatio 0.3 sends back 45.
            if (damage > 0 && attacker is Player.Common.Interface.IDestructible)
            {
                (attacker as Player.Common.Interface.IDestructible).Damage((int)(damage * skillReflectDamageTable.reflectRatio), Vector3.forward,  this.baseHeroObject);
            }
        }
    }
}
