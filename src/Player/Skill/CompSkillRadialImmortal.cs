/*
 * Marks the caster's own heroes and troops inside a range as affected by the immortal skill for
 * the skill's lifetime. Each Update first releases tracked units that died or left the range, or
 * all of them once the caster has died. It then flags units newly in range and adds them to the
 * affected lists. Destroy, which Update calls with false on expiry, releases every tracked unit,
 * clears the start time and destroys or hides the range effect. Only HeroObject heroes and troops
 * with a CompTroopObject are flagged.
 */
using UnityEngine;
using Player.Bg;
using Player.Common.Interface;
using Player.Component;
using Player.Hero;
using Player.Skill;
using Player.Troop;
using System.Collections.Generic;

namespace Player.Skill
{
	public class CompSkillRadialImmortal : CompSkillObject
	{
		public GameObject skillRangeEffectPrefab;
		private SkillRadialImmortalTable _skillTable;
		private PlayerData _playerData;
		private GameObject _rangeEffectGo;
		private float _timeStart;
		/// <summary>
		/// Units currently flagged. Being in these lists prevents a second ApplySkill while a unit
		/// stays in range.
		/// </summary>
		private List<Hero.HeroObject> _affectedHeroObjectList = new List<Hero.HeroObject>();
		private List<TroopObject> _affectedTroopObjectList = new List<TroopObject>();
		
		public override void Init (BaseHeroObject baseHeroObject, SkillCommonTable skillTable)
		{
			base.Init (baseHeroObject, skillTable);
			_playerData = baseHeroObject.playerData;
			_skillTable = skillTable as SkillRadialImmortalTable;

			if( RenriVo.Controller.Main.instance.gameMode != RenriVo.Controller.Main.GameModeType.BUILD )
			{
				// The range prefab is instantiated in every mode except BUILD.
				_rangeEffectGo = Instantiate(skillRangeEffectPrefab, Vector3.zero, Quaternion.identity) as GameObject;
				_rangeEffectGo.transform.localScale = new Vector3(_skillTable.range, _skillTable.range ,_skillTable.range);
				_rangeEffectGo.SetActive(false);
			}
		}
		
		public override void Arrange ()
		{
			base.Arrange ();
		}
		
		public override void Destroy (bool forceDestruction = true)
		{
			base.Destroy(forceDestruction);
			
			RemoveAllState();
			// A zero start time puts Update back to idle until the next UseSkill.
			_timeStart = 0f;
			if( _rangeEffectGo != null )
			{
				if( forceDestruction )
					Destroy(_rangeEffectGo);
				else
					_rangeEffectGo.SetActive(false);
			}
		}
		
		protected override void Update ()
		{
			base.Update();
			// With no cast in progress, only the base Update runs.
			if( _timeStart == 0f ) return;
			
			float diffTime = Time.time - _timeStart;
			// Expiry uses >=, so a lifetime of zero ends on the first Update after the cast.
			if( diffTime >= _skillTable.lifeTime )
			{
				Destroy(false);
				return;
			}
			
			// Releasing before granting means a unit that left and came back is flagged again as
			// new.
			ResetHeroState();
			ResetTroopState();

			List<BaseHeroObject> heroObjectList = _playerData.heroData.GetAliveDeployedBaseHeroObjectsByDistance(transform.position, _skillTable.range);
			for(int i=0; i<heroObjectList.Count; ++i)
			{
				if( heroObjectList[i] is HeroObject )
				{
					HeroObject heroObject = heroObjectList[i] as HeroObject;
					if( !_affectedHeroObjectList.Contains(heroObject) )
					{
						CompHeroObject compHeroObject = heroObject.compHeroObject;
						if( compHeroObject != null )
						{
							ApplySkill(heroObject);
						}
					}
					else
					{
						// For a unit already tracked, the flag is set again on the tracked entry
						// at the same index i, guarded so that i stays within the tracked list.
						if( i < _affectedHeroObjectList.Count )
						{
							_affectedHeroObjectList[i].isAffectedBySkillImmortal = true;
						}
					}
				}
			}
			
			List<Player.Troop.TroopObject> troopObjectList = _playerData.troopData.GetAliveDeployedTroopObjectsOrderByDistance(transform.position, _skillTable.range);
			for(int i=0; i<troopObjectList.Count; ++i)
			{
				if( !_affectedTroopObjectList.Contains( troopObjectList[i] ) )
				{
					CompTroopObject compTroopObject = troopObjectList[i].compTroopObject;
					if( compTroopObject != null )
					{
						ApplySkill(troopObjectList[i]);
					}
				}
				else
				{
					if( i < _affectedTroopObjectList.Count )
					{
						_affectedTroopObjectList[i].isAffectedBySkillImmortal = true;
					}
				}
			}
		}
		
		public override void UseSkill (Vector3 pos)
		{
			base.UseSkill (pos);
			_timeStart = Time.time;
			
			if( _rangeEffectGo != null )
			{
				_rangeEffectGo.transform.position = pos;
				_rangeEffectGo.SetActive(true);
			}
		}
		
		void ApplySkill(Player.Hero.HeroObject heroObject)
		{
			if( heroObject != null )
			{
				heroObject.isAffectedBySkillImmortal = true;
				_affectedHeroObjectList.Add(heroObject);
			}
		}
		
		void ApplySkill(TroopObject troopObject)
		{
			if( troopObject != null )
			{
				troopObject.isAffectedBySkillImmortal = true;
				// Troops also start a flicker effect, which ResetTroopState stops; heroes have
				// none.
				troopObject.compTroopObject.PlayFlickerEffect();
				_affectedTroopObjectList.Add(troopObject);
			}
		}

		void ResetHeroState(bool isForce = false)
		{
			for(int i= _affectedHeroObjectList.Count-1; i>=0; --i)
			{
				Hero.HeroObject obj = _affectedHeroObjectList[i];
				if( obj != null )
				{
					float distance = Vector3.Distance(transform.position, obj.position);
					// Releases a unit when the caster is dead, the unit is dead, the unit is out
					// of range, or the release is forced. The caster check frees every unit once
					// the caster dies.
					if( !baseHeroObject.isAlive || !obj.isAlive || distance > _skillTable.range || isForce )
					{
						obj.isAffectedBySkillImmortal = false;
						_affectedHeroObjectList.RemoveAt(i);
					}
				}
			}
		}
		
		void ResetTroopState(bool isForce = false)
		{
			// The backward walk keeps RemoveAt from skipping entries. Null entries are left in
			// place.
			for(int i= _affectedTroopObjectList.Count-1; i>=0; --i)
			{
				TroopObject obj = _affectedTroopObjectList[i];
				if( obj != null )
				{
					float distance = Vector3.Distance(transform.position, obj.position);
					if( !baseHeroObject.isAlive || !obj.isAlive || distance > _skillTable.range || isForce )
					{
						obj.isAffectedBySkillImmortal = false;
						obj.compTroopObject.StopEffect();
						_affectedTroopObjectList.RemoveAt(i);
					}
				}
			}
		}
		
		void RemoveAllState()
		{
			// Forced resets of both lists clear the flag on every tracked unit.
			ResetHeroState(true);
			ResetTroopState(true);
		}
	}
}
