/*
 * Fills a battle replay result screen from a ReplayResultWindow.InitArguments value passed to
 * Init. Init starts a coroutine that stores the arguments and then draws the destroyed rate and
 * the stars. It next draws both players' details through the virtual SetResultWindow and builds a
 * centred grid of the deployed heroes and troops. Stars are only ever switched on while drawing,
 * so Close switches them all off before the next opening. The return and replay buttons hand
 * control to Main.instance.currentReplayController by calling Exit or Repeat.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Beebyte.Obfuscator;
using UnityEngine;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Popup;
using LocalizationSystem;
using Player.BattleLog;
using Player.Guild;
using Player.Hero;
using Player.Troop;
using Vector3 = UnityEngine.Vector3;

namespace RenriVo.GUI.Windows
{
    public class ReplayResultWindow : BaseWindow
    {
        public GameObject returnButton;
        public GameObject replayButton;

        public UILabel attackUserNameLabel;
        public UILabel attackUserLevelLabel;
        public UILabel attackUserGuildNameLabel;
        public UITexture attackUserGuildIcon;
        public UILabel attackUserChangedTrophy;
        public UILabel attackUserObtainedGold;
        public UILabel attackUserObtainedNectar;
        public UILabel attackUserObtainedAether;

        public UILabel defenceUserNameLabel;
        public UILabel defenceUserLevelLabel;
        public UILabel defenceUserGuildNameLabel;
        public UITexture defenceUserGuildIcon;
        public UILabel defenceUserChangedTrophy;
        public UILabel defenceUserAvailableLootGold;
        public UILabel defenceUserAvailableLootNectar;
        public UILabel defenceUserAvailableLootAether;
        
        public UILabel destroyedRateLabel;
        public UISlider destroyedRateBar;
        public GameObject[] starsGo;
        public UIGrid deployedUnitGridGo;
        public GameObject heroComponentPrefab;
        public GameObject troopComponentPrefab;

        /// <summary>
        /// Copy of the arguments from the latest Init; every drawing step reads from it, so it must
        /// be set before any of them run.
        /// </summary>
        protected ReplayResultWindow.InitArguments _initArguments;

        public ReplayResultWindow()
        {
        }

        public override void Init(object windowInitArg)
        {
            base.Init(windowInitArg);

            // Any other argument type, null included, leaves the window as it was, including
            // whatever a previous Init drew.
            if (windowInitArg is ReplayResultWindow.InitArguments == false)
                return;

            StartCoroutine(InitCoroutine(windowInitArg));
        }

        private IEnumerator InitCoroutine(object arg)
        {
            // Unboxes the struct into the field first, since SetResultWindow and
            // SetDeployedHeroTroopList read _initArguments rather than taking parameters.
            _initArguments = (InitArguments) arg;

            UpdateDestroyedRateUI(_initArguments.destroyedRate);
            UpdateStarUI(_initArguments.starCount);
            
            SetResultWindow();
            SetDeployedHeroTroopList();

            yield return new WaitForSeconds(2.0f);
        }

        public override void Close()
        {
            base.Close();

            // Switching every star off here matters because UpdateStarUI never turns stars off;
            // without it, a later result with fewer stars would still show the old ones.
            InitStarUI();
        }

        /// <summary>
        /// Virtual so subclasses can change how player details are drawn; the base draws the
        /// attacker's and defender's name, level, guild, resources and trophy change.
        /// </summary>
        protected virtual void SetResultWindow()
        {
            UpdateAttackUserInfo(_initArguments.attackUserName, _initArguments.attackUserLevel);
            UpdateAttackUserGuildInfo(_initArguments.attackUserGuildUid, _initArguments.attackUserGuildName, _initArguments.attackUserGuildSymbol);
            UpdateAttackUserResources(_initArguments.obtainedGold, _initArguments.obtainedNectar, _initArguments.obtainedAether);
            UpdateAttackUserTrophy(_initArguments.attackUserChangedTrophy);
            
            UpdateDefenceUserInfo(_initArguments.defenceUserName, _initArguments.defenceUserLevel);
            UpdateDefenceUserGuildInfo(_initArguments.defenceUserGuildUid, _initArguments.defenceUserGuildName, _initArguments.defenceUserGuildSymbol);
            UpdateDefenceUserResources(_initArguments.availableLootGold, _initArguments.availableLootNectar, _initArguments.availableLootAether);
            UpdateDefenceUserTrophy(_initArguments.defenceUserChangedTrophy);
        }


        public void UpdateAttackUserInfo(string nickname, int level)
        {
            attackUserNameLabel.text = nickname;
            attackUserLevelLabel.text = level.ToString();
        }

        public void UpdateAttackUserGuildInfo(long guildUid, string guildName, string guildSymbol)
        {
            // A guild uid above zero means the attacker is in a guild; zero or less shows the
            // no-guild display through SetNoGuildUserInfo instead of a name and symbol.
            if(guildUid > 0)
            {
                attackUserGuildNameLabel.text = guildName;
                
                Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(attackUserGuildIcon, guildSymbol);
            }
            else
            {
                Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(attackUserGuildIcon, attackUserGuildNameLabel);
            }
        }

        public void UpdateAttackUserResources(int gold, int nectar, int aether)
        {
            attackUserObtainedGold.text = gold.ToString();
            attackUserObtainedNectar.text = nectar.ToString();
            attackUserObtainedAether.text = aether.ToString();
        }

        public void UpdateAttackUserTrophy(int trophy)
        {
            // The trophy label may be left unassigned in the scene, in which case the value is
            // skipped.
            if(attackUserChangedTrophy != null)
            {
                attackUserChangedTrophy.text = trophy.ToString();
            }
        }


        public void UpdateDefenceUserInfo(string nickname, int level)
        {
            defenceUserNameLabel.text = nickname;
            defenceUserLevelLabel.text = level.ToString();
        }

        public void UpdateDefenceUserGuildInfo(long guildUid, string guildName, string guildSymbol)
        {
            // Same rule as for the attacker: only a positive guild uid shows a guild name and
            // symbol.
            if(guildUid > 0)
            {
                defenceUserGuildNameLabel.text = guildName;
                
                Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(defenceUserGuildIcon, guildSymbol);
            }
            else
            {
                Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(defenceUserGuildIcon, defenceUserGuildNameLabel);
            }
        }

        public void UpdateDefenceUserTrophy(int trophy)
        {
            // As with the attacker, an unassigned trophy label just skips the value.
            if(defenceUserChangedTrophy != null)
            {
                defenceUserChangedTrophy.text = trophy.ToString();
            }
        }

        /// <summary>
        /// Shows the loot the defender had available, the counterpart to what the attacker
        /// obtained.
        /// </summary>
        public void UpdateDefenceUserResources(int gold, int nectar, int aether)
        {
            defenceUserAvailableLootGold.text = gold.ToString();
            defenceUserAvailableLootNectar.text = nectar.ToString();
            defenceUserAvailableLootAether.text = aether.ToString();
        }


        private void SetDeployedHeroTroopList()
        {
            // Old entries are cleared and x is reset to 0, so the centring offset below starts
            // fresh rather than adding to the previous one.
            RenriVoUtility.DeleteChildObject(deployedUnitGridGo.gameObject, true);
            deployedUnitGridGo.transform.localPosition = new Vector3(0, deployedUnitGridGo.transform.localPosition.y, deployedUnitGridGo.transform.localPosition.z);

            // Every deployed hero gets an entry, with no limit.
            foreach(DeployedHeroInfo deployedHeroInfo in _initArguments.deployedHeroInfoList)
            {
                GameObject newObject = UnityEngine.Object.Instantiate(heroComponentPrefab) as GameObject;
                BattleLogHeroComponent component = newObject.GetComponent<BattleLogHeroComponent>();
                component.transform.parent = deployedUnitGridGo.transform;
                newObject.transform.localScale = Vector3.one;
                newObject.transform.localPosition = Vector3.zero;

                component.Init(deployedHeroInfo.heroProductTableID);
            }

            foreach(KeyValuePair<TroopType, DeployedTroopInfo> pair in _initArguments.deployedTroopObjectsCountByTroopType)
            {
                // Heroes count toward the cap of eight entries: with 3 heroes and 10 troop types
                // only 5 troops appear, and with 8 or more heroes none do.
                if(deployedUnitGridGo.transform.childCount >= 8)
                    break;

                GameObject newObject = UnityEngine.Object.Instantiate(troopComponentPrefab) as GameObject;
                BattleLogTroopComponent component = newObject.GetComponent<BattleLogTroopComponent>();
                component.transform.parent = deployedUnitGridGo.transform;
                component.transform.localScale = Vector3.one;
                component.transform.localPosition = Vector3.zero;

                component.Init(pair.Value.troopType, pair.Value.deployedCount, pair.Value.level);
            }

            // Asks the grid to lay its entries out again.
            deployedUnitGridGo.repositionNow = true;

            // Shifts the grid left by half its span so the entries sit centred. With cellWidth
            // 100, five entries and x scale 1, the offset is 50 * 4 * 1 = 200, moving x from 0 to
            // -200; a single entry gives an offset of 0.
            float centerOffset = (deployedUnitGridGo.cellWidth * 0.5f) * (deployedUnitGridGo.transform.childCount - 1) * deployedUnitGridGo.transform.localScale.x;
            deployedUnitGridGo.transform.localPosition = new Vector3(deployedUnitGridGo.transform.localPosition.x - centerOffset, deployedUnitGridGo.transform.localPosition.y, deployedUnitGridGo.transform.localPosition.z);
        }


        public void UpdateDestroyedRateUI(int destroyedRate)
        {
            // destroyedRate is a percentage: 75 gives a bar value of 0.75 and the text "75%";
            // dividing by 100.0f keeps the result fractional.
            destroyedRateBar.sliderValue = destroyedRate / 100.0f;
            destroyedRateLabel.text = destroyedRate.ToString() + "%";
        }

        public void UpdateStarUI(int gainedStarCount)
        {
            // Without a star array, star drawing is skipped entirely.
            if(starsGo == null)
                return;

            // Switches on the first gainedStarCount stars in array order and leaves the rest as
            // they are.
            for(int i = 0; i < gainedStarCount; ++i)
            {
                if(starsGo[i].activeSelf == false)
                {
                    starsGo[i].SetActive(true);
                }  
            }
        }

        /// <summary>
        /// Switches every star off; Close calls this so each opening starts with no stars showing.
        /// </summary>
        protected void InitStarUI()
        {
            if(starsGo == null)
                return;

            for(int i = 0; i < starsGo.Length; ++i)
            {
                starsGo[i].SetActive(false);
            }
        }


        [SkipRename]
        private void OnClickReturnHomeButton()
        {
           // Leaves the replay through the current replay controller.
           Main.instance.currentReplayController.Exit();
        }


        [SkipRename]
        private void OnClickReplayButton()
        {
            // Restarts the replay through the current replay controller.
            Main.instance.currentReplayController.Repeat();
        }


        // Init Params
        public struct InitArguments
        {
            public bool alreadyWin;
            public bool isAttackUserMe;

            public string attackUserName;
            /// <summary>
            /// Above zero means the attacker belongs to a guild; this decides between the guild
            /// display and the no-guild display.
            /// </summary>
            public long attackUserGuildUid;
            public string attackUserGuildName;
            public string attackUserGuildSymbol;
            public int attackUserLevel;
            /// <summary>
            /// Resources the attacker obtained, shown in the attack resource labels.
            /// </summary>
            public int obtainedGold;
            public int obtainedNectar;
            public int obtainedAether;
            public int attackUserChangedTrophy;

            public string defenceUserName;
            /// <summary>
            /// Above zero means the defender belongs to a guild.
            /// </summary>
            public long defenceUserGuildUid;
            public string defenceUserGuildName;
            public string defenceUserGuildSymbol;
            public int defenceUserLevel;
            /// <summary>
            /// Loot the defender had available, shown in the defence resource labels.
            /// </summary>
            public int availableLootGold;
            public int availableLootNectar;
            public int availableLootAether;
            public int defenceUserChangedTrophy;

            /// <summary>
            /// Destruction as a whole percentage, divided by 100 for the bar.
            /// </summary>
            public int destroyedRate;
            /// <summary>
            /// Number of stars to switch on, counted from the first.
            /// </summary>
            public int starCount;
            /// <summary>
            /// Deployed troops, one entry per troop type with its count and level; only as many as
            /// fit under the eight-entry cap are shown.
            /// </summary>
            public Dictionary<TroopType, DeployedTroopInfo> deployedTroopObjectsCountByTroopType;
            /// <summary>
            /// Deployed heroes, each shown from its product table id and always placed before the
            /// troops.
            /// </summary>
            public List<DeployedHeroInfo> deployedHeroInfoList;
        }
    }
}
