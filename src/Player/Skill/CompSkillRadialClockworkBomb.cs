/*
 * Drops a bomb at a chosen point that grows while its caster loses health, then explodes once its
 * lifetime ends. Arrange snapshots the starting bomb and range scales. UseSkill records the cast
 * time and the caster's hp. Update blends both scales toward the table maxima in proportion to the
 * hp lost since the cast. When the lifetime has passed, ApplyDamage hits every alive enemy
 * background object, troop and hero within the current range radius, then clears the start time so
 * Update goes back to idle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Player.Bg;
using Player.Component;
using Player.Common.Interface;
using Player.Hero;

namespace Player.Skill
{
	public class CompSkillRadialClockworkBomb : CompSkillObject
	{
		public GameObject skillRangeEffectPrefab;		
		public GameObject skillBombGo;
		
		/// <summary>
		/// Scene copy of the range prefab. It stays null in BUILD mode, and its x scale is the
		/// blast radius.
		/// </summary>
		private GameObject _rangeEffectGo;
		private SkillRadialClockworkBombTable _skillTable;
		private PlayerData _myPlayerData;
		private float _timeStart;
		/// <summary>
		/// The hp loss at which growth is full, as a share of max hp: a ratio of 0.5 on 1000 max hp
		/// gives 500.
		/// </summary>
		private float _maxDamageForSize;
		private float _heroHpSnapshot;
		private float _bombSizeSnapshot;
		private float _skillRangeSnapshot;
		
		public override void Init(BaseHeroObject baseHeroObject, SkillCommonTable skillTable)
		{
			base.Init(baseHeroObject, skillTable);
			_myPlayerData = baseHeroObject.playerData;
			_skillTable = skillTable as SkillRadialClockworkBombTable;
			_timeStart = 0f;
		}
		
		public override void Arrange()
		{
			base.Arrange();
			
			_maxDamageForSize = _skillTable.hpRatioForSize * baseHeroObject.maxHp;
			if( RenriVo.Controller.Main.instance.gameMode != RenriVo.Controller.Main.GameModeType.BUILD )
			{
				_rangeEffectGo = Instantiate(skillRangeEffectPrefab, Vector3.zero, Quaternion.identity) as GameObject;
				_rangeEffectGo.transform.localScale = new Vector3(_skillTable.minimumRange, _skillTable.minimumRange ,_skillTable.minimumRange);
				_rangeEffectGo.SetActive(false);
			}
			// The starting scales are read here once and serve as the ratio-zero end of the blend
			// in Update.
			_bombSizeSnapshot = skillBombGo.transform.localScale.x;
			// Without a range object, the table minimum is used as the starting range.
			_skillRangeSnapshot = _rangeEffectGo != null ? _rangeEffectGo.transform.localScale.x : _skillTable.minimumRange;
		}
		
		public override void Destroy(bool forceDestruction = true)
		{
			base.Destroy(forceDestruction);
			_timeStart = 0f;
			_heroHpSnapshot = 0f;
			
			if( _rangeEffectGo != null )
			{
				// A forced teardown destroys the range object; otherwise it is only hidden so a
				// later UseSkill can show it again.
				if( forceDestruction )
					Destroy(_rangeEffectGo);
				else
					_rangeEffectGo.SetActive(false);
			}
		}
		
		void OnDestroy()
		{	
			// Sends engine teardown through Destroy(true) so the range object is removed along
			// with this component.
			Destroy(true);
		}
		
		protected override void Update ()
		{
			base.Update();
			
			// A zero start time means no cast is pending: UseSkill sets it, and ApplyDamage and
			// Destroy clear it.
			if( _timeStart == 0f ) return;
			
			float changeRatio = 0f;
			float damaged = _heroHpSnapshot - baseHeroObject.hp;
			// Example: with a max of 500, a hero who lost 250 since the cast gives a ratio of 0.5.
			// Any loss beyond the max caps the ratio at 1.
			if( _maxDamageForSize >= damaged )
				changeRatio = damaged / _maxDamageForSize;
			else
				changeRatio = 1.0f;
			
			// Linear blend: a range snapshot of 2 and a maximumRange of 6 at ratio 0.5 give a size
			// of 4.
			float size = ((1f - changeRatio) * _skillRangeSnapshot) + (_skillTable.maximumRange * changeRatio);
			float bombSize = ((1f - changeRatio) * _bombSizeSnapshot) + (_skillTable.maximumSize * changeRatio);
			_rangeEffectGo.transform.localScale = new Vector3(size, size, size);
			skillBombGo.transform.localScale = new Vector3(bombSize, bombSize, bombSize);
			float diffTime = Time.time - _timeStart;
			
			if( diffTime >= _skillTable.lifeTime )
			{
				ApplyDamage();
			}
		}
		
		public override void UseSkill(Vector3 pos)
		{
			base.UseSkill( pos );
			_timeStart = Time.time;
			_heroHpSnapshot = baseHeroObject.hp;
			if( _rangeEffectGo != null )
			{
				_rangeEffectGo.transform.position = pos;
				_rangeEffectGo.SetActive(true);
			}
		}
		
		void ApplyDamage()
		{
			// In REPLAY mode no damage is dealt from here.
			if( RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.REPLAY )
				return;
			
			// The radius is the range effect's current x scale, so the grown size sets the blast
			// area.
			float size = _rangeEffectGo.transform.localScale.x;
			if( _myPlayerData.enemyPlayerData.bgData.totalBgObjects > 0 )
			{
				List<BgObject> bgObjectList = _myPlayerData.enemyPlayerData.bgData.GetAliveBgObjectsOrderByDistance(transform.position, size, true);
				foreach( BgObject obj in bgObjectList )
				{
					IDestructible destructible = obj as IDestructible;
					// Table damage is truncated to an int for every hit.
					destructible.Damage( (int)_skillTable.damage, transform.forward, baseHeroObject);
				}
			}
			
			if( _myPlayerData.enemyPlayerData.troopData.deployedTroopObjectCount > 0 )
			{
				IEnumerable<Troop.TroopObject> list = _myPlayerData.enemyPlayerData.troopData.GetAliveDeployedTroopObjectsOrderByDistance(transform.position, size);
				foreach( Troop.TroopObject obj in list )
				{
					IDestructible destructible = obj.compTroopObject as IDestructible;
					destructible.Damage( (int)_skillTable.damage, transform.forward, baseHeroObject);
				}
			}
			
			if( _myPlayerData.enemyPlayerData.heroData.deployedHeroObjectCount > 0 )
			{
				List<Hero.BaseHeroObject> list = _myPlayerData.enemyPlayerData.heroData.GetAliveDeployedBaseHeroObjectsByDistance(transform.position, size);
				foreach( BaseHeroObject obj in list )
				{
					IDestructible destructible = obj.compHeroObject as IDestructible;
					destructible.Damage( (int)_skillTable.damage, transform.forward, baseHeroObject);
				}
			}
			
			// Clearing the start time ends the cast, so each UseSkill leads to at most one
			// explosion.
			_timeStart = 0f;
		}

	}
}
