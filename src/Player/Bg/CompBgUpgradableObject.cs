/*
 * Manages the visuals of upgrading a building: a fence model while a timed upgrade runs, the
 * upgrade progress bar, completion effects and sounds, and an upgradable sign. The sign rule spans
 * every building of the same type: RefreshBgUpgradableSign hides the sign on all of them, then
 * lets only the lowest-level one decide through CheckBgUpgradableSign whether to show it. Upgrade,
 * CancelUpgrade and FinishUpgradeNow each end with a refresh, so the sign moves when levels
 * change. The fence and the sign carry fixed child names, which the constructor uses to find and
 * clear leftovers.
 */
namespace Player.Bg
{
    using RenriVo.GUI;
    using Player.Common.Interface;
    using Player.Bg.Interface;

    using UnityEngine;
    using RenriVo.Base;
    using RenriVo.Manager;

    using J = RenriVo.AssistantSystem.J;
	using RenriVo.Controller;



    public class CompBgUpgradableObject : ICompBgUpgradable
    {
        /// <summary>
        /// These child names are used both when the sign and fence are created and when the
        /// constructor looks them up, so both sides must keep the same names.
        /// </summary>
        const string UpgradableSignName = "bgUpgradableSign";
        const string upgradeFenceName = "bgUpgradeFence";


        BgObject _bgObject;
        IBgUpgradable _bgUpgradable;

        /// <summary>
        /// Null while no fence exists; CreateUpgradeFenceGo reuses an existing fence and
        /// DestroyUpgradeFenceGo clears the reference.
        /// </summary>
        public GameObject upgradeFenceGo { get; private set; }
        /// <summary>
        /// Created on first show and afterwards only toggled active, never destroyed by this class.
        /// </summary>
        protected GameObject _bgUpgradableSign;


        public CompBgUpgradableObject( BgObject bgObject )
        {
            _bgObject = bgObject;
            _bgUpgradable = bgObject as IBgUpgradable;


            // Removes a sign or fence left on the same building by an earlier component so that a
            // new one isn't stacked on top. The lookup matches direct children by name.
            var _bgUpgradableSignTransform = _bgObject.compBgObject.transform.FindChild( UpgradableSignName );
            if (_bgUpgradableSignTransform != null)
            {
                Object.Destroy(_bgUpgradableSignTransform.gameObject);
            }
         
            if (_bgObject.bgGo != null)
            {
                var fence = _bgObject.bgGo.transform.FindChild( upgradeFenceName );
                if (fence != null)
                {
                    Object.Destroy(fence.gameObject);
                }
            }

            // A building that is loaded mid-upgrade gets its fence, bar and sign set up
            // immediately.
            if (_bgUpgradable.isBeingUpgraded)
            {
                Upgrade();
            }
        }


        public void Upgrade()
        {
            // Upgrades with an upgradeTime of 0, and buildings with no next level, get no fence.
            if (_bgUpgradable.nextLevelBgProductTable != null && _bgUpgradable.nextLevelBgProductTable.upgradeTime > 0)
            {
                CreateUpgradeFenceGo();
            }

            UIProgressInfo hpbar = NguiController.instance.CreateUIProgressBar(UIProgressInfo.ProgressType.UPGRADE, _bgObject, string.Empty);
            // The bar is hidden only when the building is IDestructible and its progressHP is not
            // exactly 1.
            if (hpbar != null && _bgObject is IDestructible && (_bgObject as IDestructible).progressHP != 1f)
            {
                hpbar.Hide(true);
            }

            RefreshBgUpgradableSign();
        }

        public void CancelUpgrade()
        {
            DestroyUpgradeFenceGo();

            NguiController.instance.RemoveProgressBar(UIProgressInfo.ProgressType.UPGRADE, _bgObject.id);
            RefreshBgUpgradableSign();
        }

        public void FinishUpgradeNow()
        {
            DestroyUpgradeFenceGo();

            NguiController.instance.RemoveProgressBar(UIProgressInfo.ProgressType.UPGRADE, _bgObject.id);

            RefreshBgUpgradableSign();

            // Storages and resource buildings redraw their fill state for the new level.
            // compBgObject must be the matching component type, since the cast result is used
            // directly.
            if (_bgObject is BgStorage)
            {
                (_bgObject.compBgObject as CompBgStorage).UpdateStorageState();
            }
            else if (_bgObject is BgResource)
            {
                (_bgObject.compBgObject as CompBgResource).UpdateResourceState();
            }

            // Completion effects and sounds play only in build, guild and guild fort modes, and
            // the town hall uses its own level-up sound.
            if (RenriVo.Controller.Main.instance.gameMode == Main.GameModeType.BUILD || RenriVo.Controller.Main.instance.gameMode == Main.GameModeType.GUILD || RenriVo.Controller.Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
            {
                J.JEffect.instance.Play("Bg_Spawn", _bgObject.compBgObject.centerPoint, Quaternion.identity, Vector3.one);
                J.JEffect.instance.Play("Bg_SpawnLight", _bgObject.compBgObject.centerPoint, Quaternion.identity, Vector3.one);
                J.JEffect.instance.Play("Bg_DropRing", _bgObject.compBgObject.centerPoint + RenriVo.Controller.SubController.QuarterMapSubController.QUATER_CAMERA_POS, Quaternion.identity, Vector3.one);

                if (_bgObject.bgType == BgType.TOWNHALL)
                {
                    if (Settings.instance.sound)
                    {
                        AudioController.Play("TownhallLevelUp");
                    }
                }
                else
                {
                    if (Settings.instance.sound)
                    {
                        AudioController.Play("BgUpgrade");
                    }
                }
            }
        }



        public void CreateUpgradeFenceGo()
        {
            if (_bgObject.compBgObject != null)
            {
                if (upgradeFenceGo == null)
                {
                    // The fence prefab is chosen by tile size 1 to 4; any other size creates no
                    // fence and leaves upgradeFenceGo null. The fence is parented to bgGo, which
                    // is where the constructor looks for leftover fences.
                    switch (_bgObject.bgResourceTable.tileSize)
                    {
                        case 1:
                            upgradeFenceGo = Object.Instantiate(ResourceManager.instance.bgUpgradeFence1x1Prefab, _bgObject.position, Quaternion.identity) as GameObject;
                            upgradeFenceGo.transform.parent = _bgObject.bgGo.transform;
                            upgradeFenceGo.name = upgradeFenceName;

                            break;
                        case 2:
                            upgradeFenceGo = Object.Instantiate(ResourceManager.instance.bgUpgradeFence2x2Prefab, _bgObject.position, Quaternion.identity) as GameObject;
                            upgradeFenceGo.transform.parent = _bgObject.bgGo.transform;
                            upgradeFenceGo.name = upgradeFenceName;
                            break;
                        case 3:
                            upgradeFenceGo = Object.Instantiate(ResourceManager.instance.bgUpgradeFence3x3Prefab, _bgObject.position, Quaternion.identity) as GameObject;
                            upgradeFenceGo.transform.parent = _bgObject.bgGo.transform;
                            upgradeFenceGo.name = upgradeFenceName;
                            break;

                        case 4:
                            upgradeFenceGo = Object.Instantiate(ResourceManager.instance.bgUpgradeFence4x4Prefab, _bgObject.position, Quaternion.identity) as GameObject;
                            upgradeFenceGo.transform.parent = _bgObject.bgGo.transform;
                            upgradeFenceGo.name = upgradeFenceName;
                            break;
                    }
                }
                else if (upgradeFenceGo.activeSelf == false)
                {
                    upgradeFenceGo.SetActive(true);
                }
            }

        }

        public void DestroyUpgradeFenceGo()
        {
            if (upgradeFenceGo != null)
            {
                Object.Destroy(upgradeFenceGo);
                upgradeFenceGo = null;
            }
        }





        private void ShowBgUpgradableSign()
        {
            if (_bgUpgradableSign == null)
            {
                // The sign sits at the building's local origin, pushed back along z by the tile
                // size; for example, tileSize 3 gives a local position of (0, 0, -3).
                float pivotHeight = _bgObject.bgResourceTable.tileSize;
                _bgUpgradableSign = Object.Instantiate(ResourceManager.instance.bgUpgradableSignPrefab, Vector3.zero, Quaternion.identity) as GameObject;
                _bgUpgradableSign.name = UpgradableSignName;
                _bgUpgradableSign.transform.parent = _bgObject.compBgObject.transform;
                _bgUpgradableSign.transform.localPosition = new Vector3(0f, 0f, -pivotHeight);
            }
            else
            {
                _bgUpgradableSign.SetActive(true);
            }
        }

        public void HideBgUpgradableSign()
        {
            if (_bgUpgradableSign != null)
            {
                _bgUpgradableSign.SetActive(false);
            }
        }


        public bool IsShowBgUpgradableSign()
        {
            // Signs are allowed only once isCreateAll is set, only in build, guild and guild fort
            // modes, and never for walls, water, the four bomb types or campfires.
            if (_bgObject.bgData.isCreateAll == false)
            {
                return false;
            }

            if (RenriVo.Controller.Main.instance.gameMode != Main.GameModeType.BUILD && RenriVo.Controller.Main.instance.gameMode != Main.GameModeType.GUILD && RenriVo.Controller.Main.instance.gameMode != Main.GameModeType.GUILD_FORT )
            {
                return false;
            }

            if (_bgObject.bgType == BgType.WALL || _bgObject.bgType == BgType.WATER || _bgObject.bgType == BgType.AIRBIGBOMB || _bgObject.bgType == BgType.AIRBOMB || _bgObject.bgType == BgType.BIGBOMB || _bgObject.bgType == BgType.BOMB || _bgObject.bgType == BgType.CAMPFIRE)
            {
                return false;
            }

            return true;
        }


        public void RefreshBgUpgradableSign()
        {
            if (IsShowBgUpgradableSign() == false)
            {
                return;
            }

            // The sign is hidden on every object of this type first, so after this call only the
            // lowest-level one can be showing it. All of their components must implement
            // ICompBgUpgradable, because each cast result is called directly.
            var bgObjects = _bgObject.bgData.GetBgObjectsByBgType(_bgObject.bgType);

            foreach (var obj in bgObjects)
            {
                if (obj != null && obj.compBgObject != null)
                {
                    (obj.compBgObject as ICompBgUpgradable).HideBgUpgradableSign();
                }
            }

            var lowestLevel = _bgObject.bgData.GetBgObjectsLowestLevelByBgType(_bgObject.bgType);

            if (lowestLevel != null && lowestLevel.compBgObject != null)
            {
                (lowestLevel.compBgObject as ICompBgUpgradable).CheckBgUpgradableSign();
            }
        }


        public void CheckBgUpgradableSign()
        {
            // When signs aren't allowed, the sign is left in whatever state it already has rather
            // than being hidden.
            if (IsShowBgUpgradableSign() == false)
            {
                return;
            }

            //업그레이드 중이거나 잠금상태일때는 보이지 않는다
            if (_bgUpgradable.isBeingUpgraded || _bgObject.bgProductTable.level < 1)
            {
                HideBgUpgradableSign();
            }
            else
            {
                BgProductTable nextLevelBgProductTable = _bgUpgradable.nextLevelBgProductTable;
                if (nextLevelBgProductTable != null)
                {
                    ShowBgUpgradableSign(); //자원이 부족해도 사인은 보이게한다
                }
                else
                {
                    HideBgUpgradableSign(); //다음레벨정보가 없으면 MAX레벨이므로 업그레이드사인을 보여주지 않는다
                }
            }
        }

    }
}
