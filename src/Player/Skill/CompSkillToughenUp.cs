/*
 * Timed self-buff for a hero. Init saves the animator speed to restore later, and Arrange creates
 * the activation and running effects outside BUILD mode. UseSkill restarts the DoToughenUp
 * coroutine. The coroutine shows the activation effect, waits 1.5 seconds, raises movement speed,
 * shortens the attack interval, switches to splash attack with the table's range, and speeds up
 * the animator. It then heals at intervals every frame until lifeTime elapses, or stops early if
 * the hero dies. Destroy undoes every change from the hero's base tables and the saved animator
 * speed. It destroys the effects when forced and only hides them otherwise.
 */
using UnityEngine;
using Player.Hero;
using Player.Hero.FSM;
using Player.Hero.Handler;

namespace Player.Skill
{
	public class CompSkillToughenUp : CompSkillObject
	{
		public GameObject activateEffectPrefab;
		public GameObject skillEffectPrefab;

		private SkillToughenUpTable _skillTable;
		private PlayerData _myPlayerData = null;
		private GameObject _activateEffectGo = null;
		private GameObject _skillEffectGo = null;

		private float _skillDeltaTime = 0f;
		private float _healIntervalDeltaTime = 0f;
		private Coroutine _toughenUpRoutine = null;

		private float _attackAnimationBackup;

		public override void Init (BaseHeroObject baseHeroObject, SkillCommonTable skillTable)
		{
			base.Init (baseHeroObject, skillTable);

			_skillTable = skillTable as SkillToughenUpTable;
			_myPlayerData = baseHeroObject.heroData.playerData;

			// Captured before any boost, so Destroy can restore the animator after the skill has
			// run.
			_attackAnimationBackup = baseHeroObject.compHeroObject.animator.speed;

			_skillDeltaTime = 0f;
			_healIntervalDeltaTime = 0f;
		}

		public override void Arrange()
		{
			base.Arrange();

			if (RenriVo.Controller.Main.instance.gameMode != RenriVo.Controller.Main.GameModeType.BUILD)
			{
				_activateEffectGo = Instantiate(activateEffectPrefab, baseHeroObject.position, Quaternion.identity) as GameObject;
				_activateEffectGo.transform.parent = transform;
				_activateEffectGo.transform.localScale = Vector3.one;
				_activateEffectGo.SetActive(false);
				
				_skillEffectGo = Instantiate(skillEffectPrefab, baseHeroObject.position, Quaternion.identity) as GameObject;
				_skillEffectGo.transform.parent = transform;
				_skillEffectGo.transform.localScale = Vector3.one;
				_skillEffectGo.SetActive(false);
			}
		}

		public override void Destroy(bool forceDestruction = true)
		{
			base.Destroy (forceDestruction);
			_skillDeltaTime = 0f;
			_healIntervalDeltaTime = 0f;

			// Stats are restored from heroProductTable and baseHeroObject.speed rather than by
			// undoing deltas, so repeated Destroy calls write the same values.
			if (baseHeroObject != null && baseHeroObject.compHeroObject != null)
			{
				baseHeroObject.compHeroObject.SetSpeed(baseHeroObject.speed);
				var attackTargetState = baseHeroObject.compHeroObject.fsm.GetState(HeroStateType.ATTACK_TARGET) as AttackTarget;
				if (attackTargetState != null)
				{
					attackTargetState.attackInterval = baseHeroObject.heroProductTable.attackInterval;
				}

				baseHeroObject.compHeroObject.animator.speed = _attackAnimationBackup;

				baseHeroObject.splashDamageRange = baseHeroObject.heroProductTable.splashDamageRange;

				baseHeroObject.compHeroObject.InitAttackHandler();
			}

			if (_activateEffectGo != null)
			{
				// Without force the effects are only hidden, so a later UseSkill can show them
				// again.
				if (forceDestruction)
				{
					Destroy(_activateEffectGo);
				}
				else
				{
					_activateEffectGo.SetActive(false);
				}
			}

			if (_skillEffectGo != null)
			{
				if (forceDestruction)
				{
					Destroy(_skillEffectGo);
				}
				else
				{
					_skillEffectGo.SetActive(false);
				}
			}
		}
		private void OnDestroy()
		{
			// Destroying the component restores the hero and destroys both effects.
			Destroy (true);
		}

		public override void UseSkill (Vector3 pos)
		{
			base.UseSkill(pos);
			_skillDeltaTime = 0f;
			_healIntervalDeltaTime = 0f;
			// Stopping the old coroutine makes a reuse restart the 1.5-second lead-in and the
			// lifetime count instead of running two loops at once.
			if (_toughenUpRoutine != null)
			{
				StopCoroutine(_toughenUpRoutine);
			}
			_toughenUpRoutine = StartCoroutine(DoToughenUp());
		}

		private System.Collections.IEnumerator DoToughenUp()
		{
			//Hero activate
			_activateEffectGo.transform.position = baseHeroObject.compHeroObject.transform.position;

			if (_activateEffectGo != null && _activateEffectGo.activeSelf == false)
			{
				_activateEffectGo.SetActive(true);
			}
			yield return new WaitForSeconds(1.5f);

			//Hero movement speed up
			float movementSpeedToIncreate = baseHeroObject.speed + (baseHeroObject.speed * _skillTable.movementSpeedIncreaseRate);
			baseHeroObject.compHeroObject.SetSpeed(movementSpeedToIncreate);

			//Hero attack interval down
			float attackIntervalToDecrease = Mathf.Max(0.01f, baseHeroObject.heroProductTable.attackInterval - (baseHeroObject.heroProductTable.attackInterval * _skillTable.attackSpeedIncreaseRate));
			var attackTargetState = baseHeroObject.compHeroObject.fsm.GetState(HeroStateType.ATTACK_TARGET) as AttackTarget;
			if (attackTargetState != null)
			{
				attackTargetState.attackInterval = attackIntervalToDecrease;
			}

			//Hero attack range up
			baseHeroObject.splashDamageRange = _skillTable.splashRange;

			//Hero attack ability change
			baseHeroObject.compHeroObject.ChangeAttackHandler(AttackHandlerType.SPLASH_ATTACK);

			//Hero animation speed up
			float attackSpeedToIncreate = _attackAnimationBackup + (_attackAnimationBackup * _skillTable.attackSpeedIncreaseRate);
			baseHeroObject.compHeroObject.animator.speed = attackSpeedToIncreate;

			while (_skillDeltaTime < _skillTable.lifeTime)
			{
				yield return null;
				// A dead hero ends the buff at once and restores its stats without destroying the
				// effects.
				if (!baseHeroObject.isAlive)
				{
					Destroy(false);
					yield break;
				}
				_skillEffectGo.transform.position = baseHeroObject.compHeroObject.transform.position;
				if (_skillEffectGo != null && _skillEffectGo.activeSelf == false)
				{
					_skillEffectGo.SetActive(true);
				}
				_skillDeltaTime += Time.deltaTime;
				// The heal timer grows only on frames without a heal. With an interval of 1, a
				// heal lands on the first frame past 1 second, then the count restarts from 0.
				if (_healIntervalDeltaTime > _skillTable.selfHealInterval)
				{
					IntervalHeal();
					_healIntervalDeltaTime = 0f;
				}
				else
				{
					_healIntervalDeltaTime += Time.deltaTime;
				}
			}
			Destroy(false);
		}

		//Self Regeneration
		private void IntervalHeal()
		{
			// With maxHp 1000 and rate 0.05, each heal adds 50, capped at maxHp.
			baseHeroObject.hp = Mathf.Clamp(baseHeroObject.hp + (int)(baseHeroObject.maxHp * _skillTable.selfHealRate), 0, baseHeroObject.maxHp);
		}

	}
}
