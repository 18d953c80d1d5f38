/*
 * Drives a building's destruction visuals: a wreckage object, an HP bar, a target indicator and an
 * explosion. The constructor removes existing children named Wreckage and TargetIndicator. It then
 * picks the target-indicator and explosion behaviour by game mode, builds the wreckage hidden, and
 * creates an HP or destroy-progress bar. Already damaged or destroyed buildings show wreckage at
 * once in BUILD, REPLAY and GUILD_ATTACK. Damage plays a directional shake and shows the bar.
 * Destruct hides the model, clears path nodes, shows wreckage and plays the effects.
 */
using UnityEngine;

using RenriVo.AssistantSystem.J;
using RenriVo.Controller;
using RenriVo.Manager;
using RenriVo.GUI;
using RenriVo.Base;

namespace Player.Bg
{
    public class CompBgDestructibleObject : Bg.Interface.ICompBgDestructible
    {
        /// <summary>
        /// Child names that let a new instance find and destroy copies already under the same
        /// transform.
        /// </summary>
        private const string WreckageName = "Wreckage";
        private const string TargetIndicatorName = "TargetIndicator";

        private BgObject _bgObject;
        private Common.Interface.IDestructible _bgDestructible;
        private CompBgObject _compBgObject;

        private GameObject _targetIndicator = null;

        public GameObject wreckageGo
        {
            get;
            set;
        }

        private RenriVo.GUI.UIProgressInfo _hpBar;

        private bool _makeTargetIndicator = false;
        private bool _makeExplosionEffect = false;

        public CompBgDestructibleObject(BgObject bgObject)
        {
            _bgObject = bgObject;
            _bgDestructible = bgObject as Common.Interface.IDestructible;
            _compBgObject = bgObject.compBgObject;

            {
                var removeWreckage = _bgObject.compBgObject.transform.FindChild(WreckageName);

                if (null != removeWreckage)
                {
                    GameObject.Destroy(removeWreckage.gameObject);
                }
            }

            {
                var removeTargetIndicator = _bgObject.compBgObject.transform.FindChild(TargetIndicatorName);

                if (null != removeTargetIndicator)
                {
                    GameObject.Destroy(removeTargetIndicator.gameObject);
                }
            }
            
            _makeTargetIndicator = false;
            _makeExplosionEffect = false;

            _targetIndicator = null;
            // Target indicators are used in these modes. HADES_MISSION is left out here, although
            // it does get explosions below.
            switch (Main.instance.gameMode)
            {
            case Main.GameModeType.ATTACK:
            case Main.GameModeType.ATTACK_MISSION:
            case Main.GameModeType.TRAINING:
            case Main.GameModeType.DEFENSE:
            case Main.GameModeType.DEFENSE_MISSION:
            case Main.GameModeType.REPLAY:
            case Main.GameModeType.GUILD_ATTACK:
                _makeTargetIndicator = true;
                break;
            }

            // MISSIONWALL gets no wreckage at construction. Destruct still calls CreateWreckage
            // for it later.
            if (bgObject.bgType != BgType.MISSIONWALL)
            {
                CreateWreckage();
            }

            // The wreckage stays hidden until the building is destroyed, or is shown below for
            // buildings already in ruins.
            if (null != wreckageGo)
            {
                wreckageGo.SetActive(false);
            }
            
            if (null != _compBgObject)
            {
                _compBgObject.enabled = true;
            }

            switch (Main.instance.gameMode)
            {
                case Main.GameModeType.BUILD:
                    {
                        // In BUILD, any HP other than exactly 1.0 counts as damaged. Such a
                        // building gets a hidden destroy-progress bar, its model is hidden, its
                        // component is disabled and the wreckage is shown.
                        if (1.0f != _bgDestructible.progressHP)
                        {
                            _hpBar = NguiController.instance.CreateUIProgressBar(UIProgressInfo.ProgressType.DESTROY, _bgObject);
                            _hpBar.Hide(true);

                            _compBgObject.resourceGo.SetActive(false);
                            _compBgObject.enabled = false;

                            if (null != wreckageGo)
                            {
                                wreckageGo.SetActive(true);
                            }
                        }
                        break;
                    }
                case Main.GameModeType.ATTACK:
                case Main.GameModeType.ATTACK_MISSION:
                case Main.GameModeType.TRAINING:
                case Main.GameModeType.DEFENSE:
                case Main.GameModeType.DEFENSE_MISSION:
                case Main.GameModeType.HADES_MISSION:
                    _hpBar = NguiController.instance.CreateUIProgressBar(UIProgressInfo.ProgressType.HP, _bgObject);
                    _hpBar.Hide(true);
                    break;
                case Main.GameModeType.REPLAY:
                case Main.GameModeType.GUILD_ATTACK:
                    _hpBar = NguiController.instance.CreateUIProgressBar(UIProgressInfo.ProgressType.HP, _bgObject);
                    _hpBar.Hide(true);

                    // In replays and guild attacks, a building already at exactly 0 HP starts out
                    // as ruins.
                    if (0.0f == _bgDestructible.progressHP)
                    {
                        _compBgObject.resourceGo.SetActive(false);
                        _compBgObject.enabled = false;

                        if (null != wreckageGo)
                        {
                            wreckageGo.SetActive(true);
                        }
                    }
                    break;
            }

            if (Main.instance.gameMode == Main.GameModeType.ATTACK ||
                Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION ||
                Main.instance.gameMode == Main.GameModeType.TRAINING ||
                Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK ||
                Main.instance.gameMode == Main.GameModeType.DEFENSE ||
                Main.instance.gameMode == Main.GameModeType.DEFENSE_MISSION ||
                Main.instance.gameMode == Main.GameModeType.REPLAY || 
                Main.instance.gameMode == Main.GameModeType.HADES_MISSION)
            {
                _makeExplosionEffect = true;
            }
        }

        public void Arrange()
        {
        }

        /// <summary>
        /// The clip name comes from the hit direction. Example: direction (-3, 0, 1) gives absX 3 ≥
        /// absZ 1 with x negative, so "shakeFromEast" plays. The HP bar is shown from the first hit
        /// on.
        /// </summary>
        public void Damage(int damage, Vector3 attackDirection)
        {
            if (null != _bgObject && null != _bgObject.compBgObject)
            {
                var anim = _bgObject.compBgObject.resourceGo.GetComponent<Animation>();

                if (null != anim)
                {
                    anim.Play("shake" + GetDirectionString(attackDirection));
                }
            }

            if (null != _hpBar)
            {
                _hpBar.Show();
            }
        }

        /// <summary>
        /// The owner must be a BgTileObject, because its path nodes are cleared. The indicator
        /// reference is dropped without destroying its object.
        /// </summary>
        public void Destruct()
        {
            NguiController.instance.RemoveProgressBar(ref _hpBar);

            _compBgObject.resourceGo.SetActive(false);

            BgTileObject bgTileObject = _bgObject as BgTileObject;
            bgTileObject.compBgTileObject.ClearAllPathNodes();

            CreateWreckage();

            // The explosion plays only in explosion modes and when the product table names an
            // effect.
            if (true == _makeExplosionEffect && false == string.IsNullOrEmpty(_bgObject.bgProductTable.explosionEffect))
            {
                JEffect.instance.Play(_bgObject.bgProductTable.explosionEffect, _compBgObject.centerPoint, Quaternion.identity, Vector3.one);
            }

            if (true == Settings.instance.sound)
            {
                AudioController.Play("BgExplosion");
            }

            Main.instance.quarterMapSubController.ShakeCamera(true, WrapMode.Once);

            _compBgObject.enabled = false;
            _targetIndicator = null;
        }

        /// <summary>
        /// Does nothing when the resource table has no wreckage type. Otherwise it loads the prefab
        /// registered under that type.
        /// </summary>
        public void CreateWreckage()
        {
            if (!string.IsNullOrEmpty(_bgObject.bgResourceTable.wreckageType))
            {
                CreateWreckage(ResourceManager.instance.LoadResource<GameObject>(BgTable.instance.bgWreckageResourceTables[_bgObject.bgResourceTable.wreckageType].resourcePrefabFullPath));
            }
        }

        /// <summary>
        /// The first call plays "Hit_Target" and keeps the object. Later calls only restart its
        /// animation once the previous play has finished.
        /// </summary>
        public void OnSetTarget()
        {
            if (true == _makeTargetIndicator)
            {
                if (null == _targetIndicator)
                {
                    _targetIndicator = JEffect.instance.Play("Hit_Target", _compBgObject.centerPoint, Quaternion.identity, Vector3.one);    
                }
                else
                {
                    if(false == _targetIndicator.GetComponent<Animation>().isPlaying)
                    {
                        _targetIndicator.GetComponent<Animation>().Stop();
                        _targetIndicator.GetComponent<Animation>().Play();
                        _targetIndicator.SetActive(true);
                    }
                }
            }
        }

        public void ShowResource()
        {
            if (null != _bgObject.compBgObject)
            {
                _bgObject.compBgObject.resourceGo.SetActive(true);

                // A researchable component is treated as a CompBgLaboratory so that its animation
                // is refreshed.
                if (_bgObject.compBgObject is Bg.Interface.ICompBgResearchable)
                {
                    (_bgObject.compBgObject as CompBgLaboratory).RefreshAnimation();
                }
            }
        }

        public void RemoveWreckage()
        {
            if (null != wreckageGo)
            {
                GameObject.Destroy(wreckageGo);
            }
        }

        public void ShowDamagedBgObject()
        {
            if (null != _hpBar)
            {
                _hpBar.Show();
            }
        }

        /// <summary>
        /// Reuses an existing wreckage object rather than instantiating another one. It re-parents
        /// and repositions the object on every call.
        /// </summary>
        public GameObject CreateWreckage(Object wreckagePrefab)
        {
            if (null == wreckageGo)
            {
                wreckageGo = Object.Instantiate(wreckagePrefab) as GameObject;
                wreckageGo.name = WreckageName;
            }
            else
            {
                wreckageGo.SetActive(true);
            }

            wreckageGo.transform.parent = _bgObject.compBgObject.transform;
            wreckageGo.transform.position = _bgObject.compBgObject.transform.position;

            return wreckageGo;
        }

        /// <summary>
        /// Ties go to the x axis. Positive x gives "FromWest", and positive z gives "FromSouth".
        /// </summary>
        public string GetDirectionString(Vector3 direction)
        {
            float absX = Mathf.Abs(direction.x);
            float absZ = Mathf.Abs(direction.z);

            if (absX >= absZ)
            {
                if (direction.x > 0)
                {
                    return "FromWest";
                }
                else
                {
                    return "FromEast";
                }
            }
            else
            {
                if (direction.z > 0)
                {
                    return "FromSouth";
                }
                else
                {
                    return "FromNorth";
                }
            }
        }
    }
}
