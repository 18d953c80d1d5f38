/*
 * Keeps a progress bar over one target object up to date every frame. Init stores the bar's type
 * and the target data, sets the icon, and runs one progress update and one position update right
 * away; LateUpdate then repeats both while the GameObject is active. UpdateProgress picks its
 * source from the type by casting the background object (or, for cool time, the hero) to the
 * interface or class that carries that progress. When the object doesn't match, the bar falls back
 * to 0 with an empty time label. UpdatePosition follows the background object first, then the
 * troop, then the hero.
 */
using UnityEngine;
using Player.Bg;
using Player.Bg.Interface;
using Player.Common.Interface;
using Player.Hero;
using Player.Troop;

namespace RenriVo.GUI
{
    /// <summary>
    /// A progress bar that NguiController puts over a building, troop or hero: every frame it
    /// follows its object on screen and shows the progress of its type (hp, upgrade, training,
    /// research, ...) on the slider, with the remaining time where the type has one.
    /// </summary>
    public class UIProgressInfo : MonoBehaviour
    {
        /// <summary>
        /// NONE, and any type without a case in UpdateProgress, leaves the slider at 0 and the time
        /// label empty.
        /// </summary>
        public enum ProgressType
        {
            NONE,
            HP,
            DESTROY,
            UPGRADE,
            REPAIR,
            REBUILD,
            REMOVE,
            TRAIN,
            RESEARCH_TROOP,
            RESEARCH_MULTISEARCH,
            DURATION,
            GEMSTATUE,
            COOLTIME,
        }

        /// <summary>
        /// The object the bar belongs to; one of the three is set.
        /// </summary>
        public class progressInfoData
        {
            /// <summary>
            /// UpdatePosition tries these in the order bgObject, troopObject, baseHeroObject, so a
            /// set bgObject with a compBgObject wins over the other two.
            /// </summary>
            public BaseHeroObject baseHeroObject;
            public BgObject bgObject;
            public TroopObject troopObject;
            public string imageName;
        }

        public UISlider progressSlider;
        public UILabel timeLabel;
        public UISprite iconSprite;

        /// <summary>
        /// Added to the world point before it goes to NguiController, so by default the bar sits 2
        /// units higher; e.g. a centre point at (3,0,5) places the bar for (3,2,5).
        /// </summary>
        public Vector3 offset = new Vector3(0.0f, 2.0f, 0.0f);

        /// <summary>
        /// Set only by Init; before Init, _data is null, so both updates in LateUpdate return at
        /// once and the bar keeps its prefab state.
        /// </summary>
        private ProgressType _progressType = ProgressType.NONE;
        private progressInfoData _data;

        public void Init(ProgressType type, progressInfoData data)
        {
            _progressType = type;
            _data = data;

            ChangeImage(data.imageName);
            // Running both updates here, rather than waiting for the first LateUpdate, shows the
            // right value and position on the first frame.
            UpdateProgress();
            UpdatePosition();
        }

        /// <summary>
        /// Shows the named sprite beside the bar, or no sprite for an empty name.
        /// </summary>
        public void ChangeImage(string imageName)
        {
            // A bar prefab without an icon sprite skips the image entirely.
            if (iconSprite == null)
            {
                return;
            }

            // Null and empty names both hide the icon; the hidden sprite keeps its previous sprite
            // name.
            iconSprite.gameObject.SetActive(!string.IsNullOrEmpty(imageName));
            if (!string.IsNullOrEmpty(imageName))
            {
                iconSprite.spriteName = imageName;
            }
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        /// <summary>
        /// The bar is deactivated at once either way.
        /// </summary>
        public void Hide(bool immediately)
        {
            // Deactivating also stops LateUpdate, so the bar no longer tracks its object until
            // Show is called.
            gameObject.SetActive(false);
        }

        public void Remove()
        {
            // Destroying the GameObject ends LateUpdate for good; the target objects in _data are
            // not touched.
            Destroy(gameObject);
        }

        private void LateUpdate()
        {
            // Progress first, then position; both read the same _data and neither uses the other's
            // result.
            UpdateProgress();
            UpdatePosition();
        }

        private void UpdatePosition()
        {
            Vector3 worldPos;

            if (_data == null)
            {
                return;
            }
            else if (_data.bgObject != null && _data.bgObject.compBgObject != null)
            {
                // A building is followed only while its compBgObject exists, and it is followed by
                // its centerPoint rather than by its transform.
                worldPos = _data.bgObject.compBgObject.centerPoint;
            }
            else if (_data.troopObject != null)
            {
                worldPos = _data.troopObject.position;
            }
            else if (_data.baseHeroObject != null)
            {
                worldPos = _data.baseHeroObject.position;
            }
            else
            {
                // With no usable target, the bar keeps the position it last had.
                return;
            }

            // The bar's transform is handed to NguiController together with the raised world
            // point.
            NguiController.instance.TransformWorldToNGUI(transform, worldPos + offset);
        }

        private void UpdateProgress()
        {
            // Starting at 0 and null means any type whose source doesn't match falls through to an
            // empty bar and no time text.
            float progress = 0.0f;
            string remainingTime = null;

            if (_data == null)
            {
                return;
            }

            // Only HP/DESTROY and COOLTIME look beyond bgObject; every other type needs the
            // background object to be of the right kind.
            BgObject bgObject = _data.bgObject;

            switch (_progressType)
            {
                case ProgressType.HP:
                case ProgressType.DESTROY:
                    // For HP, an IDestructible background object wins over the troop and the hero;
                    // a background object that isn't destructible falls through to them.
                    if (bgObject is IDestructible)
                    {
                        progress = (bgObject as IDestructible).progressHP;
                    }
                    else if (_data.troopObject != null && _data.troopObject.maxHp > 0)
                    {
                        // The maxHp > 0 test guards this division; e.g. hp 30 of maxHp 120 gives
                        // 0.25.
                        progress = (float)_data.troopObject.hp / _data.troopObject.maxHp;
                    }
                    else if (_data.baseHeroObject != null && _data.baseHeroObject.maxHp > 0)
                    {
                        progress = (float)_data.baseHeroObject.hp / _data.baseHeroObject.maxHp;
                    }
                    break;

                case ProgressType.UPGRADE:
                    // UPGRADE through TRAIN each read the matching interface's progress and time
                    // string; an object lacking that interface leaves the defaults.
                    if (bgObject is IBgUpgradable)
                    {
                        progress = (bgObject as IBgUpgradable).progressUpgrade;
                        remainingTime = (bgObject as IBgUpgradable).remainingUpgradeTimeString;
                    }
                    break;

                case ProgressType.REPAIR:
                    if (bgObject is IBgRepairable)
                    {
                        progress = (bgObject as IBgRepairable).progressRepair;
                        remainingTime = (bgObject as IBgRepairable).remainingRepairTimeString;
                    }
                    break;

                case ProgressType.REBUILD:
                    if (bgObject is IBgRebuildable)
                    {
                        progress = (bgObject as IBgRebuildable).progressRebuild;
                        remainingTime = (bgObject as IBgRebuildable).remainingRebuildTimeString;
                    }
                    break;

                case ProgressType.REMOVE:
                    if (bgObject is IBgRemovable)
                    {
                        progress = (bgObject as IBgRemovable).progressRemove;
                        remainingTime = (bgObject as IBgRemovable).remainingRemoveTimeString;
                    }
                    break;

                case ProgressType.TRAIN:
                    if (bgObject is IBgTrainable)
                    {
                        progress = (bgObject as IBgTrainable).progressTrain;
                        remainingTime = (bgObject as IBgTrainable).remainingTrainTimeString;
                    }
                    break;

                case ProgressType.RESEARCH_TROOP:
                    // Both research types read from the same laboratory: this one from its troop
                    // research object, the next from its multi search object.
                    if (bgObject is BgLaboratory)
                    {
                        progress = (bgObject as BgLaboratory).bgResearchableTroopObject.progressResearch;
                        remainingTime = (bgObject as BgLaboratory).bgResearchableTroopObject.remainingResearchTimeString;
                    }
                    break;

                case ProgressType.RESEARCH_MULTISEARCH:
                    if (bgObject is BgLaboratory)
                    {
                        progress = (bgObject as BgLaboratory).bgResearchableMultiSearchObject.progressResearch;
                        remainingTime = (bgObject as BgLaboratory).bgResearchableMultiSearchObject.remainingResearchTimeString;
                    }
                    break;

                case ProgressType.DURATION:
                    // DURATION and GEMSTATUE set no time string, so their label is blank.
                    if (bgObject is BgCampfire)
                    {
                        progress = (bgObject as BgCampfire).progressDuration;
                    }
                    break;

                case ProgressType.GEMSTATUE:
                    if (bgObject is BgGodStatue)
                    {
                        progress = (bgObject as BgGodStatue).progressHarvest;
                    }
                    break;

                case ProgressType.COOLTIME:
                    // COOLTIME reads the hero, not the background object; any other BaseHeroObject
                    // kind leaves the bar empty.
                    if (_data.baseHeroObject is HeroObject)
                    {
                        progress = (_data.baseHeroObject as HeroObject).progressSleepTime;
                        remainingTime = (_data.baseHeroObject as HeroObject).remainingSleepTimeString;
                    }
                    break;
            }

            if (progressSlider != null)
            {
                // Clamp01 keeps the slider inside 0..1 whatever a source returns: 1.3 shows full
                // and -0.2 shows empty.
                progressSlider.sliderValue = Mathf.Clamp01(progress);
            }

            if (timeLabel != null)
            {
                // A null time string clears the label instead of leaving the previous frame's
                // text.
                timeLabel.text = remainingTime ?? string.Empty;
            }
        }
    }
}
