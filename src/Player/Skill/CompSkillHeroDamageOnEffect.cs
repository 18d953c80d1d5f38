/*
 * An area skill made of designer-placed spots that go off on a timeline after UseSkill. Each spot
 * shows its effects at actionTime, deals damage after damageDelay and plays a sound after
 * soundDelay. Damage hits enemy background objects, troops and heroes within the spot's scaled
 * radius. Arrange gives each spot a damage blended from startDamage for the spot nearest the
 * origin to endDamage for the farthest one. Awake creates every effect instance once and hides it;
 * Update moves and shows it when its spot fires. After lifeTime the effects are hidden and the
 * object is turned off.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using RenriVo.Base;

using RenriVo.Controller;

namespace Player.Skill {
	public class CompSkillHeroDamageOnEffect : CompSkillObject {
		public List<Spot> listSpot = new List<Spot>();

		private PlayerData _myPlayerData;
		private float _startTime;
		private SkillHeroDamageOnEffectTable _skillTable;
		/// <summary>
		/// Copied from the table in Arrange; Update compares the time since UseSkill against it.
		/// </summary>
		public float lifeTime{ get; private set;}

		[System.Serializable]
		public class SpotEffect
		{
			public GameObject goEffect;
			[System.NonSerialized]
			public GameObject goInstantiated;

			public bool inheritRotation = true;
			public float scale = 1f;
		}

		[System.Serializable]
		public class Spot
		{
			public string name;
			public Transform trPosition;
			public List<SpotEffect> spotEffect;

			public string soundName;
			public float soundDelay;

			/// <summary>
			/// Seconds after UseSkill at which this spot's effects are shown.
			/// </summary>
			public float actionTime = 1f;
			public float damageDelay;

			/// <summary>
			/// Not saved by the inspector; Arrange overwrites it from the table.
			/// </summary>
			[System.NonSerialized]
			public float damage = 10f;

			/// <summary>
			/// When true, the shared damage target list is cleared before this spot deals damage.
			/// Targets hit by earlier spots can then be hit again even when allowMultipleDamage is
			/// false.
			/// </summary>
			public bool clearDamageTargetList = false;

			/// <summary>
			/// Reset by UseSkill so the spot can go off again on the next cast.
			/// </summary>
			[System.NonSerialized]
			public bool fired;

			[System.NonSerialized]
			public bool damageApplied;

			[System.NonSerialized]
			public bool soundPlayed;
		}

		public override void Init(Hero.BaseHeroObject baseHeroObject, SkillCommonTable skillTable) {
			base.Init(baseHeroObject, skillTable);
			_skillTable = skillTable as SkillHeroDamageOnEffectTable;
			_myPlayerData = baseHeroObject.heroData.playerData;
		}

		/// <summary>
		/// Needs at least one spot, since the farthest distance is read from the last element of
		/// the sorted copy.
		/// </summary>
		public override void Arrange() {
			base.Arrange();

			lifeTime = _skillTable.lifeTime;

			// A sorted copy is used only to find the farthest spot; the order of listSpot is left
			// as it is.
			List<Spot> spotSorted = listSpot.ToList<Spot>();
			spotSorted.Sort( (Spot cmp1, Spot cmp2) => {
				float cmpVal1 = Vector3.Distance(cmp1.trPosition.localPosition, Vector3.zero);
				float cmpVal2 = Vector3.Distance(cmp2.trPosition.localPosition, Vector3.zero);
			
				return cmpVal1.CompareTo(cmpVal2);
			});

			float farestDistance = Mathf.Max(0, Vector3.Distance(Vector3.zero, spotSorted.ElementAt(spotSorted.Count-1).trPosition.localPosition));

			foreach(Spot s in spotSorted)
			{			
				float dist = Vector3.Distance(Vector3.zero, s.trPosition.localPosition);
				float weight = 0f;

				if(farestDistance != 0f)
				{
					// For example, startDamage 100, endDamage 40, a farthest distance of 4 and a
					// spot at distance 1 give weight 0.25 and damage 0.75 * 100 + 0.25 * 40 = 85.
					// If every spot is at the origin, the weight stays 0 and each spot gets
					// startDamage.
					weight = dist / farestDistance;
				}					

				s.damage = (1f - weight) * _skillTable.startDamage + weight * _skillTable.endDamage;
			}
		}

		protected override void Awake () 
		{
			foreach(Spot a in listSpot)
			{
				foreach(SpotEffect s in a.spotEffect)
				{
					Quaternion rot = Quaternion.identity;

					// With inheritRotation the spot's world rotation is used; otherwise its local
					// rotation is used as a world rotation.
					if(s.inheritRotation)
					{
						rot = a.trPosition.rotation;
					}
					else
					{
						rot = a.trPosition.localRotation;
					}

					if(s.goEffect != null)
					{
						s.goInstantiated = (GameObject)Instantiate(s.goEffect, a.trPosition.position, rot);
						s.goInstantiated.SetActive(false);

						// A scale of 0.1 or less leaves the effect at its prefab size.
						if(s.scale > 0.1f)
						{
							s.goInstantiated.transform.localScale *= s.scale;
						}
					}
				}
			}
		}

		protected override void Start () 
		{
			
		}

		protected void OnDestroy() {

			foreach(Spot a in listSpot)
			{
				foreach(SpotEffect s in a.spotEffect)
				{
					if(s.goInstantiated)
					{
						GameObject.Destroy(s.goInstantiated);
					}
				}
			}
		}

		protected override void Update() { 
			// Holds Time.time from the last UseSkill; 0 means the skill has not been used.
			if (_startTime == 0f) {
				return;
			}

			float deltaTime = Time.time - _startTime;

			// Past lifeTime everything is hidden, but the rest of this frame's spot logic still
			// runs.
			if (deltaTime > lifeTime) {

				//------------ Hide Effect
				foreach(Spot a in listSpot)
				{
					foreach(SpotEffect s in a.spotEffect)
					{
						if(s.goInstantiated)
						{
							s.goInstantiated.SetActive(false);
						}
					}
				}

				this.gameObject.SetActive(false);
			}

			if (listSpot.Count > 0) {
				foreach (Spot s in listSpot) {

					// For a spot that has already fired, damage and sound are handled here once
					// their delays pass, which can be frames after the spot fired.
					if (s.fired) {
						if (!s.damageApplied) {
							if (deltaTime > (s.actionTime + s.damageDelay)) {
								if (s.clearDamageTargetList) {
									ClearTargetList();
								}

								ApplyDamage(s);
								s.damageApplied = true;
							}
						}

						if (!s.soundPlayed) {
							if (deltaTime > (s.actionTime + s.soundDelay)) {
								// A sound is marked as played only when sound is on, so with sound
								// off it is checked again each frame.
								if (RenriVo.Base.Settings.instance.sound) {
									AudioController.Play(s.soundName);
									s.soundPlayed = true;
								}
							}
						}
					} else {

						// This spot's time has not come yet.
						if (s.actionTime > deltaTime) {
							continue;
						}
						
						if(!s.fired)
						{
							// ------------- start Effect--------------
							foreach(SpotEffect t in s.spotEffect)
							{
								Quaternion rot = Quaternion.identity;

								if(t.inheritRotation)
								{
									rot = s.trPosition.rotation;
								}
								else
								{
									rot = s.trPosition.localRotation;
								}

								if(t.goEffect != null)
								{
									if(t.scale > 0.1f)
									{
										// Sets the prefab's scale times the spot scale, so
										// repeated casts keep the same size.
										t.goInstantiated.transform.localScale = t.goEffect.transform.localScale * t.scale;
									}
									
									t.goInstantiated.transform.position = s.trPosition.position;
									t.goInstantiated.transform.rotation = rot;
									t.goInstantiated.SetActive(true);
								}
							}

							s.fired = true;
						}

						// If the delays have already passed on the frame the spot fires, damage
						// and sound happen on that same frame.
						if (deltaTime > (s.actionTime + s.damageDelay)) {
							if (s.clearDamageTargetList) {
								ClearTargetList();
							}

							ApplyDamage(s);
							s.damageApplied = true;
						}

						if (deltaTime > (s.actionTime + s.soundDelay)) {
							if (RenriVo.Base.Settings.instance.sound) {
								AudioController.Play(s.soundName);
								s.soundPlayed = true;
							}
						}
					}
				}				
			}
		} 


		public override void UseSkill(Vector3 pos) {
			base.UseSkill(pos);

            // Only fired spots need their flags cleared; spots that never fired still hold false.
            foreach(Spot s in listSpot)
            {
                if(s.fired)
                {
                    s.fired = false;
                    s.damageApplied = false;
                    s.soundPlayed = false;
                }
            }

			_startTime = Time.time;
		}

		/// <summary>
		/// In replay mode no damage is dealt, but effects and sounds still play.
		/// </summary>
		private void ApplyDamage(Spot s) {
			if (RenriVo.Controller.Main.instance.gameMode == Main.GameModeType.REPLAY) {
				return;
			}

			// The radius is the spot's X scale times the skill object's X scale; 2 and 1.5 give a
			// radius of 3.
			float trueRange = s.trPosition.localScale.x * this.gameObject.transform.localScale.x;

			if (_myPlayerData.enemyPlayerData.bgData.totalBgObjects > 0) {
				var bgObjectsList = _myPlayerData.enemyPlayerData.bgData.GetAliveBgObjectsOrderByDistance(s.trPosition.position, trueRange, true);
				foreach (var bgObject in bgObjectsList) 
				{
					// When multiple damage is off, a target is skipped whenever
					// AddTargetToDamageList returns false for it.
					if (!this.allowMultipleDamage) 
					{
						if (!AddTargetToDamageList(bgObject as Common.Interface.IDestructible)) 
						{
							continue;
						}
					}

					((Common.Interface.IDestructible)bgObject).Damage((int)s.damage, this.transform.forward, baseHeroObject);
				}
			}

			if (_myPlayerData.enemyPlayerData.troopData.deployedTroopObjectCount > 0) {
				var troopObjList = _myPlayerData.enemyPlayerData.troopData.GetAliveDeployedTroopObjectsOrderByDistance(s.trPosition.position, trueRange);
				foreach (var troopObj in troopObjList) {
					if (!this.allowMultipleDamage) {
						if (!AddTargetToDamageList(troopObj.compTroopObject)) {
							continue;
						}
					}

					((Common.Interface.IDestructible)troopObj.compTroopObject).Damage((int)s.damage, this.transform.forward, baseHeroObject);
				}
			}

			if (_myPlayerData.enemyPlayerData.heroData.deployedHeroObjectCount > 0) {
				var heroObjectsList = _myPlayerData.enemyPlayerData.heroData.GetAliveDeployedBaseHeroObjectsByDistance(s.trPosition.position, trueRange);
                for (int i = 0; i < heroObjectsList.Count; i++)
                {
                    if (!this.allowMultipleDamage)
                    {
                        if (!AddTargetToDamageList(heroObjectsList[i].compHeroObject))
                        {
                            continue;
                        }
                    }
                    ((Common.Interface.IDestructible)heroObjectsList[i].compHeroObject).Damage((int)s.damage, this.transform.forward, baseHeroObject);
                }
			}
		}

	}
}
