/*
 * Shows one entry in the edit HUD's list of placeable objects: a thumbnail, a level, a count label
 * and a background chosen by category. Init links the entry to the edit HUD and the BgObject and
 * builds the visuals. Setting count later updates the label. A click hands the entry back to the
 * edit HUD, which Init looked up.
 */
using UnityEngine;
using Player.Bg;
using RenriVo.Controller;
using RenriVo.GUI.Hud;

namespace RenriVo.GUI.Components
{
    public class BgListComponent : MonoBehaviour
    {
        #region Variables (Public)

        public UILabel levelLabel = null;
        public UILabel countLabel = null;

        public GameObject bgNormalBackgroundGo = null;
        public GameObject bgDefenseBackgroundGo = null;
        public GameObject bgResourceBackgroundGo = null;
        public GameObject bgWallBackgroundGo = null;

        #endregion
        #region Variables (Private)

        BgObject _bgObject = null;
        EditHud _editHud = null;
        /// <summary>
        /// Starts at 1, so a fresh entry shows "x 1" until count is assigned.
        /// </summary>
        int _count = 1;

        #endregion
        #region Property

        public BgObject bgObject
        {
            get { return _bgObject; }
            private set { _bgObject = value; }
        }

        /// <summary>
        /// Assigning the count also rewrites the label, so the label always matches the stored
        /// value.
        /// </summary>
        public int count
        {
            get { return _count; }
            set
            {
                _count = value;
                countLabel.text = "x " + _count;
            }
        }

        #endregion
        #region Events (Delegates)
        #region Event Handler (Public)

        /// <summary>
        /// Returns false, without storing the object or building anything, when the edit HUD has no
        /// EditHud component. Otherwise it builds the entry and returns true.
        /// </summary>
        public bool Init(BgObject bgObject)
        {
            _editHud = NguiController.instance.editHud.GetComponent<EditHud>();
            if (_editHud == null)
            {
                return false;
            }

            _bgObject = bgObject;
            // A level-0 table shows the thumbnail of the next upgrade table and labels itself "Lv
            // 1". Any other level uses its own thumbnail and level.
            if (bgObject.bgProductTable.level == 0)
            {
                BgData bgData = Main.instance.myPlayerDataManager.playerData.bgData;
                BgProductTable nextUpgradeBgProductTable = bgData.GetNextUpgradeBgProductTable(bgObject.bgProductTable);

                GameObject go = nextUpgradeBgProductTable.thumbnailPrefab;
                GameObject instantiateThumbnail = Instantiate(go) as GameObject;

                instantiateThumbnail.transform.parent = this.transform;
                instantiateThumbnail.transform.localScale = Vector3.one;
                // The thumbnail is placed at z -2, in front of the entry's other children at z 0.
                instantiateThumbnail.transform.localPosition = new Vector3(0, 0, -2);
                levelLabel.text = "Lv " + 1;
            }
            else
            {
                GameObject go = bgObject.bgProductTable.thumbnailPrefab;
                GameObject instantiateThumbnail = Instantiate(go) as GameObject;

                instantiateThumbnail.transform.parent = this.transform;
                instantiateThumbnail.transform.localScale = Vector3.one;
                instantiateThumbnail.transform.localPosition = new Vector3(0, 0, -2);
                levelLabel.text = "Lv " + bgObject.bgProductTable.level;
            }
            countLabel.text = "x " + _count;

            // Switches on one background and renames the object to its category plus level, such
            // as DEFENSE_3. NONE shares the wall background and the WALL_ prefix.
            switch (bgObject.bgResourceTable.bgTargetCategoryType)
            {
                case BgTargetCategoryType.NORMAL:
                    {
                        bgNormalBackgroundGo.SetActive(true);
                        transform.name = string.Format("NORMAL_" + bgObject.bgProductTable.level);
                        break;
                    }
                case BgTargetCategoryType.DEFENSE:
                    {
                        bgDefenseBackgroundGo.SetActive(true);
                        transform.name = string.Format("DEFENSE_" + bgObject.bgProductTable.level);
                        break;
                    }
                case BgTargetCategoryType.RESOURCE:
                    {
                        bgResourceBackgroundGo.SetActive(true);
                        transform.name = string.Format("RESOURCE_" + bgObject.bgProductTable.level);
                        break;
                    }
                case BgTargetCategoryType.NONE:
                case BgTargetCategoryType.WALL:
                    {
                        bgWallBackgroundGo.SetActive(true);
                        transform.name = string.Format("WALL_" + bgObject.bgProductTable.level);
                        break;
                    }
            }
            return true;
        }

        #endregion
        #region Events (Native Monos)

        void OnDestroy()
        {
            _editHud = null;
        }

        #endregion

        #region Events (OnClicks)

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickBgListComponent()
        {
            // Does nothing when Init failed to find the EditHud, or after OnDestroy has cleared
            // it.
            if (_editHud != null)
            {
                _editHud.OnClickBgListComponent(this);
            }
        }

        #endregion
        #endregion
    }
}
