/*
 * Holds one hero equipment item's upgrade level and its three wing base stats (HP, speed, damage),
 * and works out the stats and text shown for it. A wing stat is its base plus a bonus from
 * HeroTable, looked up by wing grade and upgrade level. The grade is the number of positive base
 * stats, so it picks both the bonus row and the background sprite name. Final HP and damage add
 * the product row's base value, an optional wing bonus and the upgrade column for the current
 * level. The "next" members repeat the same math at upgradeLevel + 1 for previews, and SetData
 * copies level and base stats from another instance.
 */
using UnityEngine;
using System.Collections.Generic;
using RenriVo.Base;
using LocalizationSystem;
namespace Player.Hero
{
	public class HeroEquipmentObject
	{
		#region [Const Value]
		
		/// <summary>
		/// isMaxUpgradeLevel compares against this value, and the GetFinal switches only add a
		/// bonus for levels 1 to 5, so level 0 or any level above 5 gets no upgrade bonus.
		/// </summary>
		public const int MAX_UPGRADE_LEVEL = 5;
		
		#endregion
		#region [Field]


        /// <summary>
        /// isWing checks this row for null, but the GetFinal methods read it without a check, so it
        /// must be assigned before they are called.
        /// </summary>
        public HeroEquipmentProductTable heroEquipmentProductTable { get; set; }

		
		/// <summary>
		/// The wing fields hold base stats before any upgrade-table bonus; every read and write
		/// goes through their value member.
		/// </summary>
		SecureInt _upgradeLevel = new SecureInt(false);
		SecureInt _wingHp = new SecureInt(false);
		SecureFloat _wingSpeed = new SecureFloat(false);
		SecureInt _wingDamage = new SecureInt(false);

        #endregion
        #region [Property]

        public bool isMaxUpgradeLevel
        {
            get
            {
                // This is an equality test only, so a level above 5 reports false.
                if(upgradeLevel == MAX_UPGRADE_LEVEL)
                    return true;
                return false;
            }
        }

        public bool isWing
        {
            get
            {
                // A null table row yields false instead of throwing.
                if (heroEquipmentProductTable != null && HeroWing.IsWing(heroEquipmentProductTable.id) == true)
                    return true;
                return false;
            }
        }

        public int wingGrade
        {
            get
            {
                // The grade is 0 to 3: for example base damage 10, HP 0 and speed 1.5 give grade
                // 2. It keys the HeroTable lookups and wingBgName.
                int grade = 0;
                if (_wingDamage.value > 0)
					++grade;
				if(_wingHp.value > 0)
					++grade;
				if(_wingSpeed.value > 0)
					++grade;
				
				return grade;
            }
        }

        public int wingHeroGrade
        {
            get
            {
                return 5;
            }
        }

        public string wingBgName
        {
            get
            {
                string bgName = "TicketBaseBig_Bad";
                // Grade 0 falls to the default and shares the grade-1 sprite.
                switch(wingGrade)
                {
                    case 1:
                        bgName = "TicketBaseBig_Bad";
                        break;
                    case 2:
                        bgName = "TicketBaseBig_Good";
                        break;
                    case 3:
                        bgName = "TicketBaseBig_Best";
                        break;
                    default:
                        bgName = "TicketBaseBig_Bad";
                        break;
                }

                return bgName;
            }
        }

        public int upgradeLevel
        {
            get { return _upgradeLevel.value; }
            set { _upgradeLevel.value = value; }
        }

        public int nextUpgradeLevel
        {
            // This is not clamped, so at level 5 it gives 6, which no GetNextUpgrade switch case
            // matches, and no upgrade bonus is added.
            get { return upgradeLevel + 1; }
        }

		//wing hp
		public int wingHp
		{
			get 
			{
				// A zero base stays zero whatever the table holds; otherwise the bonus for the
				// current grade and level is added, e.g. base 100 plus table hp 20 gives 120.
				if(_wingHp.value > 0)
					return _wingHp.value + HeroTable.instance.GetHeroWingUpgradeTable(wingGrade, upgradeLevel).hp;
				else
					return 0;
			}
		}
		public int wingHpBase
		{
			get { return _wingHp.value; }
			set { _wingHp.value = value; }
		}
		public int nextWingHp
		{
			get
			{
				// This matches wingHp but reads the next level's row, for upgrade previews.
				if(_wingHp.value > 0)
                    return _wingHp.value + HeroTable.instance.GetHeroWingUpgradeTable(wingGrade, nextUpgradeLevel).hp;
				else
					return 0;
			}
		}

		public int wingStatCount
		{
			get
			{
                int statCount = 0;
                // This counts final values above zero, while wingGrade counts positive base
                // values.
                if (wingHp > 0) statCount++;
                if (wingSpeed > 0) statCount++;
                if (wingDamage > 0) statCount++;
                return statCount;
			}
		}

		//speed
		public float wingSpeed
		{
			get 
			{
				// The speed rule is the same: no bonus unless the base is positive.
				if(_wingSpeed.value > 0)
                    return _wingSpeed.value + HeroTable.instance.GetHeroWingUpgradeTable(wingGrade, upgradeLevel).speed;
				else
					return 0;
			}
		}
		public float wingSpeedBase
		{
			get { return _wingSpeed.value; }
			set { _wingSpeed.value = value; }
		}
		public float nextWingSpeed
		{
			get
			{
				if(_wingSpeed.value > 0)
                    return _wingSpeed.value + HeroTable.instance.GetHeroWingUpgradeTable(wingGrade, nextUpgradeLevel).speed;
				else
					return 0;
			}
		}

		//damage
		public int wingDamage
		{
			get 
			{
				if(_wingDamage.value > 0)
					return _wingDamage.value + HeroTable.instance.GetHeroWingUpgradeTable(wingGrade, upgradeLevel).damage;
				else
					return 0;
			}
		}
		public int wingDamageBase
		{
			get { return _wingDamage.value; }
			set { _wingDamage.value = value; }
		}
		public int nextWingDamage
		{
			get
			{
                if (_wingDamage.value > 0)
                    return _wingDamage.value + HeroTable.instance.GetHeroWingUpgradeTable(wingGrade, nextUpgradeLevel).damage;
				else
					return 0;
			}
		}
		
		#endregion
		#region [Function]
		
		public int GetFinalHp(bool isApplyWingStatus = false)
		{
            // Wing HP is included only when the caller asks for it, so plain item stats can be
            // shown without it.
            int hp = heroEquipmentProductTable.hp;
            if (isApplyWingStatus)
            {
                hp += wingHp;
            }

            // The upgrade bonus applies only to items with base HP: e.g. hp 50 at level 2 with
            // upgrade2 30 gives 80, plus wingHp if the flag is set.
            if (heroEquipmentProductTable.hp > 0)
            {
                switch (upgradeLevel)
                {
                    case 1:
                        hp += heroEquipmentProductTable.upgrade1;
                        break;
                    case 2:
                        hp += heroEquipmentProductTable.upgrade2;
                        break;
                    case 3:
                        hp += heroEquipmentProductTable.upgrade3;
                        break;
                    case 4:
                        hp += heroEquipmentProductTable.upgrade4;
                        break;
                    case 5:
                        hp += heroEquipmentProductTable.upgrade5;
                        break;
                }
            }

            return hp;
		}

		public int GetNextUpgradeFinalHp(bool isApplyWingStatus = false)
		{
            int hp = heroEquipmentProductTable.hp;
            if (isApplyWingStatus)
            {
                hp += wingHp;
            }

            if (heroEquipmentProductTable.hp > 0)
            {
                // This uses the next level's column, so it previews the total after one more
                // upgrade.
                switch (nextUpgradeLevel)
                {
                    case 1:
                        hp += heroEquipmentProductTable.upgrade1;
                        break;
                    case 2:
                        hp += heroEquipmentProductTable.upgrade2;
                        break;
                    case 3:
                        hp += heroEquipmentProductTable.upgrade3;
                        break;
                    case 4:
                        hp += heroEquipmentProductTable.upgrade4;
                        break;
                    case 5:
                        hp += heroEquipmentProductTable.upgrade5;
                        break;
                }
            }

            return hp;
		}
		
		public float GetFinalSpeed()
		{
            // Speed has no product-table base and no upgrade column; it is purely the wing stat.
            return wingSpeed;
		}

		public int GetFinalDamage(bool isApplyWingStatus = false)
		{
            int damage = heroEquipmentProductTable.attackDamage;
            if (isApplyWingStatus)
            {
                damage += wingDamage;
            }
			
			// This uses the same upgrade1 to upgrade5 columns as HP, but only when the item has
			// base attack damage.
			if(heroEquipmentProductTable.attackDamage > 0)
			{
				switch(upgradeLevel)
				{
				    case 1: damage += heroEquipmentProductTable.upgrade1; break;
				    case 2: damage += heroEquipmentProductTable.upgrade2; break;
				    case 3: damage += heroEquipmentProductTable.upgrade3; break;
				    case 4: damage += heroEquipmentProductTable.upgrade4; break;
				    case 5: damage += heroEquipmentProductTable.upgrade5; break;
                }
			}

            return damage;
		}

		public int GetNextUpgradeFinalDamage(bool isApplyWingStatus = false)
		{
            int damage = heroEquipmentProductTable.attackDamage;
            if (isApplyWingStatus)
            {
                damage += wingDamage;
            }
            
            if(heroEquipmentProductTable.attackDamage > 0)
			{
				switch(nextUpgradeLevel)
				{
				    case 1: damage += heroEquipmentProductTable.upgrade1; break;
				    case 2: damage += heroEquipmentProductTable.upgrade2; break;
				    case 3: damage += heroEquipmentProductTable.upgrade3; break;
				    case 4: damage += heroEquipmentProductTable.upgrade4; break;
				    case 5: damage += heroEquipmentProductTable.upgrade5; break;
                }
			}

            return damage;
		}

		public Dictionary<string, string> wingStatTextDic
		{
			get 
			{
                // Each positive wing stat maps a localized label to "+value"; with no wing stats
                // the dictionary comes back empty.
                Dictionary<string, string> resultDic = new Dictionary<string, string>();
                if (wingHp > 0)
                {
                    resultDic.Add(LocalizationTable.instance.GetString(LocalizationType.EquipmentManageWindow_EquipInfoHP), "+" + wingHp.ToString());
                }

				if(wingSpeed > 0)
				{
					resultDic.Add(LocalizationTable.instance.GetString(LocalizationType.HeroManageWindow_HeroSpeed2), "+" + wingSpeed.ToString());
				}

                if (wingDamage > 0)
                {
                    resultDic.Add(LocalizationTable.instance.GetString(LocalizationType.EquipmentManageWindow_EquipInfoDamage), "+" + wingDamage.ToString());
                }

                return resultDic;
			}
		}

		public string currentWingStatText
		{
			get
			{
				System.Text.StringBuilder builder = new System.Text.StringBuilder();

				// Lines go in the order damage, HP, speed; Trim drops the trailing newline left by
				// the last AppendLine, and with no stats the result is an empty string.
				if(wingDamage > 0)
					builder.AppendLine(string.Format(LocalizationTable.instance.GetString(LocalizationType.Item_DmgIncrease), wingDamage));

				if(wingHp > 0)
                    builder.AppendLine(string.Format(LocalizationTable.instance.GetString(LocalizationType.Item_HpIncrease), wingHp));
				
				if(wingSpeed > 0)
					builder.AppendLine(string.Format(LocalizationTable.instance.GetString(LocalizationType.Item_MoveIncrease), wingSpeed));

                return builder.ToString().Trim();
			}
		}


		public string nextWingStatText
		{
			get
			{
				System.Text.StringBuilder builder = new System.Text.StringBuilder();
				
				// The conditions test current values, so the preview lists the same stats as
				// currentWingStatText but fills in next-level numbers.
				if(wingDamage > 0)
                    builder.AppendLine(string.Format(LocalizationTable.instance.GetString(LocalizationType.Item_DmgIncrease), nextWingDamage));
				
                if (wingHp > 0)
					builder.AppendLine(string.Format(LocalizationTable.instance.GetString(LocalizationType.Item_HpIncrease), nextWingHp));
				
				if(wingSpeed > 0)
					builder.AppendLine(string.Format(LocalizationTable.instance.GetString(LocalizationType.Item_MoveIncrease), nextWingSpeed));
				
                return builder.ToString().Trim();
			}
		}
		
		/// <summary>
		/// A null argument leaves this object unchanged. Only base stats and level are copied, so
		/// totals are recomputed from this object's own grade and level; heroEquipmentProductTable
		/// is not copied.
		/// </summary>
		public void SetData(HeroEquipmentObject heroEquipmentObject)
		{
			if(heroEquipmentObject != null)
			{
                upgradeLevel = heroEquipmentObject.upgradeLevel;
				
				wingSpeedBase = heroEquipmentObject.wingSpeedBase;
				wingHpBase = heroEquipmentObject.wingHpBase;
				wingDamageBase = heroEquipmentObject.wingDamageBase;
			}
		}


		#endregion
	}
}
