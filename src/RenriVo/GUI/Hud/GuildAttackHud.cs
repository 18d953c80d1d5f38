/*
 * Runs the heads-up display for a guild war attack. It lays out the hero and troop deploy buttons,
 * switches between the normal view and the attack view, and passes hero skill selection, the fever
 * countdown and the start and end battle confirmations to the shared guild attack controller. Init
 * runs from Start and again on every later re-enable: it binds the hero buttons to the
 * controller's heroObjectsInHeroTemple list, waits one frame to place the lists and the troop clip
 * area, then calls onInitFinishedHandler and takes over the back button. heroDeployButtons,
 * heroSkillButtons, skillIconSprite and heroDeadImages are indexed in step with
 * heroObjectsInHeroTemple, so each needs at least as many entries. Starting a battle runs from a
 * confirmation popup to a server attack-start request, then through its response into the
 * controller's attack mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RenriVo;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Popup;
using RenriVo.Manager;
using RenriVo.AssistantSystem.J;
using LocalizationSystem;
using Player.Boosting;
using Player.Hero;
using Player.Skill;
using Player.Troop;
using UnityEngine;
using Player.Guild;

namespace RenriVo.GUI.Hud
{
    public class GuildAttackHud : Hud
    {
        /// <summary>
        /// Signature of onInitFinishedHandler, which Init calls with no arguments once the hero and
        /// troop lists have been placed.
        /// </summary>
        public delegate void OnFinishInitialization();

        /// <summary>
        /// Atlas sprite names for a hero skill button. The pressed name is swapped in for every
        /// button state while that hero's skill is selected.
        /// </summary>
        private const string BUTTON_PRESSED_NAME = "HudIcon_Medium_Base_pressed";
        private const string BUTTON_NAME = "HudIcon_Medium_Base_normal";
        public GameObject battleDeployButtonPrefab;
        public GameObject myInfo;
        public GameObject enemyInfo;

        public GameObject speedUpButton;
        public Transform bottomRightAnchor;
        public Transform troopBarLeft;

        /// <summary>
        /// Right edge of the troop strip, measured from troopList's x. WaitForRefresh recomputes it
        /// and uses it to size the troop panel's clip range.
        /// </summary>
        private float screenRightEnd = 0;

        // for attack
        public GameObject endBattleButtonGo;

        public GameObject skillInfoGo;
        public GameObject feverEffectGo;
        public GameObject feverBoostingCouponGo;
        public UILabel feverTimeLeftLabel;

        public UILabel skillNameLabel;
        public UILabel skillDescLabel;
        public UITexture skillInfoTexture;

        public GameObject heroList;
        public UIGrid heroGrid;
        public UISprite heroButtonBackground;
        /// <summary>
        /// Slot i serves heroObjectsInHeroTemple[i]. Buttons are reused through Init rather than
        /// created, so the list must already hold one entry per temple hero.
        /// </summary>
        public List<AttackDeployButton> heroDeployButtons = new List<AttackDeployButton>();
        public List<UIImageButton> heroSkillButtons = new List<UIImageButton>();
        public List<UITexture> skillIconSprite = new List<UITexture>();

        /// <summary>
        /// Skill button of the hero last chosen in OnClickActiveSkill. The isPressedSkillButton
        /// setter restyles only this button.
        /// </summary>
        private UIImageButton _pressedSkillButton;

        private bool _isPressedSkillButton = false;

        public bool isPressedSkillButton
        {
            get { return _isPressedSkillButton; }

            set
            {
                // Until a skill has been clicked there is no button to restyle, so the value is
                // not stored and the flag keeps its old state.
                if (_pressedSkillButton == null) return;

                // Clears the selection ring on every skill button first, so at most this one
                // button shows a ring after the update.
                InitSkillEffect();

                _isPressedSkillButton = value;
                _pressedSkillButton.target.spriteName = value ? BUTTON_PRESSED_NAME : BUTTON_NAME;

                _pressedSkillButton.normalSprite = _pressedSkillButton.hoverSprite =
                    _pressedSkillButton.pressedSprite = value ? BUTTON_PRESSED_NAME : BUTTON_NAME;

                // Sizes the sprite by setting its scale to the outer rectangle of the chosen atlas
                // sprite. This keeps the button at the right pixel size when switching between the
                // normal and pressed sprites.
                var size = _pressedSkillButton.target.atlas.GetSprite(value ? BUTTON_PRESSED_NAME : BUTTON_NAME).outer;
                _pressedSkillButton.target.transform.localScale = new Vector3(size.width, size.height, 1f);

                _pressedSkillButton.transform.FindChild("SelectedRing").gameObject.SetActive(value);

                // Leaving skill mode also hides the in-world skill info of every temple hero that
                // has a component object.
                if (value == false)
                {
                    for (int heroObjectInHeroTempleIndex = 0;
                        heroObjectInHeroTempleIndex < guildAttackController.heroObjectsInHeroTemple.Count;
                        heroObjectInHeroTempleIndex++)
                    {
                        if (guildAttackController.heroObjectsInHeroTemple[heroObjectInHeroTempleIndex].compHeroObject !=
                            null)
                        {
                            guildAttackController.heroObjectsInHeroTemple[heroObjectInHeroTempleIndex].compHeroObject.HideSkillInfo();
                        }
                    }
                }
            }
        }

        // for common
        public GameObject[] heroDeadImages;

        public GameObject troopList;
        public UIGrid troopDeploybuttonsUiGrid;
        public UIPanel troopListPanel;

        public UILabel destroyedRateLabel;
        public UISlider destroyedRateBar;
        public UILabel remainTimeLabel;
        public UILabel remainTimeStateLabel;

        public UILabel remainReconTimeLabel;
        public UILabel remainReconTimeStateLabel;

        public UILabel remainReconDesc;

        public GameObject normalUIGo;
        public GameObject attackUIGo;
        public GameObject overallDamageGo;
        public GameObject everyPlayHud;

        public GameObject attackBtnGo;

        private RenriVo.Controller.MainController.GuildAttackController _guildAttackController = null;

        /// <summary>
        /// Fetched from the main controller on first use and cached. Init also reassigns it
        /// directly each time it runs.
        /// </summary>
        RenriVo.Controller.MainController.GuildAttackController guildAttackController
        {
            get
            {
                if (_guildAttackController == null)
                {
                    _guildAttackController = Controller.Main.instance.guildAttackController;
                }

                return _guildAttackController;
            }
        }

        /// <summary>
        /// Called at the end of each Init run, after the one-frame layout pass, so subscribers see
        /// the final button positions.
        /// </summary>
        public OnFinishInitialization onInitFinishedHandler = null;

        private bool _isNormalMode;
        private List<AttackDeployButton> _attackDeploybuttons = new List<AttackDeployButton>();
        private UIPanel[] _uiPanels = null;

        private bool _isStarted = false;

        /// <summary>
        /// Start comes after the first OnEnable, and _isStarted is still false at that point, so
        /// the first activation runs Init only once. Later re-enables run it through OnEnable.
        /// </summary>
        void Start()
        {
            StartCoroutine(Init());
            _isStarted = true;
        }

        /// <summary>
        /// Reruns the full initialisation whenever the HUD is shown again after its first start.
        /// </summary>
        void OnEnable()
        {
            if (_isStarted)
            {
                StartCoroutine(Init());
            }
        }

        void Awake()
        {
        }

        private bool hideHud = false;

        public bool isHeroDeployed = false;

        /// <summary>
        /// After a hero has been deployed, its deploy button is turned to a gray thumbnail on the
        /// next frame. Only the first button whose hero id matches is changed, and then the flag is
        /// cleared.
        /// </summary>
        void Update()
        {
            if (isHeroDeployed)
            {
                for (int heroObjectInHeroTempleIndex = 0;
                    heroObjectInHeroTempleIndex < guildAttackController.heroObjectsInHeroTemple.Count;
                    heroObjectInHeroTempleIndex++)
                {
                    // 현재 배치된 영웅
                    if (guildAttackController.myDeployedHero.id ==
                        heroDeployButtons[heroObjectInHeroTempleIndex].currentHeroObject.id)
                    {
                        // Builds the gray version's path from the current texture name, for
                        // example a texture named h01 loads "hero/texture/h01_Gray".
                        heroDeployButtons[heroObjectInHeroTempleIndex].heroThumb.mainTexture =
                            ResourceManager.instance.LoadResource<Texture2D>(
                                "hero/texture/" +
                                heroDeployButtons[heroObjectInHeroTempleIndex].heroThumb.mainTexture.name +
                                "_Gray");

                        // Clearing the flag makes the swap happen once per deploy. If it stayed
                        // set, the next frame would append "_Gray" to an already gray texture's
                        // name.
                        isHeroDeployed = false;

                        return;
                    }
                }
            }
        }

        public IEnumerator Init()
        {
            // Reads the controller again instead of relying on the cached getter, so a re-enabled
            // HUD picks up the current controller.
            _guildAttackController = Controller.Main.instance.guildAttackController;

            isHeroDeployed = false;

            // Remaining-time widgets appear only in the GUILD_ATTACK game mode.
            remainTimeStateLabel.gameObject.SetActive(
                Controller.Main.instance.gameMode == Controller.Main.GameModeType.GUILD_ATTACK);
            remainTimeLabel.gameObject.SetActive(
                Controller.Main.instance.gameMode == Controller.Main.GameModeType.GUILD_ATTACK);

            endBattleButtonGo.SetActive(true);
            skillInfoGo.SetActive(false);

            // The fever effect follows the controller's state when Init runs. The coupon badge
            // stays hidden until the UpdateFeverMode loop shows it.
            feverEffectGo.SetActive(_guildAttackController.IsFeverMode());
            feverBoostingCouponGo.SetActive(false);

            int heroCount = 0;
            heroCount = guildAttackController.heroObjectsInHeroTemple.Count;

            if (heroCount > 0)
            {
                heroList.gameObject.SetActive(true);

                // Binds each deploy button to the temple hero at the same index and clears any
                // dead marker left from an earlier battle.
                for (int heroIndex = 0; heroIndex < heroCount; ++heroIndex)
                {
                    heroDeployButtons[heroIndex]
                        .GetComponent<AttackDeployButton>()
                        .Init(guildAttackController.heroObjectsInHeroTemple[heroIndex]);
                    heroDeadImages[heroIndex].SetActive(false);
                }
            }

            // Layout runs as a nested coroutine, so the handler and the back-button binding below
            // happen only after positions are set.
            yield return StartCoroutine(WaitForRefresh());

            if (onInitFinishedHandler != null)
            {
                onInitFinishedHandler();
            }

            // From here on the device back button goes through OnClickBackButton, which picks
            // between ending the visit and giving up the battle.
            Controller.Main.instance.backButtonAction = OnClickBackButton;
        }

        public void SortAttackDeploybuttons()
        {
        }

        IEnumerator WaitForRefresh()
        {
            // Waits one frame, presumably so the hero grid has been set up before its cell width
            // is read.
            yield return null;
            
            int heroCount = guildAttackController.heroObjectsInHeroTemple.Count;
            if (heroCount > 0)
            {
                // The width is made negative so the hero list shifts left as heroes are added. For
                // example, a cellWidth of 100 with 3 heroes gives x = -50 + 2 * -100 = -250.
                float gridSize = -heroGrid.cellWidth;
                
                heroList.transform.localPosition = new Vector3(gridSize * 0.5f + (heroCount - 1)*gridSize, 
                    heroList.transform.localPosition.y, heroList.transform.localPosition.z);

                // The troop strip starts a fixed 600 units to the right of the hero list, so -250
                // puts it at 350.
                troopList.transform.localPosition = new Vector3(
                    heroList.transform.localPosition.x + 600f, 
                    troopList.transform.localPosition.y, troopList.transform.localPosition.z);

                troopListPanel.transform.localPosition = new Vector3(0f, 0f, -1f);
                
                // The right edge is twice the bottom-right anchor's x minus the strip's x. For
                // example, an anchor at 640 with the strip at 350 gives 1280 - 350 = 930.
                screenRightEnd = bottomRightAnchor.localPosition.x * 2 - troopList.transform.localPosition.x;
                // The clip window is centred between troopBarLeft and the right edge, and its
                // width spans both plus the soft edge. With a left of 0 and a softness of 10 that
                // gives a centre of 465 and a width of 940.
                troopListPanel.clipRange = new Vector4((screenRightEnd + troopBarLeft.localPosition.x) / 2f, 0,
                    screenRightEnd - troopBarLeft.localPosition.x + troopListPanel.clipSoftness.x, 0);
            }
            else
            {
                heroList.gameObject.SetActive(false);
                // With no heroes, the hero list is hidden and the troop strip moves to a fixed x
                // of 493.5. The clip range is then computed the same way as above.
                troopList.transform.localPosition = new Vector3(493.5f, troopList.transform.localPosition.y,
                    troopList.transform.localPosition.z);

                troopListPanel.transform.localPosition = new Vector3(0f, 0f, -1f);
                screenRightEnd = bottomRightAnchor.localPosition.x * 2 - troopList.transform.localPosition.x;
                troopListPanel.clipRange = new Vector4((screenRightEnd + troopBarLeft.localPosition.x) / 2f, 0,
                    screenRightEnd - troopBarLeft.localPosition.x + troopListPanel.clipSoftness.x, 0);
            }
        }

        // 전투버튼을 눌러서 '공격'블럭 블라블라 선택하는 그 화면을 갱신하는 함수
        public void InitAttackUI(bool isNormalMode = true)
        {
            // The attack button is hidden if the enemy base is fully destroyed or belongs to the
            // player's own guild. Otherwise it shows only while the guild war status is WAR1 or
            // WAR2.
            if (Controller.Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.destroyedRate == 100 ||
                Controller.Main.instance.myPlayerDataManager.playerData.enemyPlayerData.basicData.isMyGuild)
            {
                attackBtnGo.SetActive(false);
            }
            else
            {
                GuildWarStatus currentGuildStatus = Controller.Main.instance.guildDataManager.guildWarStatus;

                attackBtnGo.SetActive(currentGuildStatus == GuildWarStatus.WAR1 ||
                                      currentGuildStatus == GuildWarStatus.WAR2);
            }

            // The attack button is refreshed on every call, but the rest runs only when the mode
            // actually changes. Because _isNormalMode starts false, a first call with false stops
            // here.
            if (_isNormalMode == isNormalMode)
            {
                return;
            }

            _isNormalMode = isNormalMode;

            normalUIGo.SetActive(isNormalMode);
            attackUIGo.SetActive(!isNormalMode);

            if (everyPlayHud != null && EveryPlayManager.instance.IsRecordingModeEnabled())
                everyPlayHud.SetActive(true);

            speedUpButton.SetActive(!isNormalMode);
            overallDamageGo.SetActive(true);

            // Hides every skill button and its ring when the view switches. Buttons come back one
            // by one through ShowSkillButtons.
            InitSkillButton();
            InitSkillEffect();

            bool isFever = _guildAttackController.IsFeverMode();

            // The countdown loop starts only on entering the attack view while fever is active.
            if (isNormalMode == false &&
                isFever == true)
            {
                StartCoroutine(UpdateFeverMode());
            }
        }

        /// <summary>
        /// Refreshes the fever countdown once a second. The badge is shown while fever lasts. The
        /// loop has no exit of its own and ends when the coroutine is stopped or the object is
        /// disabled.
        /// </summary>
        IEnumerator UpdateFeverMode()
        {
            BoostingData boostingData = Controller.Main.instance.myPlayerDataManager.playerData.boostingData;

            while (true)
            {
                // Time left is the BATTLE_FEVER coupon's expiry minus the current server
                // timestamp.
                long timeLeft =
                    boostingData.GetBoostingCouponExpiredTimeByType(BoostingCouponType.BATTLE_FEVER) -
                        JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

                feverTimeLeftLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(timeLeft, false);

                // Expired coupons are removed before fever is checked again, so the badge hides
                // once the coupon runs out.
                boostingData.RemoveExpiredBoostingCoupon();
                bool isFever = Controller.Main.instance.guildAttackController.IsFeverMode();

                feverBoostingCouponGo.SetActive(isFever);
                yield return new WaitForSeconds(1f);
            }
        }

        /// <summary>
        /// Reuses the existing hero button at heroNum instead of creating one, and returns null
        /// when that button's Init reports failure.
        /// </summary>
        public AttackDeployButton CreateHeroDeployButton(int heroNum, bool isPresetTroop, HeroObject heroObject)
        {
            if (heroDeployButtons[heroNum].Init(heroObject) == false)
                return null;

            return heroDeployButtons[heroNum];
        }

        // 블럭,유닛 버튼을 생성하는 함수.
        public AttackDeployButton CreateDeployButton(TroopType deployTroopType, int troopCount,
            int level, bool isPresetTroop)
        {
            // Each troop type gets a fresh prefab instance under the troop grid. Placement is left
            // to the grid, which ArrangeDeployButtons tells to reposition.
            GameObject battleDeployButtonObject = Instantiate(battleDeployButtonPrefab);
            AttackDeployButton battleDeployButton = battleDeployButtonObject.GetComponent<AttackDeployButton>();

            battleDeployButton.transform.parent = troopDeploybuttonsUiGrid.transform;
            battleDeployButton.transform.localPosition = Vector3.zero;
            // Troop buttons are shown at 80 percent of the prefab's size.
            battleDeployButton.transform.localScale = Vector3.one * 0.8f;

            battleDeployButton.Init(troopCount, level, isPresetTroop, deployTroopType);

            return battleDeployButton;
        }

        public void DeleteOldButtons()
        {
            RenriVoUtility.DeleteChildObject(troopDeploybuttonsUiGrid.gameObject, true);
        }

        // DeployButton들을 위치에 맞게 정렬하는 함수
        public void ArrangeDeployButtons(int troopDeployButtonCount)
        {
            // Asks the grid to lay out its children again, then selects the first active child in
            // hierarchy order as the current troop type.
            troopDeploybuttonsUiGrid.repositionNow = true;

            for (int childIndex = 0; childIndex < troopDeploybuttonsUiGrid.transform.childCount; ++childIndex)
            {
                // 위치가 맨 왼쪽에있는 블럭을 선택하는 부분.
                if (troopDeploybuttonsUiGrid.transform.GetChild(childIndex).gameObject.activeSelf)
                {
                    Controller.Main.instance.guildAttackController.SetDeployTroopType(
                        troopDeploybuttonsUiGrid.transform.GetChild(childIndex).GetComponent<AttackDeployButton>()
                            .deployTroopType);
                    troopDeploybuttonsUiGrid.transform.GetChild(childIndex).GetComponent<AttackDeployButton>()
                        .isPressed = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Turns off both the selection ring and the button itself for each temple hero's skill
        /// slot.
        /// </summary>
        public void InitSkillButton()
        {
            for (int index = 0; index < guildAttackController.heroObjectsInHeroTemple.Count; ++index)
            {
                //Hero skill 선택 표시 비활성화
                heroSkillButtons[index].transform.FindChild("SelectedRing").gameObject.SetActive(false);
                heroSkillButtons[index].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Clears only the selection rings and leaves button visibility as it is.
        /// </summary>
        public void InitSkillEffect()
        {
            for (int index = 0; index < guildAttackController.heroObjectsInHeroTemple.Count; ++index)
            {
                heroSkillButtons[index].transform.FindChild("SelectedRing").gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Selects the skill of the hero at heroIndex. Other buttons go back to the normal sprite,
        /// the hero becomes the controller's deployed hero, only its in-world skill info stays
        /// visible, and skill input mode is switched on.
        /// </summary>
        void OnClickActiveSkill(int heroIndex)
        {
            for (int index = 0; index < guildAttackController.heroObjectsInHeroTemple.Count; ++index)
            {
                // The chosen button is not reset here, because the setter reached through
                // IsPressActiveSkill gives it the pressed sprite.
                if (index != heroIndex)
                {
                    heroSkillButtons[index].target.spriteName = BUTTON_NAME;

                    heroSkillButtons[index].normalSprite =
                        heroSkillButtons[index].hoverSprite = heroSkillButtons[index].pressedSprite = BUTTON_NAME;
                }
            }
            //hero place 버튼 중 선택된 녀석
            HeroObject deplyedHero = guildAttackController.heroObjectsInHeroTemple[heroIndex];
            // Selecting a skill also makes that hero the controller's current deployed hero, which
            // later drives the gray thumbnail in Update.
            guildAttackController.myDeployedHero = deplyedHero;
            guildAttackController.SetHeroSelectEffect(deplyedHero, true);

            for (int index = 0; index < guildAttackController.heroObjectsInHeroTemple.Count; ++index)
            {
                if (guildAttackController.heroObjectsInHeroTemple[index].compHeroObject != null)
                {
                    guildAttackController.heroObjectsInHeroTemple[index].compHeroObject.HideSkillInfo();
                }
            }

            // Info is hidden on every hero first, so only the selected hero's skill info stays
            // shown.
            guildAttackController.myDeployedHero.compHeroObject.ShowSkillInfo();

            // Must be stored before IsPressActiveSkill, because the isPressedSkillButton setter
            // does nothing while this field is null.
            _pressedSkillButton = heroSkillButtons[heroIndex];

            IsPressActiveSkill(true, heroIndex);

            if (deplyedHero.currentHeroActiveSkillTable != null)
            {
                deplyedHero.UpdateSkillInfo();

                SkillCommonTable skillTable = deplyedHero.currentHeroActiveSkillTable;

                String texPath = skillTable.texturePath;

                skillInfoTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>(texPath);
                skillNameLabel.text = string.Format("{0} (Lv{1})", skillTable.name, skillTable.level);
                skillDescLabel.text = string.Format("{0}", skillTable.shortDesc);

                //2.데이터 세팅이 끝나면 Active시킨다.
                skillInfoGo.SetActive(false);
                // Switching off and then on re-enables the panel even when it was already active,
                // so its components start again with the new skill data.
                skillInfoGo.SetActive(true);
            }
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickFirstHeroSkill()
        {
            OnClickActiveSkill(0);
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickSecondHeroSkill()
        {
            OnClickActiveSkill(1);
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickThirdHeroSkill()
        {
            OnClickActiveSkill(2);
        }

        /// <summary>
        /// Places the matching hero's skill button 126 units above its deploy button, shows or
        /// hides it, and resets the pressed styling. Only the first match is handled.
        /// </summary>
        public void ShowSkillButtons(string heroId, bool isShow)
        {
            for (int index = 0; index < guildAttackController.heroObjectsInHeroTemple.Count; ++index)
            {
                if (heroDeployButtons[index].currentHeroObject.id == heroId)
                {
                    heroSkillButtons[index].transform.localPosition = new Vector3(
                        heroDeployButtons[index].transform.localPosition.x,
                        heroDeployButtons[index].transform.localPosition.y + 126f, -0.5f);
                    heroSkillButtons[index].gameObject.SetActive(isShow);
                    // Goes through the setter, so with a pressed button already stored this also
                    // clears the rings and hides every hero's skill info.
                    isPressedSkillButton = false;
                    break;
                }
            }
        }

        /// <summary>
        /// Updates the skill icon in the slot of the temple hero whose id matches. If no id
        /// matches, buttonIndex stays 0 and the first slot is updated.
        /// </summary>
        public void ChangeActiveSkillButton(HeroObject heroObject)
        {
            int buttonIndex = 0;

            var heroObjectInHeroTemple = guildAttackController.heroObjectsInHeroTemple;

            for (int index = 0; index < heroObjectInHeroTemple.Count; ++index)
            {
                if (heroObject.id == heroObjectInHeroTemple[index].id)
                {
                    buttonIndex = index;
                    break;
                }
            }

            // The slot must be filled in the inspector. The new icon is centred in front of the
            // button at z -1 and resized to its pixel size.
            if (skillIconSprite[buttonIndex] != null)
            {
                skillIconSprite[buttonIndex].mainTexture = heroObject.currentHeroActiveSkillTable.iconTexture;
                skillIconSprite[buttonIndex].transform.localPosition = new Vector3(0f, 0f, -1f);
                skillIconSprite[buttonIndex].MakePixelPerfect();
            }
        }

        /// <summary>
        /// Applies the pressed state through the setter, then calls the controller's deploy-button
        /// handler with TroopType.NONE and false.
        /// </summary>
        public void IsPressActiveSkill(bool pressed, int heroIndex)
        {
            isPressedSkillButton = pressed;

            guildAttackController.OnDeployButtonClick(TroopType.NONE, false);

            // Skill input mode follows the stored flag, not the argument, so when the setter
            // returned early it keeps the earlier value.
            if (isPressedSkillButton)
                guildAttackController.myDeployedHero.isHeroSkillInputMode = true;
            else
                guildAttackController.myDeployedHero.isHeroSkillInputMode = false;
        }

        /// <summary>
        /// Hides the skill button of the first temple hero with this id. Nothing changes when no id
        /// matches.
        /// </summary>
        public void DeactiveSkillButton(string heroObjectId)
        {
            for (int index = 0; index < guildAttackController.heroObjectsInHeroTemple.Count; ++index)
            {
                if (heroObjectId == guildAttackController.heroObjectsInHeroTemple[index].id)
                {
                    heroSkillButtons[index].gameObject.SetActive(false);
                    return;
                }
            }
        }

        /// <summary>
        /// Shows the dead marker for every temple slot whose hero id matches. The loop does not
        /// stop at the first match.
        /// </summary>
        public void SetHeroDeadImage(string heroId)
        {
            for (int index = 0; index < guildAttackController.heroObjectsInHeroTemple.Count; ++index)
            {
                if (heroId == guildAttackController.heroObjectsInHeroTemple[index].id)
                {
                    heroDeadImages[index].SetActive(true);
                }
            }
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        public void OnClickBattleButton()
        {
            // Once recon has ended, the player is sent to the war map popup instead of starting a
            // battle.
            if (guildAttackController.isEndRecon)
            {
                guildAttackController.ShowMoveToGuildWarMapPopup(null);
                return;
            }

            // With no war tickets left, a 5 second message is shown instead of the confirmation
            // popup.
            if (Controller.Main.instance.guildDataManager.currentGuildWarTicketCount <= 0)
            {
                NguiController.instance.SystemMessage(
                    LocalizationTable.instance.GetString(LocalizationType.ServerError_GuildWarAllUsedTicket), 5f);
            }
            else
            {
                TwoButtonPopup.InitArguments data = new TwoButtonPopup.InitArguments();

                data.titleText =
                    LocalizationTable.instance.GetString(LocalizationType.GuildWarHud_StartGuildWarTitle);
                // The confirmation text takes the current ticket count as its first format
                // argument.
                data.descText = string.Format(
                    LocalizationTable.instance.GetString(LocalizationType.GuildWarHud_StartGuildWarDesc),
                    Controller.Main.instance.guildDataManager.currentGuildWarTicketCount);
                data.resourceType = BasePopup.ResourceType.NONE;
                data.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.GuildWarHud_StartGuildWarYes);
                data.firstButtonClickHandler = ProceedGuildBattle;
                data.firstButtonArg = null;

                data.secondButtonText =
                    LocalizationTable.instance.GetString(LocalizationType.GuildWarHud_StartGuildWarNo);
                data.secondButtonClickHandler = CancelGuildBattle;
                data.secondButtonArg = null;

                PopupManager.instance.Enqueue<TwoButtonPopup>(data);
            }
        }

        void ProceedGuildBattle(object arg)
        {
            // The popup is closed first. The recon-ended check is repeated because time may have
            // passed while the popup was open.
            PopupManager.instance.Dequeue();

            // 3. 서버에 성 공격 시작한다고 알리기
            if (guildAttackController.isEndRecon)
            {
                guildAttackController.ShowMoveToGuildWarMapPopup(null);
                return;
            }

            // Recon time is paused during the request. The response resumes it for most errors.
            RenriVo.Controller.Main.instance.guildAttackController.PauseReconTime();

            long token = guildAttackController.guildUid;
            int structid = 0;
            // The target id is the protector slot when one is set, otherwise the town type, and 0
            // when both are NONE.
            if (guildAttackController.guildProtectorSlot != ProtectorSlot.NONE)
            {
                structid = (int) guildAttackController.guildProtectorSlot;
            }
            else if (guildAttackController.guildTownType != GuildTownType.NONE)
            {
                structid = (int) guildAttackController.guildTownType;
            }

            NetworkManager.instance.RequestGuildWarAttackStart(token, structid,
                ResponseGuildWarFortAttackStart);
        }

        void CancelGuildBattle(object arg)
        {
            PopupManager.instance.Dequeue();
        }

        /// <summary>
        /// Callback for the attack-start request. A non-zero errorCode is treated as a
        /// ServerErrorType, and bResult decides whether attack mode starts.
        /// </summary>
        public void ResponseGuildWarFortAttackStart(int errorCode, bool bResult)
        {
            if (errorCode != 0)
            {
                ServerErrorType serverErrorType = (ServerErrorType) errorCode;
                // For the two membership errors the guild war error popup is shown and recon time
                // is not resumed.
                if (serverErrorType == ServerErrorType.GuildWarNonGuildMember ||
                    serverErrorType == ServerErrorType.GuildNotInMember)
                {
                    RenriVo.Controller.Main.instance.guildAttackController.ShowGuildWarErrorPopup();
                }
                else
                {
                    RenriVo.Controller.Main.instance.guildAttackController.ResumeReconTime();
                    NetworkManager.instance.ShowSystemMessageServerError(serverErrorType, 5f);
                }

                return;
            }

            // On success with a false result nothing happens, and recon time stays paused.
            if (bResult)
                guildAttackController.EnterAttackMode(null);
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        public void OnClickBackButton()
        {
            // In the NORMAL state back ends the visit, and in BATTLE it asks to give up. Any other
            // state ignores the back button.
            if (guildAttackController.state == RenriVo.Controller.MainController.BattleController.StateType.NORMAL)
            {
                guildAttackController.GuildWarAttackVisitEnd(null);
            }
            else if (guildAttackController.state == RenriVo.Controller.MainController.BattleController.StateType.BATTLE)
            {
                //일단 포기하는 거에 dim하고 포기 팝업
                OnClickEndBattleButton();
            }
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        public void OnClickEndBattleButton()
        {
            // Confirm calls RequestEndBattle. Cancel and the close button both go to DequeuePopup,
            // which shows the end-battle button again.
            TwoButtonPopup.InitArguments data = new TwoButtonPopup.InitArguments();

            data.titleText = LocalizationTable.instance.GetString(LocalizationType.EndBattlePopup_Title);
            data.resourceType = BasePopup.ResourceType.NONE;
            data.firstButtonArg = null;
            data.firstButtonClickHandler = RequestEndBattle;
            data.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
            data.secondButtonArg = null;
            data.secondButtonClickHandler = DequeuePopup;
            data.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
            data.closeButtonArg = null;
            data.closeButtonClilckHandler = DequeuePopup;
            data.dontApplyTargetFrame = true;
            data.descText = LocalizationTable.instance.GetString(LocalizationType.EndBattlePopup_Desc);
            PopupManager.instance.Enqueue<TwoButtonPopup>(data);
        }

        private void RequestEndBattle(System.Object args)
        {
            // Closes the popup before telling the controller to retreat.
            PopupManager.instance.Dequeue();

            guildAttackController.Retreat();
        }

        void DequeuePopup(object arg)
        {
            PopupManager.instance.Dequeue();

            // Shows the end-battle button again after the popup is dismissed, if the button still
            // exists.
            if (endBattleButtonGo != null)
            {
                endBattleButtonGo.SetActive(true);
            }
        }
    }
}
