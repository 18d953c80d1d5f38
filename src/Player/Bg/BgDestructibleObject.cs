/*
 * Gives a background object hit points, damage handling and destruction, and records each applied
 * hit and each destruction with the replay manager. Maximum HP is the object's table hp plus the
 * buff share. ArrangeData sets it up, and ResetGamePlayData sets it up again and also revives the
 * object. Damage lowers hp and reports the lost fraction to a plunderable object. When hp reaches
 * zero outside replay mode, Damage marks the object dead and calls the wrapped object's Destruct.
 * Each alive-to-dead change updates the owning data's destroyed rate and fires the object's die
 * callback.
 */
using System.Collections.Generic;

using UnityEngine;

using RenriVo.Base;
using RenriVo.Controller;

using Player.Troop;
using Player.Bg.Interface;
using Player.Common.Interface;

namespace Player.Bg
{
    public class BgDestructibleObject : IRecordable, IDestructible
    {
        BgObject _bgObject;
        IDestructible _bgDestructible;

        /// <summary>
        /// HP values are kept in SecureInt and SecureFloat wrappers and are read only through the
        /// properties below.
        /// </summary>
        private SecureInt _hpValue = new SecureInt(false);
        private SecureFloat _hpBuffRate = new SecureFloat(false);
        private SecureInt _maxHp = new SecureInt(false);

        private bool _isAlive = true;
        private bool _isDamageable = true;

        public BgDestructibleObject(BgObject bgObject)
        {
            _bgObject = bgObject;
            _bgDestructible = bgObject as IDestructible;

            // A zero buff rate makes SetupHp use the table hp as is until a caller sets a rate.
            this.hpBuffRate = 0;
        }

        public void ArrangeData()
        {
            SetupHp();
        }

        public void ResetGamePlayData()
        {
            isAlive = true;
            isTargetable = true;
            SetupHp();
        }

        public string id
        {
            get
            {
                return _bgObject.id;
            }
        }
        
        public string typeName
        {
            get
            {
                return _bgObject.typeName;
            }
        }

        public int hp
        {
            get
            {
                return _hpValue.value;
            }
            set
            {
                _hpValue.value = value;
            }
        }

        public float hpBuffRate
        {
            get
            {
                return _hpBuffRate.value;
            }
            set
            {
                _hpBuffRate.value = value;
            }
        }

        public int maxHp
        {
            get
            {
                return _maxHp.value;
            }
            private set
            {
                _maxHp.value = value;
            }
        }

        public bool isAlive
        {
            get
            {
                return _isAlive;
            }
            set
            {
                // Only the change from alive to dead updates the destroyed rate and calls
                // CallbackWhenDie. Setting false again, or setting true, just stores the value.
                if (_isAlive && !value)
                {
                    _isAlive = value;

                    _bgObject.bgData.UpdateDestroyedRate();
                    if(_bgObject.CallbackWhenDie != null)
                        _bgObject.CallbackWhenDie(_bgObject);
                }
                else
                {
                    _isAlive = value;
                }
            }
        }

        public bool isTargetable
        {
            get
            {
                // Traps are never targetable, whatever the stored flag says.
                if (_bgObject is BgTrap)
                    return false;

                return _isDamageable;
            }
            set
            {
                _isDamageable = value;
            }
        }

        public float progressHP
        {
            get
            {
                if (_bgObject is BgTrap)
                    return 1.0f;

                // Fraction of hp left, so 250 of 1000 gives 0.25. With maxHp 0 the float division
                // gives NaN or infinity instead of throwing.
                return (float)hp / (float)maxHp;
            }
        }
        public Vector3 attackablePosition
        {
            get
            {
                // Uses the component's center point when a component exists, and otherwise the
                // object's own position.
                if( _bgObject.compBgObject != null )
                {
                    return _bgObject.compBgObject.centerPoint;
                }

                return _bgObject.position;
            }
        }

        public bool isGroundType
        {
            get
            {
                return true;
            }
        }

        public OnTargetDamaged onTargetDamaged
        {
            get;
            set;
        }
        public System.Action<int, object> onTargetDamagedReflectSkill
        {
            get;
            set;
        }
        public System.Action onTargetDestructed
        {
            get;
            set;
        }

        /// <summary>
        /// Does nothing and returns false once the object is dead. Otherwise it returns whether the
        /// object is still alive after the hit.
        /// </summary>
        public bool Damage(int damage, Vector3 attackDirection, object attacker)
        {
            if (_isAlive)
            {
                if (Settings.instance.sound)  AudioController.Play("BgHit");

                // The callback may change damage through its ref argument before hp is reduced. It
                // is cleared after one call, so it applies to a single hit.
                if (onTargetDamaged != null)
                {
                    onTargetDamaged(ref damage, attacker, _bgObject);
                    onTargetDamaged = null;
                }

                hp = Mathf.Max(hp - damage, 0);
                
                var bgPlunderable = _bgObject as Player.Bg.Interface.IBgPlunderable;
                // Passes the share of hp lost so far, so 250 hp left of 1000 passes 0.75.
                if (bgPlunderable != null) bgPlunderable.Plunder(1.0f - (float)hp / (float)maxHp);

                // In replay mode, reaching zero hp does not mark the object dead or call Destruct
                // here.
                if (hp == 0 && Main.instance.gameMode != Main.GameModeType.REPLAY)
                {
                    isAlive = false;
                    isTargetable = false;

                    _bgDestructible.Destruct();
                }

                Dictionary<string, object> param = new Dictionary<string, object>();
                param.Add("dmg", damage);
                param.Add("dir", attackDirection);

                // The recorded damage is the value after the callback, not the value passed in.
                RenriVo.Manager.ReplayManager.instance.Record(Player.Replay.ReplayCommand.DAMAGE, this, attacker as IDestructible, param);
            }

            return _isAlive;
        }

        public void Destruct()
        {
            // Marking the object dead fires the die callback only if it was still alive before
            // this call.
            hp = 0;
            isAlive = false;
            isTargetable = false;

            // Walls are also taken out of the troop data's list of attackable walls.
            if (_bgObject.bgType == BgType.WALL)
            {
                _bgObject.bgData.playerData.troopData.RemoveAttackableBgWall(_bgObject as BgWall);
            }

            var bgPlunderable = _bgObject as Player.Bg.Interface.IBgPlunderable;
            // A plunderable object gives up its full share when destroyed.
            if (bgPlunderable != null) bgPlunderable.Plunder(1.0f);

            RenriVo.Manager.ReplayManager.instance.Record(Player.Replay.ReplayCommand.DESTRUCT, this, null, null);
        }

        public void OnTargeted()
        {
            
        }

        private void SetupHp()
        {
            // With table hp 1000 and buff rate 0.25 the result is 1250. The buff part is
            // truncated, so table hp 1001 with rate 0.1 gives 1001 + 100. maxHp is reset to the
            // same value, so a reset restores full health.
            float increasedHp = 0;
            increasedHp += _bgObject.bgProductTable.hp * this.hpBuffRate;
            hp = _bgObject.bgProductTable.hp + (int)increasedHp;

            maxHp = hp;
        }
    }
}
