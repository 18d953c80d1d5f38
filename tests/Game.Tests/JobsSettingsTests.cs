using System;
using System.Collections.Generic;
using System.Linq;
using LocalizationSystem;
using MiniJSON;
using Player.Guide;
using Player.Hint;
using Player.Tutorial;
using RenriVo.AssistantSystem.DataUtility;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Controller.MainController;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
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
    /// Issue 15, job 15: the settings window (GlobalSettingWindow from the build HUD's settings button) keeps the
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
    }

    /// <summary>
    /// Issue 15, job 16: a player whose tutorial is not finished gets its first steps at the start, a player whose
    /// guide is not done gets the guide after the welcome notice, and one whose guide is done gets hints.
    /// </summary>
    [Collection("Engine")]
    public class JobsTutorialTests : JobsSettingsBase
    {
        const string TutorialScenePath = "JobsTutorial/TutorialScene";

        // The tutorial prefab: one child a step, named as TutorialControlTable names them, each with its configuration
        // and action. The intro shows its picture until the player taps its button; the next step waits for build mode.
        static GameObject MakeTutorialScene()
        {
            return EngineLoop.MakeAsset(() =>
            {
                GameObject scene = new GameObject("TutorialScene");
                scene.AddComponent<UIPanel>();
                GameObject intro = Step(scene, "Step01_Intro");
                TutorialConfiguration introConfig = intro.GetComponent<TutorialConfiguration>();
                introConfig.targetLabel = Child(intro, "Label").AddComponent<UILabel>();
                introConfig.targetTexture = Child(intro, "Picture").AddComponent<UITexture>();
                Child(intro, "Next").AddComponent<UIButtonMessage>();
                intro.AddComponent<TutorialActionOnPressButton>().staticButtonPath = "Hud/TutorialScene/Step01_Intro/Next";
                Step(scene, "Step02_EnterBuild").AddComponent<TutorialActionOnEnterMode>().mode = "BUILD";
                Step(scene, "Step03_SelectTownHall").AddComponent<TutorialActionOnSelectBg>().bgType = "TOWNHALL";
                return scene;
            });
        }

        static GameObject Step(GameObject scene, string name)
        {
            GameObject step = Child(scene, name);
            TutorialConfiguration config = step.AddComponent<TutorialConfiguration>();
            config.staticGuiToDeactivatePath = new List<string>();
            config.dynamicGuiPathToDeactivate = new List<string>();
            config.staticGuiButtonToDisableTouchPath = new List<string>();
            config.dynamicGuiButtonPathToDisableTouch = new List<string>();
            return step;
        }

        static Transform Hud(string path) { return NguiController.instance.transform.Find(path); }

        [Fact]
        public void NewPlayerGetsTheTutorialsFirstSteps()
        {
            using (new SavedPrefs(new[] { "TUTORIAL_PROGRESS" }, "TUTORIAL_PROGRESS0", "TUTORIAL_PROGRESS1", "TUTORIAL_PROGRESS2"))
            using (StartTitleTests.Village village = new StartTitleTests.Village())
            {
                Resources.AddAsset(TutorialScenePath, MakeTutorialScene());
                ChangeOnReadAll(village, "tutorialData", "IS_COMPLETE", false);

                // The player starts the game again, with the tutorial's references that the Main prefab and the NguiHud
                // scene hold (start/ sets none of them).
                Main before = Main.instance;
                Main.instance.Reload();
                Assert.True(StepRestart(before, () => Hud("Hud/TutorialScene/Step01_Intro") != null, () =>
                {
                    TutorialController tutorial = Main.instance.GetComponent<TutorialController>();
                    tutorial.tutorialScenePrefab = TutorialScenePath;
                    tutorial.tutorialUpArrowPrefab = "JobsTutorial/ArrowUp";
                    tutorial.tutorialDownArrowPrefab = "JobsTutorial/ArrowDown";
                    tutorial.tutorialLeftArrwPrefab = "JobsTutorial/ArrowLeft";
                    tutorial.tutorialNameForPreset1 = "Step02_EnterBuild";
                    NguiController.instance.tutorialHudParent = Hud("Hud");
                }));

                GameObject intro = Hud("Hud/TutorialScene/Step01_Intro").gameObject;
                Assert.True(Main.instance.tutorialController.enabled);
                Assert.Equal(Main.GameModeLoadingState.LOADING, Main.instance.gameModeLoadingState);
                Assert.False(NguiController.instance.buildHud.activeSelf);
                Assert.True(intro.activeInHierarchy);
                Assert.Equal("Tutorial_Intro", intro.GetComponent<TutorialConfiguration>().targetTexture.mainTexture.name);
                Assert.False(Hud("Hud/TutorialScene/Step02_EnterBuild").gameObject.activeSelf);
                Assert.False(Hud("Hud/TutorialScene/Step03_SelectTownHall").gameObject.activeSelf);

                Tap(Hud("Hud/TutorialScene/Step01_Intro/Next"), "OnClick");
                Assert.False(intro.activeSelf);
                Assert.True(Hud("Hud/TutorialScene/Step02_EnterBuild").gameObject.activeSelf);
                Assert.Equal("Step02_EnterBuild", PlayerPrefs.GetString("TUTORIAL_PROGRESS"));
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
