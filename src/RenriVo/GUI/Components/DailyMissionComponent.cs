/*
 * Builds and updates one daily mission row. CreateDailyMissionComponent instantiates the row
 * prefab under a parent, names it by mission state and sort order, and calls Init. Init fills the
 * title, description, count and progress bar, then sets which state widgets show, loads the
 * mission icon and rebuilds the reward list. The receive button passes this row to the open
 * DailyMissionWindow's receive handler.
 */
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;
using RenriVo.Manager;
using Player.DailyMission;
using UnityEngine;

namespace RenriVo.GUI.Components
{
    public class DailyMissionComponent : MonoBehaviour
    {
        /// <summary>
        /// Instantiated once per reward; a copy without a DailyMissionRewardComponent is destroyed
        /// instead of shown.
        /// </summary>
        public GameObject rewardComponentPrefab;
        public GameObject receiveButtonGo;
        public GameObject progressStepGo;
        public GameObject completeStepGo;
        public GameObject doneStepGo;
        public UILabel titleLabel;
        public UILabel descLabel;
        public UILabel processCountLabel;
        public UITexture missionTexture;
        public UISlider progressSlider;
        public UIGrid rewardGrid;

        /// <summary>
        /// Mission shown by this row; null after Init(null), and SetComponentState must not be
        /// called in that state.
        /// </summary>
        public DailyMissionItem dailyMissionItem { get; private set; }
        /// <summary>
        /// Reset to 0 on every Init with a mission; this component sets it nowhere else.
        /// </summary>
        public int expStoneGrade { get; private set; }

        public static DailyMissionComponent CreateDailyMissionComponent(DailyMissionItem item, GameObject prefabDmc,
            Transform trDmcParent)
        {
            var goDmcInst = Instantiate(prefabDmc);
            
            // The name is a state prefix, then sortOrder padded to three digits, so names compare
            // by state first and order second: e.g. an unclaimed complete mission with order 7
            // gets 0_007_dmCom, which compares before 0_012_dmCom and before any 1_ name. A
            // rewarded but incomplete item matches no branch and keeps the empty name.
            var dmcGoName = string.Empty;
            int sortOrder = 0;
            var dmItemTbl = DailyMissionTable.instance.dailyMissionInfoTable[item.id];
            // A null table entry leaves sortOrder at 0.
            if (dmItemTbl != null)
            {
                sortOrder = dmItemTbl.sortOrder;
            }
            
            //미션보상을 못받은 상황에서, 퀘스트 완료
            if (item.isComplete && !item.isRewarded)
            {
                dmcGoName = string.Format("0_{0:D3}_dmCom", sortOrder);
            }
            //미션 보상받기 전 퀘스트 진행 중
            else if (!item.isComplete && !item.isRewarded)
            {
                dmcGoName = string.Format("1_{0:D3}_dmCom", sortOrder);
            }
            //미션을 완료하고, 보상을 받았으면 
            else if (item.isComplete && item.isRewarded)
            {
                dmcGoName = string.Format("2_{0:D3}_dmCom", sortOrder);
            }
            
            goDmcInst.gameObject.name = dmcGoName;
            // Setting parent keeps the world transform, so local position and scale are reset to
            // put the row at the parent's origin at unit scale.
            goDmcInst.transform.parent = trDmcParent;
            goDmcInst.transform.localPosition = Vector3.zero;
            goDmcInst.transform.localScale = Vector3.one;
            
            var dmcComponent = goDmcInst.GetComponent<DailyMissionComponent>();
            if (dmcComponent == null)
            {
                dmcComponent = goDmcInst.AddComponent<DailyMissionComponent>();
            }

            dmcComponent.Init(item);

            return dmcComponent;
        }

        public void Init(DailyMissionItem dailyMissionItem)
        {
            // A null mission clears the reference and returns before any UI is touched.
            if (dailyMissionItem == null)
            {
                this.dailyMissionItem = null;
                return;
            }

            expStoneGrade = 0;
            this.dailyMissionItem = dailyMissionItem;
            titleLabel.text = dailyMissionItem.title;
            // desc is a template whose {0} receives maxCount.
            descLabel.text = string.Format(dailyMissionItem.desc, dailyMissionItem.maxCount);
            processCountLabel.text = string.Format("{0}/{1}", dailyMissionItem.count, dailyMissionItem.maxCount);
            // Casting before dividing keeps the fraction, e.g. 3 of 5 gives 0.6 where integer
            // division would give 0.
            progressSlider.sliderValue = (float) dailyMissionItem.count / dailyMissionItem.maxCount;
            SetComponentState();
            SetMissionInfo(dailyMissionItem);
            SetRewardInfo(dailyMissionItem);
        }

        public void SetComponentState()
        {
            // Three display states from two flags: not complete shows only the progress step,
            // whatever isRewarded is; complete but unrewarded shows the complete step and the
            // receive button; complete and rewarded shows the complete and done steps without the
            // button.
            if (!dailyMissionItem.isComplete)
            {
                progressStepGo.SetActive(true);
                completeStepGo.SetActive(false);
                receiveButtonGo.SetActive(false);
                doneStepGo.SetActive(false);
                return;
            }

            if (dailyMissionItem.isComplete && !dailyMissionItem.isRewarded)
            {
                progressStepGo.SetActive(false);
                completeStepGo.SetActive(true);
                receiveButtonGo.SetActive(true);
                doneStepGo.SetActive(false);
                return;
            }

            if (dailyMissionItem.isComplete && dailyMissionItem.isRewarded)
            {
                progressStepGo.SetActive(false);
                completeStepGo.SetActive(true);
                receiveButtonGo.SetActive(false);
                doneStepGo.SetActive(true);
            }
        }

        void SetMissionInfo(DailyMissionItem dmsnItem)
        {
            // Starts from the default icon path, which mission types without a case keep.
            var textPath = "Icon/HeroNoItem";
            switch (dmsnItem.dailyMissionType)
            {
                case DailyMissionType.BATTLE:
                    textPath = "GUIImages/DailyMissionImage/daily_battle";
                    break;
                case DailyMissionType.TROOPDONATION:
                    textPath = "GUIImages/DailyMissionImage/daily_donation";
                    break;
                case DailyMissionType.PLAYHELLGATE:
                    textPath = "GUIImages/DailyMissionImage/daily_dungeon";
                    break;
                case DailyMissionType.ENHANCEHERO:
                    textPath = "GUIImages/DailyMissionImage/daily_hero";
                    break;
                case DailyMissionType.SUMMONHERO:
                    textPath = "GUIImages/DailyMissionImage/daily_summon";
                    break;
                case DailyMissionType.REBUILDTROJAN:
                    textPath = "GUIImages/DailyMissionImage/daily_troy";
                    break;
                case DailyMissionType.VICTORY:
                    textPath = "GUIImages/DailyMissionImage/daily_trophy";
                    break;
                case DailyMissionType.USECLOUDALTAR:
                    textPath = "GUIImages/DailyMissionImage/daily_godalter";
                    break;
                case DailyMissionType.PLUNDER_AETHER:
                    textPath = "GUIImages/DailyMissionImage/daily_aether";
                    break;
                case DailyMissionType.PLUNDER_GOLD:
                    textPath = "GUIImages/DailyMissionImage/daily_gold";
                    break;
                case DailyMissionType.DESTROY_GOLDSTORAGE:
                    textPath = "GUIImages/DailyMissionImage/daily_goldstorage";
                    break;
                case DailyMissionType.DESTROY_GOLDMINE:
                    textPath = "GUIImages/DailyMissionImage/daily_goldmine";
                    break;
                case DailyMissionType.PLUNDER_NECTAR:
                    textPath = "GUIImages/DailyMissionImage/daily_nectar";
                    break;
                case DailyMissionType.DESTROY_NECTARSTORAGE:
                    textPath = "GUIImages/DailyMissionImage/daily_foodstorage";
                    break;
                case DailyMissionType.DESTROY_FARM:
                    textPath = "GUIImages/DailyMissionImage/daily_farm";
                    break;
                case DailyMissionType.DESTROY_ARCHERTOWER:
                    textPath = "GUIImages/DailyMissionImage/daily_bow";
                    break;
                case DailyMissionType.DESTROY_AIRDEFENSE:
                    textPath = "GUIImages/DailyMissionImage/daily_airdefense";
                    break;
                case DailyMissionType.DESTROY_CANNON:
                    textPath = "GUIImages/DailyMissionImage/daily_cannon";
                    break;
                case DailyMissionType.DESTROY_MORTAR:
                    textPath = "GUIImages/DailyMissionImage/daily_mortar";
                    break;
                case DailyMissionType.DESTROY_WIZARDHAND:
                    textPath = "GUIImages/DailyMissionImage/daily_wizardhand";
                    break;
                case DailyMissionType.DESTROY_TESLA:
                    textPath = "GUIImages/DailyMissionImage/daily_tesla";
                    break;
                case DailyMissionType.KILLENEMYHERO:
                    textPath = "GUIImages/DailyMissionImage/daily_killhero";
                    break;
            }

            var mTexture = ResourceManager.instance.LoadResource<Texture2D>(textPath);
            // A failed load falls back to the same default icon.
            if (mTexture != null)
            {
                missionTexture.mainTexture = mTexture;
            }
            else
            {
                missionTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/HeroNoItem");
            }
        }

        void SetRewardInfo(DailyMissionItem item)
        {
            // Existing reward children are removed first so repeated Init calls don't stack
            // rewards; the grid is repositioned once after all new rewards are parented.
            RenriVoUtility.DeleteChildObject(rewardGrid.gameObject, false);

            foreach (var reward in item.dailyMissionRewardList)
            {
                var newRewardObject = Instantiate(rewardComponentPrefab) as GameObject;
                newRewardObject.transform.parent = rewardGrid.transform;
                newRewardObject.transform.localScale = Vector3.one;
                newRewardObject.transform.localPosition = Vector3.zero;
                var rewardComponent = newRewardObject.GetComponent<DailyMissionRewardComponent>();
                if (rewardComponent != null)
                {
                    rewardComponent.Init(reward);
                }
                else
                {
                    Destroy(newRewardObject);
                }
                
            }
            rewardGrid.Reposition();
        }

        [Beebyte.Obfuscator.SkipRename]
        void OnClickReceiveButton()
        {
            // Does nothing if the daily mission window isn't open; otherwise the window receives
            // this row and, through it, dailyMissionItem.
            var dailyMissionWindow = WindowManager.instance.GetWindow<DailyMissionWindow>();
            if (dailyMissionWindow != null)
            {
                dailyMissionWindow.OnClickReceiveRewardButton(this);
            }
        }
    }
}
