using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LocalizationSystem;
using MiniJSON;
using Player.Guide;
using Player.Hint;
using Player.Troop;
using Player.Tutorial;
using RenriVo.AssistantSystem.DataUtility;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Controller.MainController;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Hud;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Windows;
using RenriVo.Manager;
using RenriVo.Manager.GameService;
using Start;
using UnityEngine;
using Xunit;
using Received = GameServer.Server.Received;

namespace Game.Tests
{
    /// <summary>
    /// What the settings and tutorial jobs share beyond JobsHost: the program's restart, and the
    /// device's preferences the jobs write put back afterwards.
    /// </summary>
    public abstract class JobsSettingsBase
    {
        // Puts back (or deletes) the given preferences when disposed.
        protected sealed class SavedPrefs : IDisposable
        {
            readonly Dictionary<string, string> _strings = new Dictionary<string, string>();
            readonly Dictionary<string, int?> _ints = new Dictionary<string, int?>();

            public SavedPrefs(string[] strings, params string[] ints)
            {
                foreach (string key in strings) _strings[key] = PlayerPrefs.HasKey(key) ? PlayerPrefs.GetString(key) : null;
                foreach (string key in ints) _ints[key] = PlayerPrefs.HasKey(key) ? PlayerPrefs.GetInt(key) : (int?)null;
            }

            public void Dispose()
            {
                foreach (KeyValuePair<string, string> saved in _strings)
                {
                    if (saved.Value == null) PlayerPrefs.DeleteKey(saved.Key); else PlayerPrefs.SetString(saved.Key, saved.Value);
                }
                foreach (KeyValuePair<string, int?> saved in _ints)
                {
                    if (saved.Value == null) PlayerPrefs.DeleteKey(saved.Key); else PlayerPrefs.SetInt(saved.Key, saved.Value.Value);
                }
                PlayerPrefs.Save();
            }
        }

        // Steps the restart until done holds; onUp runs once the new Main and NguiHud scene stand, before the player's
        // data is read.
        protected static bool StepRestart(Main before, Func<bool> done, Action onUp = null)
        {
            bool up = false;
            return JobsHost.StepUntil(() =>
            {
                Main main = Main.instance;
                if (main == null || main == before || NguiController.instance == null || PopupManager.instance == null) return false;
                if (!up)
                {
                    up = true;
                    if (onUp != null) onUp();
                }
                return done();
            }, 3000);
        }

        // The popup of type T, when it is the one shown.
        protected static T Shown<T>() where T : BasePopup
        {
            T popup = PopupManager.instance.GetWindow<T>();
            return popup != null && popup.gameObject.activeInHierarchy ? popup : null;
        }

        // A player's tap on a button: NGUI sends the button's message to the object.
        protected static void Tap(GameObject target, string message) { target.SendMessage(message); }

        protected static void Tap(Component target, string message) { Tap(target.gameObject, message); }

        // A child of parent, as a prefab holds it.
        protected static GameObject Child(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        // Changes a value of the player's state kept by the server when the program next reads it all (/game/readall),
        // on the server's side of its lock; the server then answers as it does.
        protected static void ChangeOnReadAll(StartTitleTests.Village village, string part, string key, object value)
        {
            village.Server.testAnswer = (r, player) =>
            {
                if (r.path == "/game/readall") ((Dictionary<string, object>)player.state[part])[key] = value;
                return null;
            };
        }
    }

    /// <summary>
    /// The settings window (GlobalSettingWindow from the build HUD's settings button) keeps the
    /// player's sound, language and graphics quality choices, and linking a store account answers not signed in.
    /// </summary>
    [Collection("Engine")]
    public class JobsSettingsTests : JobsSettingsBase
    {
        static readonly string[] SettingPrefs = { Settings.SETTINGSHASHKEY, "LanguageCode", "gamequality", "variant" };

        // The settings window, with the objects its Init and the tapped handlers read: the sound checkbox sends its
        // message to the window as NGUI's button message does, the connect button is an image button.
        static GlobalSettingWindow OpenSettings()
        {
            JobsHost.AddWindow<GlobalSettingWindow>("GUIPrefabs/Window/GlobalSettingWindow", w =>
            {
                UIButtonMessage message = w.soundCheckBox.gameObject.AddComponent<UIButtonMessage>();
                message.target = w.gameObject;
                message.functionName = "OnClickSoundCheckBox";
                w.connectButton.AddComponent<UIImageButton>();
            });
            Tap(NguiController.instance.buildHud, "OnClickSettingButton");
            return Assert.IsType<GlobalSettingWindow>(WindowManager.instance.curWindow);
        }

        [Fact]
        public void SoundAndLanguageChosenAreKeptOverTheRestart()
        {
            using (new SavedPrefs(SettingPrefs))
            using (StartTitleTests.Village village = new StartTitleTests.Village())
            {
                GlobalSettingWindow settings = OpenSettings();
                Tap(settings.soundCheckBox, "OnClick");
                Assert.False(Settings.instance.sound);
                Assert.Equal(0f, settings.soundSlider.sliderValue);

                TwoButtonPopup confirm = ChooseLanguage(settings, "KOR");
                // The settings window closed under the language window and saved the sound choice.
                Dictionary<string, object> saved = Json.Deserialize(PlayerPrefs.GetString(Settings.SETTINGSHASHKEY)) as Dictionary<string, object>;
                Assert.False(saved.GetBool("sound"));

                int sent = village.Server.Requests().Count;
                Main before = Main.instance;
                Tap(confirm, "OnClickFirstButton");
                Assert.Equal("KOR", PlayerPrefs.GetString("LanguageCode"));
                Assert.True(StepRestart(before, () => StartScene.VillageUp));

                // The restarted game signs in in Korean and shows the shipped Korean texts.
                Received login = village.Server.Requests().Skip(sent).Single(r => r.path == "/auth/talvotor");
                Assert.Equal("KOR", (login.data["device_info"] as Dictionary<string, object>)["language"]);
                Assert.Equal(LocalizationTable.LanguageCodeType.KOR, LocalizationTable.instance.languageCode);
                string korean = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
                Assert.Contains(korean, c => c >= '\uAC00' && c <= '\uD7A3');
                Assert.Equal("마을 회관", Main.instance.myPlayerDataManager.playerData.bgData.cachedBgTownHall.bgProductTable.name);
                Assert.False(Settings.instance.sound);
                Assert.Equal(0f, Settings.instance.soundVolume);

                // Choosing English brings the English texts back.
                before = Main.instance;
                Tap(ChooseLanguage(OpenSettings(), "ENG"), "OnClickFirstButton");
                Assert.True(StepRestart(before, () => StartScene.VillageUp));
                Assert.Equal(LocalizationTable.LanguageCodeType.ENG, LocalizationTable.instance.languageCode);
                Assert.Equal("OK", LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm));
            }
        }

        // The language list opened from the settings window (one entry a row of GlobalLanguageTable, each a list
        // component as its prefab holds it); tapping the language's entry asks to restart in it.
        static TwoButtonPopup ChooseLanguage(GlobalSettingWindow settings, string code)
        {
            GameObject entry = JobsHost.Prefab<LanguageListComponent>();
            JobsHost.AddWindow<GlobalLanguageWindow>("GUIPrefabs/Window/GlobalLanguageWindow", w => w.languageListComponent = entry);
            JobsHost.AddPopup<TwoButtonPopup>("GUIPrefabs/Popups/TwoButtonPopup");
            Tap(settings, "OnClickLanguageButton");
            GlobalLanguageWindow languages = Assert.IsType<GlobalLanguageWindow>(WindowManager.instance.curWindow);
            LanguageListComponent chosen = languages.languageGrid.GetComponentsInChildren<LanguageListComponent>(true)
                .Single(c => c.language2DTexture.mainTexture.name == code);
            Tap(chosen, "OnClickLanguageButton");
            TwoButtonPopup confirm = Shown<TwoButtonPopup>();
            Assert.NotNull(confirm);
            return confirm;
        }

        [Fact]
        public void QualityChosenIsSavedAndTheRestartedGameRunsInIt()
        {
            using (new SavedPrefs(SettingPrefs))
            using (new StartTitleTests.Village())
            {
                GlobalSettingWindow settings = OpenSettings();
                Assert.True(settings.qualityCheckMarkGo.activeSelf);
                JobsHost.AddPopup<SystemTwoButtonPopup>("GUIPrefabs/Popups/SystemTwoButtonPopup");
                Tap(settings, "OnClickFastButton");
                SystemTwoButtonPopup confirm = Shown<SystemTwoButtonPopup>();
                Assert.NotNull(confirm);

                Main before = Main.instance;
                Tap(confirm, "OnClickFirstButton");
                Assert.Equal("fast", PlayerPrefs.GetString("gamequality"));
                Assert.Equal("sd", PlayerPrefs.GetString("variant"));
                Assert.True(StepRestart(before, () => StartScene.VillageUp));

                Assert.Equal(GameQualityType.FAST, Settings.instance.gameQualityType);
                settings = OpenSettings();
                Assert.True(settings.fastCheckMarkGo.activeSelf);
                Assert.False(settings.qualityCheckMarkGo.activeSelf);
            }
        }

        // The editor build has no store service and shows the link button disabled; a store build (Google's) offers
        // it, and the store's sign-in answers not signed in.
        [Fact]
        public void AccountLinkAnswersNotSignedIn()
        {
            using (new SavedPrefs(SettingPrefs))
            using (StartTitleTests.Village village = new StartTitleTests.Village())
            {
                JWWW.instance.myIni.marketType = JWWW.MyIni.MarketType.GOOGLE_GLOBAL;
                GlobalSettingWindow settings = OpenSettings();
                Assert.True(settings.connectButton.activeSelf);
                Assert.True(settings.connectButton.GetComponent<UIImageButton>().isEnabled);
                Assert.False(settings.disconnectButton.activeSelf);

                JobsHost.AddWindow<GlobalLoginWindow>("GUIPrefabs/Window/GlobalLoginWindow");
                JobsHost.AddPopup<SystemOneButtonPopup>("GUIPrefabs/Popups/SystemOneButtonPopup");
                Tap(settings, "OnClickConnectButton");
                GlobalLoginWindow login = Assert.IsType<GlobalLoginWindow>(WindowManager.instance.curWindow);
                Assert.True(login._googlePlayBtn.gameObject.activeSelf);
                Assert.False(login._guestBtn.isEnabled);

                int sent = village.Server.Requests().Count;
                Tap(login, "OnClickGooglePlayButton");
                Assert.True(JobsHost.StepUntil(() => Shown<SystemOneButtonPopup>() != null, 30));

                SystemOneButtonPopup failed = Shown<SystemOneButtonPopup>();
                Assert.EndsWith("(0x002)", failed.descLabel.text);
                Assert.Equal(GameServiceManager.GameServiceType.None, GameServiceManager.instance.currentIntegratedServiceType);
                Assert.False(NguiController.instance.skipHideProgressDialog);
                Assert.DoesNotContain(village.Server.Requests().Skip(sent), r => r.path.StartsWith("/auth/", StringComparison.Ordinal));
                Tap(failed, "OnClickOkButton");
                Assert.Null(Shown<SystemOneButtonPopup>());
                Assert.Same(login, WindowManager.instance.curWindow);
            }
        }

        // Signing out of a store service the player is not signed in to answers once, as done.
        [Fact]
        public void SignOutOfAServiceNotSignedInAnswersOnce()
        {
            using (new StartTitleTests.Village())
            {
                List<bool> answers = new List<bool>();
                GameServiceManager.instance.Disconnect(GameServiceManager.GameServiceType.GooglePlay, (success, type) => answers.Add(success));
                Assert.Equal(new[] { true }, answers);
            }
        }

        // The two-button popup is one object used again: a question asked with no close handler after one that had a
        // close handler runs nothing of the earlier one when it is closed.
        [Fact]
        public void ClosingAReusedTwoButtonPopupRunsNoEarlierCloseHandler()
        {
            using (new StartTitleTests.Village())
            {
                JobsHost.AddPopup<TwoButtonPopup>("GUIPrefabs/Popups/TwoButtonPopup");
                int closed = 0;
                PopupManager.instance.Enqueue<TwoButtonPopup>(new TwoButtonPopup.InitArguments { titleText = "Buy", descText = "Buy it?", closeButtonClilckHandler = arg => closed++ });
                Tap(Shown<TwoButtonPopup>(), "OnClickCloseButton");
                Assert.Equal(1, closed);

                PopupManager.instance.ShowMessageYesNo("Leave", "Leave the guild?");
                Tap(Shown<TwoButtonPopup>(), "OnClickCloseButton");
                Assert.Null(Shown<TwoButtonPopup>());
                Assert.Equal(1, closed);
            }
        }
    }

    /// <summary>
    /// A player whose tutorial is not finished goes through it to the village, or resumes it, a player whose
    /// guide is not done gets the guide after the welcome notice, and one whose guide is done gets hints.
    /// </summary>
    [Collection("Engine")]
    public class JobsTutorialTests : JobsSettingsBase
    {
        static Transform Hud(string path) { return NguiController.instance.transform.Find(path); }

        // The step of the tutorial scene shown now.
        static GameObject ShownStep(string name)
        {
            Transform step = Hud("Hud/TutorialScene/" + name);
            return step != null && step.gameObject.activeInHierarchy ? step.gameObject : null;
        }

        // The new player's state kept by the server has the tutorial not finished, for the next read-all only.
        static void TutorialNotFinished(StartTitleTests.Village village)
        {
            bool changed = false;
            village.Server.testAnswer = (r, player) =>
            {
                if (r.path == "/game/readall" && !changed)
                {
                    changed = true;
                    ((Dictionary<string, object>)player.state["tutorialData"])["IS_COMPLETE"] = false;
                }
                return null;
            };
        }

        // The screens of the tutorial's modes, as the NguiHud scene and the Main prefab hold them: the build mode's
        // (JobsVillage.GiveBuildHuds), the attack HUD with its deploy bar and hero bar, and the attack's resources.
        static AttackHud MissionScreens()
        {
            JobsVillage.GiveBuildHuds();
            AttackController attack = Main.instance.attackController;
            attack.sceneryResourcePath = "System/Bg/Scenery/Scenery_EnemySky";
            attack.bgIslandCoverCloudResourcePath = "System/Bg/Scenery/CoverCloud";
            attack.jEffectResourcePath = "Effect/JEffect_Attack_Prefab";
            Resources.AddAsset(attack.jEffectResourcePath, JobsHost.Prefab<JEffect>("JEffect_Attack"));
            Main.instance.quarterMapSubController.missionIslandInspectorGo = "System/Bg/Island/MissionIsland";
            if (JPool.instance == null) new GameObject("JPool").AddComponent<JPool>();
            AttackHud hud = JobsHost.AddHud<AttackHud>("AttackHud");
            JobsHost.Fill(hud);
            hud.battleDeployButtonPrefab = JobsHost.Prefab<AttackDeployButton>("BattleDeployButton", b => b.gameObject.AddComponent<UIImageButton>().target = b.deployButtonImage);
            foreach (GameObject slot in JobsHost.Objects(hud.heroGrid.gameObject, "HeroSlot", 3))
            {
                AttackDeployButton button = JobsHost.Many<AttackDeployButton>(JobsHost.Objects(slot, "Holder", 1)[0], "HeroDeployButton", 1)[0];
                button.gameObject.AddComponent<UIImageButton>().target = button.deployButtonImage;
                hud.heroDeployButtons.Add(button);
                hud.heroSkillButtons.Add(JobsHost.Many<UIImageButton>(hud.heroList, "SkillButton", 1)[0]);
            }
            hud.skillIconSprite.AddRange(JobsHost.Many<UITexture>(hud.heroList, "SkillIcon", 3));
            hud.heroDeadImages = JobsHost.Objects(hud.heroList, "HeroDead", 3);
            hud.winStarGoLisit.AddRange(JobsHost.Objects(hud.gameObject, "WinStar", 3));
            JobsHost.Many<UILabel>(hud.endBattleButtonGo, "Label", 1);
            return hud;
        }

        // The mission window, which shows a mission's result: the first chapter's page with a button for each of its
        // missions (the mission of difficulty 1 at index 1), the difficulty button and the three stars.
        static void FillMissionWindow(MissionWindow w)
        {
            const string chapter = "GUIPrefabs/Windows/Mission/Chapter1";
            Resources.AddAsset(chapter, EngineLoop.MakeAsset(() =>
            {
                GameObject page = new GameObject("Chapter1");
                page.AddComponent<Animator>();
                foreach (string id in new[] { "M1001", "M1002" })
                {
                    MissionButton button = JobsHost.Many<MissionButton>(page, id, 1)[0];
                    button.gameObject.AddComponent<UIButtonMessage>();
                    button.gameObject.AddComponent<UICheckbox>();
                    button.missionIds = new List<string> { "", id };
                    JobsHost.Objects(button.starsGo, "Star", 3);
                }
                return page;
            }));
            w.chapterPathList = new List<string> { chapter, "", "", "", "", "", "", "", "" };
            MissionDifficultyButton normal = JobsHost.Many<MissionDifficultyButton>(w.difficultyButtonsRoot, "Difficulty", 1)[0];
            normal.difficulty = 1;
            w.missionDifficultyButtons = new List<MissionDifficultyButton> { normal };
            JobsHost.Objects(w.starsGo, "Star", 3);
        }

        [Fact]
        public void NewPlayerTapsThroughEveryStepToTheTutorialsEndAndTheVillageInBuildMode()
        {
            using (new SavedPrefs(new[] { "TUTORIAL_PROGRESS" }, "TUTORIAL_PROGRESS0", "TUTORIAL_PROGRESS1", "TUTORIAL_PROGRESS2"))
            using (StartTitleTests.Village village = new StartTitleTests.Village())
            {
                JobsHost.AddWindow<MissionWindow>("GUIPrefabs/Windows/MissionWindow", FillMissionWindow);
                JobsHost.AddWindow<NicknameAskWindow>("GUIPrefabs/Windows/NicknameAskWindow", w => w.nicknameInput.label = Child(w.nicknameInput.gameObject, "Label").AddComponent<UILabel>());
                TutorialNotFinished(village);

                // The player starts the game: the intro shows its picture until its button is tapped.
                Main before = Main.instance;
                Main.instance.Reload();
                Assert.True(StepRestart(before, () => ShownStep("Step01_Intro") != null));
                AttackHud hud = MissionScreens();
                GameObject intro = ShownStep("Step01_Intro");
                Assert.Equal(Main.GameModeLoadingState.LOADING, Main.instance.gameModeLoadingState);
                Assert.False(NguiController.instance.buildHud.activeSelf);
                Assert.Equal("Tutorial_Intro", intro.GetComponent<TutorialConfiguration>().targetTexture.mainTexture.name);
                Assert.Equal("Welcome, chief! Bandits hold the land around us.", intro.GetComponent<TutorialConfiguration>().targetLabel.text);
                Tap(Hud("Hud/TutorialScene/Step01_Intro/Next"), "OnClick");
                Assert.False(intro.activeSelf);

                // The attack mission starts; the player sends the five barbarians, the battle ends and the result's
                // button brings the player home to the village in build mode.
                AttackController attack = Main.instance.attackController;
                Assert.True(JobsHost.StepUntil(() => ShownStep("Step03_Attack") != null && Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION
                    && Main.instance.gameModeLoadingState == Main.GameModeLoadingState.LOAD_COMPLETE && attack.state == BattleController.StateType.NORMAL && JGUI.instance.isGameInputAllowed, 600), "mission: " + Main.instance.gameMode + " " + Main.instance.gameModeLoadingState);
                Assert.Equal("M1001", attack.currentMissionTable.id);
                Player.PlayerData me = Main.instance.myPlayerDataManager.playerData;
                AttackDeployButton barbarians = hud.deploybuttonsUiGrid.GetComponentsInChildren<AttackDeployButton>(true).Single(b => b.deployTroopType == TroopType.BARBARIAN);
                Tap(barbarians, "Process");
                for (int i = 0; i < 5; i++) JobsHost.TapMap(new Vector3(36.5f, 0f, -21.5f));
                Assert.True(me.troopData.isAllTroopObjectsDeployed);
                MissionWindow result = null;
                Assert.True(JobsHost.StepUntil(() => (result = WindowManager.instance.curWindow as MissionWindow) != null, 6000), "battle " + attack.state);
                Assert.Equal(BattleController.StateType.WIN, attack.state);
                Tap(result, "OnClickReturnButton");

                // Home, the village step waits for its button; the town hall step for the town hall to be selected.
                Assert.True(JobsHost.StepUntil(() => ShownStep("Step04_Village") != null && Main.instance.gameMode == Main.GameModeType.BUILD
                    && Main.instance.gameModeLoadingState == Main.GameModeLoadingState.ZOOM_COMPLETE, 900), "home: " + Main.instance.gameMode + " " + Main.instance.gameModeLoadingState);
                Assert.Equal("Step04_Village", PlayerPrefs.GetString("TUTORIAL_PROGRESS"));
                me = Main.instance.myPlayerDataManager.playerData;
                Assert.Equal(1000, me.bgData.totalGold);
                Tap(Hud("Hud/TutorialScene/Step04_Village/Next"), "OnClick");
                Assert.NotNull(ShownStep("Step05_SelectTownHall"));
                Assert.Equal("Step05_SelectTownHall", PlayerPrefs.GetString("TUTORIAL_PROGRESS"));
                Main.instance.buildController.OpenBgMenu(me.bgData.cachedBgTownHall);
                EngineLoop.Step();

                // The tutorial's end: the player's nickname goes to the server, which keeps the tutorial finished, and
                // the village is read again and comes up in build mode.
                NicknameAskWindow nickname = Assert.IsType<NicknameAskWindow>(WindowManager.instance.curWindow);
                nickname.nicknameInput.text = "Newcomer";
                Tap(nickname, "OnClickSubmitButton");
                Assert.True(JobsHost.StepUntil(() => nickname.nicknameConfirmPopup.activeSelf, 60));
                Assert.Equal("Newcomer", village.Server.Requests().Single(r => r.path == "/game/tutorialend").data["nickname"]);
                Assert.False(PlayerPrefs.HasKey("TUTORIAL_PROGRESS"));
                Tap(nickname, "OnClickNicknameConfirmButton");
                Assert.True(JobsHost.StepUntil(() => StartScene.VillageUp && !Main.instance.tutorialController.enabled && Hud("Hud/TutorialScene") == null, 900));
                Assert.True(Main.instance.myPlayerDataManager.isTutorialComplete);
                Assert.Equal("Newcomer", Main.instance.myPlayerDataManager.playerData.basicData.nickname);

                // The server kept it: the next start goes straight to the village.
                before = Main.instance;
                Main.instance.Reload();
                Assert.True(StepRestart(before, () => StartScene.VillageUp));
                Assert.False(Main.instance.tutorialController.enabled);
            }
        }

        // A player who quits at the town hall step and starts again is asked to go on, and gets the step back on the
        // village of the shipped preset (the first mission won, its gold in the storage), not the server's.
        [Fact]
        public void RelaunchMidTutorialResumesTheRecordedStepOnItsPresetVillage()
        {
            using (new SavedPrefs(new[] { "TUTORIAL_PROGRESS" }, "TUTORIAL_PROGRESS0", "TUTORIAL_PROGRESS1", "TUTORIAL_PROGRESS2"))
            using (StartTitleTests.Village village = new StartTitleTests.Village())
            {
                JobsHost.AddPopup<TwoButtonPopup>("GUIPrefabs/Popups/TwoButtonPopup");
                TutorialNotFinished(village);
                PlayerPrefs.SetString("TUTORIAL_PROGRESS", "Step05_SelectTownHall");
                Main before = Main.instance;
                Main.instance.Reload();
                Assert.True(StepRestart(before, () => StartScene.VillageUp && Shown<TwoButtonPopup>() != null));

                Player.PlayerData me = Main.instance.myPlayerDataManager.playerData;
                Assert.Equal(1000, me.bgData.totalGold);
                Assert.NotNull(me.bgData.cachedBgTownHall.compBgObject);
                Tap(Shown<TwoButtonPopup>(), "OnClickFirstButton");
                Assert.True(JobsHost.StepUntil(() => ShownStep("Step05_SelectTownHall") != null, 60));
                Assert.Null(ShownStep("Step01_Intro"));
                Assert.Null(ShownStep("Step04_Village"));
            }
        }

        // The attack step of a tutorial whose prefab names the hero's skill button guides that button first, its tap
        // rerouted to the step; with no hero deployed the step moves on to the deploy button, and the skill button
        // gets its own handler back.
        [Fact]
        public void AttackStepGivesTheSkillButtonItsHandlerBackWhenItMovesOnToTheDeployButton()
        {
            using (new SavedPrefs(new[] { "TUTORIAL_PROGRESS" }, "TUTORIAL_PROGRESS0", "TUTORIAL_PROGRESS1", "TUTORIAL_PROGRESS2"))
            using (StartTitleTests.Village village = new StartTitleTests.Village())
            {
                JobsHost.AddWindow<MissionWindow>("GUIPrefabs/Windows/MissionWindow", FillMissionWindow);
                TutorialNotFinished(village);
                Main before = Main.instance;
                Main.instance.Reload();
                Assert.True(StepRestart(before, () => ShownStep("Step01_Intro") != null));
                AttackHud hud = MissionScreens();
                UIButtonMessage skill = hud.heroSkillButtons[0].gameObject.AddComponent<UIButtonMessage>();
                skill.target = hud.gameObject;
                skill.functionName = "OnClickFirstHeroSkill";
                Hud("Hud/TutorialScene/Step03_Attack").GetComponent<TutorialActionOnDeployTroopAndEnterBuildMode>().skillButtonPath = "Hud/AttackHud/heroList/SkillButton0";
                Tap(Hud("Hud/TutorialScene/Step01_Intro/Next"), "OnClick");

                Assert.True(JobsHost.StepUntil(() => ShownStep("Step03_Attack") != null && Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION
                    && Main.instance.gameModeLoadingState == Main.GameModeLoadingState.LOAD_COMPLETE, 600), "mission: " + Main.instance.gameMode + " " + Main.instance.gameModeLoadingState);
                EngineLoop.Step();
                Assert.Same(hud.gameObject, skill.target);
                Assert.Equal("OnClickFirstHeroSkill", skill.functionName);
            }
        }

        // The guide prefab (NguiController's guide resource): one guide, upgrading the town hall, whose one step points
        // an arrow at the town hall.
        static GameObject MakeGuide()
        {
            return EngineLoop.MakeAsset(() =>
            {
                GameObject root = new GameObject("Guide");
                root.AddComponent<UIPanel>();
                GameObject guide = Child(root, "Guide01_UpgradeTownHall");
                GuideUpgradeBg upgrade = guide.AddComponent<GuideUpgradeBg>();
                upgrade.targetBgType = "TOWNHALL";
                upgrade.targetLevel = 2;
                GuideConfiguration step = Child(guide, "Step01").AddComponent<GuideConfiguration>();
                step.order = 1;
                step.targetBgTypeToSelect = "TOWNHALL";
                step.guideArrowTextKey = "BuildHud_BgMenuUpgrade";
                step.arrow = Child(step.gameObject, "Arrow");
                Child(step.arrow, "Label").AddComponent<UILabel>();
                return root;
            });
        }

        [Fact]
        public void GuideShowsAfterTheWelcomeNoticeForAPlayerWhoseGuideIsNotDone()
        {
            using (StartTitleTests.Village village = new StartTitleTests.Village())
            {
                // The player starts the game again; the NguiHud scene's guide resource is the guide prefab.
                Resources.AddAsset("JobsTutorial/Guide", MakeGuide());
                Main before = Main.instance;
                Main.instance.Reload();
                Assert.True(StepRestart(before, () => Shown<WelcomePopup>() != null, () =>
                {
                    NguiController.instance.guideRes = "JobsTutorial/Guide";
                    JobsHost.AddPopup<WelcomePopup>("GUIPrefabs/Popups/WelcomePopup");
                }));

                // Closing the welcome notice asks for the daily login reward and starts the guide.
                Tap(Shown<WelcomePopup>(), "OnClickCloseButton");
                Assert.Null(Shown<WelcomePopup>());
                Assert.True(JobsHost.StepUntil(() => village.Server.Requests().Exists(r => r.path == "/game/dailyreward")));
                Transform guide = Hud("Guide/Guide01_UpgradeTownHall");
                GameObject step = guide.Find("Step01").gameObject;
                Assert.True(guide.gameObject.activeInHierarchy);
                Assert.False(step.activeSelf);

                // The player opens the guide: its step points at the town hall.
                Tap(guide, "OnToggle");
                Assert.True(Main.instance.guideSubController.isGuideVisible);
                Assert.True(step.activeSelf);
                GuideConfiguration config = step.GetComponent<GuideConfiguration>();
                Assert.Same(Main.instance.myPlayerDataManager.playerData.bgData.cachedBgTownHall.compBgObject.gameObject, config.guideTarget);
                Assert.True(config.arrow.activeSelf);
                Assert.Equal("Upgrade", config.arrow.GetComponentInChildren<UILabel>().text);
            }
        }

        [Fact]
        public void HintShowsForAPlayerWhoseGuideIsDone()
        {
            using (StartTitleTests.Village village = new StartTitleTests.Village())
            using (new SavedPrefs(new string[0], JWWW.instance.uid + "_GuideComplete"))
            {
                // The hint prefab (NguiController's hint resource): its handler and the label the hint text goes in.
                Resources.AddAsset("JobsTutorial/Hint", EngineLoop.MakeAsset(() =>
                {
                    GameObject hint = new GameObject("Hint");
                    hint.AddComponent<UIPanel>();
                    hint.AddComponent<HintHandler>();
                    Child(hint, "Label").AddComponent<UILabel>();
                    return hint;
                }));
                // The guide was finished on this device and its end notice seen.
                PlayerPrefs.SetInt(JWWW.instance.uid + "_GuideComplete", 1);
                ChangeOnReadAll(village, "basicData", "GCNV", true);

                Main before = Main.instance;
                Main.instance.Reload();
                Assert.True(StepRestart(before, () => StartScene.VillageUp && Main.instance.hintSubController.IsActive(),
                    () => NguiController.instance.hintRes = "JobsTutorial/Hint"));

                // Of the two hints only the first is open: the village has a gold storage already.
                Transform hint = Hud("Hint");
                UILabel label = hint.GetComponentInChildren<UILabel>();
                string first = LocalizationTable.instance.GetString(LocalizationType.GameQualityCheckPopup_Desc);
                Assert.NotEmpty(first);
                Assert.Equal(first, label.text);
                Tap(hint, "OnToggle");
                Assert.True(Main.instance.hintSubController.isHintVisible);
                Tap(hint, "OnClickShowNextHintButton");
                Assert.Equal(first, label.text);
            }
        }
    }
}
