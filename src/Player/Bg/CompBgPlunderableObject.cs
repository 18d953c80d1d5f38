/*
 * Drives the visible side of a resource building being plundered in attack-like modes: a steal
 * particle effect whose density follows how much the building can lose, plus a fill state and take
 * sound for storages, mines, farms and aether springs. The constructor spawns the effect once,
 * picking it by building type. Plunder is then called repeatedly with the plundered ratio, and
 * each call restarts a per-building timer that turns emission off half a second after the last
 * call below 1. callBackDisableEmission is that timer's callback and is also called directly once
 * the ratio reaches 1. DestroyBgPlunderable drops the particle reference so later calls skip it.
 */
namespace Player.Bg
{
    using UnityEngine;
    using RenriVo.Base;
    using RenriVo.Controller;
    using J = RenriVo.AssistantSystem.J;
    using Player.Bg.Interface;


    public class CompBgPlunderableObject : ICompBgPlunderable
    {


        BgObject _bgObject;
        CompBgObject _compBgObject;
        IBgPlunderable _bgPlunderable;
        IBgResource _bgResourceObject;

        /// <summary>
        /// _maxParticles keeps the effect's original particle cap, because Plunder overwrites
        /// maxParticles on the system and needs the first value as its upper bound.
        /// _resourceMaxCount caches the largest plunderable amount of this building's resource, and
        /// 0 means it has not been computed yet.
        /// </summary>
        int _maxParticles;
        int _resourceMaxCount;


        /// <summary>
        /// Seconds of emission kept after each Plunder call before the timer callback turns it off;
        /// it is passed to the timer as 500 milliseconds.
        /// </summary>
        const float _disableEmissionTime = 0.5f;


        public CompBgPlunderableObject( BgObject bgObject )
        {
            _bgObject = bgObject;
            _compBgObject = bgObject.compBgObject;
            _bgPlunderable = bgObject as IBgPlunderable;
            _bgResourceObject = bgObject as IBgResource;
        
            // The steal effect is built only in attack, guild attack, attack mission, training and
            // replay modes, and only when an attack controller or a replay controller exists.
            if (RenriVo.Controller.Main.instance.gameMode == Main.GameModeType.ATTACK || RenriVo.Controller.Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK || RenriVo.Controller.Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION || RenriVo.Controller.Main.instance.gameMode == Main.GameModeType.TRAINING || RenriVo.Controller.Main.instance.gameMode == Main.GameModeType.REPLAY)
            {
                if ((RenriVo.Controller.Main.instance.attackController != null) || (RenriVo.Controller.Main.instance.currentReplayController != null))
                {
                    GameObject stealResourceEffect = null;

                    // Each matching type sets the effect in its own check, and the town hall
                    // reuses the gold effect. Any other building type gets no effect, which leaves
                    // stealResourceEffectParticle null so Plunder skips all particle work.
                    if (_bgObject.bgType == BgType.GOLDMINE || _bgObject.bgType == BgType.GOLDSTORAGE )
                    {
                        stealResourceEffect = J.JEffect.instance.Play("Bg_GoldSteal", _compBgObject.hpPos, Quaternion.identity, Vector3.one);
                    }
                    if (_bgObject.bgType == BgType.FARM || _bgObject.bgType == BgType.NECTARSTORAGE)
                    {
                        stealResourceEffect = J.JEffect.instance.Play("Bg_NectarSteal", _compBgObject.hpPos, Quaternion.identity, Vector3.one);
                    }

                    if (_bgObject.bgType == BgType.AETHERSPRING || _bgObject.bgType == BgType.AETHERSTORAGE)
                    {
                        stealResourceEffect = J.JEffect.instance.Play("Bg_AetherSteal", _compBgObject.hpPos, Quaternion.identity, Vector3.one);
                    }
                    if (_bgObject.bgType == BgType.TOWNHALL)
                    {
                        stealResourceEffect = J.JEffect.instance.Play("Bg_GoldSteal", _compBgObject.hpPos, Quaternion.identity, Vector3.one);
                    }

                    if (stealResourceEffect != null)
                    {
                        stealResourceEffect.transform.parent = _compBgObject.transform;
                        // Element 0 is read directly, so the effect must contain at least one
                        // ParticleSystem; inactive children are included in the search.
                        stealResourceEffectParticle = stealResourceEffect.GetComponentsInChildren<ParticleSystem>(true)[0];
                        _maxParticles = stealResourceEffectParticle.maxParticles;
                    }
                }
            }
        }


        /// <summary>
        /// Null until the constructor finds an effect, and null again after DestroyBgPlunderable.
        /// </summary>
        public ParticleSystem stealResourceEffectParticle { get; private set; }

        public void Plunder( float plunderedRatio )
        {
            // Guild attacks get no plunder feedback at all: no particles, no storage state and no
            // sound.
            if (RenriVo.Controller.Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK)
            {
                return;
            }

            // A building that can yield no gold, no nectar and no aether shows nothing.
            if (_bgPlunderable.maxPlunderableGold == 0 && _bgPlunderable.maxPlunderableNectar == 0 && _bgPlunderable.maxPlunderableAether == 0)
            {
                return;
            }

            // Computed on the first call that passes the checks above, then cached. The town hall
            // takes the larger of its gold and nectar amounts; for example, 800 gold and 500
            // nectar give 800. If no type matches, the count stays 0 and is tried again on the
            // next call.
            if( _resourceMaxCount == 0 )
            {
                if (_bgObject.bgType == BgType.GOLDMINE || _bgObject.bgType == BgType.GOLDSTORAGE )
                {
                    _resourceMaxCount = _bgPlunderable.maxPlunderableGold;
                }
                if (_bgObject.bgType == BgType.FARM || _bgObject.bgType == BgType.NECTARSTORAGE)
                {
                    _resourceMaxCount = _bgPlunderable.maxPlunderableNectar;
                }
                if (_bgObject.bgType == BgType.AETHERSPRING || _bgObject.bgType == BgType.AETHERSTORAGE)
                {
                    _resourceMaxCount = _bgPlunderable.maxPlunderableAether;
                }
                if (_bgObject.bgType == BgType.TOWNHALL)
                {
                    _resourceMaxCount = _bgPlunderable.maxPlunderableGold > _bgPlunderable.maxPlunderableNectar ? _bgPlunderable.maxPlunderableGold : _bgPlunderable.maxPlunderableNectar;
                }
            }


            // While something is still left to take, each call restarts the timer, so emission
            // continues as long as calls keep coming and stops 0.5 s after the last one. A ratio
            // of 1 or more stops emission at once.
            if (plunderedRatio < 1.0f)
            {
                if (stealResourceEffectParticle != null)
                {
                    if (TimerManager.instance.IsTimerExist("stealEffect_" + _bgObject.id))
                    {
                        TimerManager.instance.RemoveTimerItem("stealEffect_" + _bgObject.id);
                    }
                    TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, "stealEffect_" + _bgObject.id, callBackDisableEmission, null, (long)(_disableEmissionTime * 1000f));

                    // The cast makes this a float division. The particle budget scales with the
                    // plunderable share of capacity times 0.3: 1000 plunderable of 2000 capacity
                    // gives 0.5 × 0.3 = 0.15, and with an original cap of 40 that is 6 particles.
                    // The clamp keeps at least 1 particle and never more than the original cap.
                    float ratio = (float)_resourceMaxCount / _bgObject.bgProductTable.capacity * 0.3f;
                    int maxParticle = (int)(_maxParticles * (ratio * 1.0f));
                    stealResourceEffectParticle.maxParticles = Mathf.Clamp( maxParticle, 1, _maxParticles );
                    stealResourceEffectParticle.enableEmission = true;

                }
            }
            else
            {
                callBackDisableEmission(null);
            }

            // Each resource class below is checked separately, not chained with else. The amount
            // already taken is divided by plunderableRatio, subtracted from the building's stock
            // and divided by its capacity. For example, 1000 gold with 500 used and a capacity of
            // 2000 gives 0.25 for the storage display.
            if (_bgObject is BgGoldStorage)
            {
                BgGoldStorage goldstorage = _bgObject as BgGoldStorage;
                float usedGold = _bgPlunderable.currentPlunderedGold / _bgPlunderable.plunderableRatio;

                //gold
                float storageStateRatio = ( goldstorage.gold - usedGold ) / goldstorage.goldCapacity;
                goldstorage.compBgGoldStorage.UpdatePlunderedStorageState(storageStateRatio);

                //sound
                if (Settings.instance.sound)
                {
                    // The take sound starts only when it isn't already playing, so rapid Plunder
                    // calls don't stack copies of it.
                    if (!AudioController.IsPlaying("TakeGold") )
                    {
                        AudioController.Play("TakeGold", 0.5f, 0f, 0f);
                    }
                }
            }

            if (_bgObject is BgNectarStorage)
            {
                BgNectarStorage nectarstorage = _bgObject as BgNectarStorage;
                float usedNectar = _bgPlunderable.currentPlunderedNectar / _bgPlunderable.plunderableRatio;

                float storageStateRatio = (nectarstorage.nectar - usedNectar) / nectarstorage.nectarCapacity;
                nectarstorage.compBgNectarStorage.UpdatePlunderedStorageState(storageStateRatio);

                //sound
                if (Settings.instance.sound)
                {
                    if (!AudioController.IsPlaying("TakeNectar"))
                    {
                        AudioController.Play("TakeNectar", 0.7f, 0f, 0f);
                    }
                }
            }

            if (_bgObject is BgAetherStorage)
            {
                BgAetherStorage aetherstorage = _bgObject as BgAetherStorage;
                float usedAether = _bgPlunderable.currentPlunderedAether / _bgPlunderable.plunderableRatio;
                float storageStateRatio = (aetherstorage.aether - usedAether) / aetherstorage.aetherCapacity;
                aetherstorage.compBgAetherStorage.UpdatePlunderedStorageState(storageStateRatio);

                //sound
                if (Settings.instance.sound)
                {
                    if (!AudioController.IsPlaying("TakeAether"))
                    {
                        AudioController.Play("TakeAether", 0.7f, 0f, 0f);
                    }
                }
            }

            // Mines, farms and aether springs use the same calculation but update a resource state
            // instead of a storage state.
            if (_bgObject is BgGoldMine)
            {
                BgGoldMine goldmine = _bgObject as BgGoldMine;
                float usedGold = _bgPlunderable.currentPlunderedGold / _bgPlunderable.plunderableRatio;

                //resource
                float resourceStateRatio = ( goldmine.gold - usedGold ) / goldmine.goldCapacity;
                goldmine.compBgGoldMine.UpdatePlunderedResourceState(resourceStateRatio);

                //sound
                if (Settings.instance.sound)
                {
                    if (!AudioController.IsPlaying("TakeGold"))
                    {
                        AudioController.Play("TakeGold", 0.5f, 0f, 0f);
                    }
                }
            }

            if (_bgObject is BgFarm)
            {
                BgFarm farm = _bgObject as BgFarm;
                float usedNectar = _bgPlunderable.currentPlunderedNectar / _bgPlunderable.plunderableRatio;

                float resourceStateRatio = (farm.nectar - usedNectar) / farm.nectarCapacity;
                farm.compBgFarm.UpdatePlunderedResourceState(resourceStateRatio);

                //sound
                if (Settings.instance.sound)
                {
                    if (!AudioController.IsPlaying("TakeNectar"))
                    {
                        AudioController.Play("TakeNectar", 0.7f, 0f, 0f);
                    }
                }
            }

            if (_bgObject is BgAetherSpring)
            {
                BgAetherSpring mana = _bgObject as BgAetherSpring;
                float usedAether = _bgPlunderable.currentPlunderedAether / _bgPlunderable.plunderableRatio;
                float resourceStateRatio = (mana.aether - usedAether) / mana.aetherCapacity;

                mana.compBgAether.UpdatePlunderedResourceState(resourceStateRatio);
                //sound
                if (Settings.instance.sound)
                {
                    if (!AudioController.IsPlaying("TakeAether"))
                    {
                        AudioController.Play("TakeAether", 0.7f, 0f, 0f);
                    }
                }
            }
        }

        /// <summary>
        /// This only clears the reference; the effect object itself is left parented under the
        /// building.
        /// </summary>
        public void DestroyBgPlunderable()
        {
            stealResourceEffectParticle = null;
        }

        /// <summary>
        /// The argument is ignored, and the signature matches what AddTimerItem is given. Once the
        /// particle reference has been cleared, the call does nothing.
        /// </summary>
        public void callBackDisableEmission( object arg )
        {
            if (stealResourceEffectParticle != null)
            {
                stealResourceEffectParticle.enableEmission = false;
            }
        }

    }

}
