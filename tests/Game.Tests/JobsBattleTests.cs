using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameServer;
using Player.Bg;
using Player.Hero;
using Player.Troop;
using RenriVo.AssistantSystem.J;
using RenriVo.Controller;
using RenriVo.Controller.MainController;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Components.ListComponentUtility;
using RenriVo.GUI.Hud;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Windows;
using RenriVo.Manager;
using Start;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Attack: the battle window's attack button finds a match, the attack HUD's buttons and taps on the
    /// map deploy the troops and the hero, the battle runs until the enemy village is destroyed, and the
    /// result window shows while the result goes to the server.
    /// </summary>
    [Collection("Engine")]
    public class JobsAttackTests
    {
        // The later village (a hero in its temple) and the screens of an attack, up to the attack mode a match
        // found from the battle window's winning-streak tab starts: the attack button, its confirming popup,
        // and the server's match (the test's own enemy village 9001). What a test has the player do in the
        // village first runs before the battle window opens.
        internal static AttackHud EnterAttack(StartTitleTests.Village village, Action inVillage = null)
        {
            Battle.ModeScreens();
            Battle.LaterVillage(village);
            inVillage?.Invoke();
            AttackHud hud = Battle.AttackHud();
            JobsHost.AddWindow<BattleWindow>("GUIPrefabs/Windows/BattleWindow", Battle.FillBattleWindow);
            JobsHost.AddWindow<AttackBattleResultWindow>("GUIPrefabs/Windows/AttackBattleResultWindow", Battle.FillResultWindow);
            JobsHost.AddPopup<SystemTwoButtonPopup>("GUIPrefabs/Popup/SystemTwoButtonPopup");
            village.Server.testAnswer = (r, p) => r.path == "/game/winning_streak/matching"
                ? new KeyValuePair<int, Dictionary<string, object>>(0, new Dictionary<string, object> { { "enemyData", Battle.EnemyVillage(9001) } })
                : (KeyValuePair<int, Dictionary<string, object>>?)null;

            Battle.Tap(NguiController.instance.buildHud, "OnClickBattleWindowButton");
            BattleWindow battleWindow = Battle.Live<BattleWindow>();
            Battle.Tap(battleWindow.gameObject, "OnClickTabWinningStreakButton");
            Battle.Tap(battleWindow.gameObject, "OnClickAttackButton");
            Battle.Tap(Assert.IsType<SystemTwoButtonPopup>(PopupManager.instance.curPopup).gameObject, "OnClickFirstButton");

            AttackController attack = Main.instance.attackController;
            Assert.True(JobsHost.StepUntil(() => Main.instance.gameMode == Main.GameModeType.ATTACK
                && Main.instance.gameModeLoadingState == Main.GameModeLoadingState.LOAD_COMPLETE
                && attack.state == BattleController.StateType.NORMAL && JGUI.instance.isGameInputAllowed, 600), "attack mode: " + Main.instance.gameMode + " " + Main.instance.gameModeLoadingState);
            Assert.Contains(village.Server.Requests(), r => r.path == "/game/winning_streak/matching");
            return hud;
        }

        [Fact]
        public void Attack_MatchFoundTroopsAndHeroDeployed_BattleEndsResultShownAndSent()
        {
            using (var village = new StartTitleTests.Village())
            {
                AttackHud hud = EnterAttack(village);
                AttackController attack = Main.instance.attackController;
                Player.PlayerData me = Main.instance.myPlayerDataManager.playerData;
                Assert.Equal(9001, me.enemyPlayerData.userId);
                Assert.True(hud.gameObject.activeSelf);

                // The hero's button is pressed first; a tap on the map east of the builder's hut puts him down.
                Vector3 east = new Vector3(36.5f, 0f, -21.5f);
                JobsHost.TapMap(east);
                Assert.Equal(1, me.heroData.deployedHeroObjectCount);
                AttackDeployButton barbarians = hud.deploybuttonsUiGrid.GetComponentsInChildren<AttackDeployButton>(true).Single(b => b.deployTroopType == TroopType.BARBARIAN);
                Battle.Tap(barbarians.gameObject, "Process");
                for (int i = 0; i < 5; i++) JobsHost.TapMap(east);
                Assert.True(me.troopData.isAllTroopObjectsDeployed);
                Assert.Equal(5, me.troopData.deployedTroopObjects.Count(t => t.troopType == TroopType.BARBARIAN));
                Assert.Equal(BattleController.StateType.BATTLE, attack.state);

                // Each barbarian's own search takes the nearest building first: the hut, not the town hall.
                BgObject hut = me.enemyPlayerData.bgData.GetBgObject("2");
                List<TroopObject> deployed = me.troopData.deployedTroopObjects.Where(t => t.troopType == TroopType.BARBARIAN).ToList();
                Assert.True(JobsHost.StepUntil(() => deployed.All(t => t.compTroopObject.targetObject != null), 90));
                Assert.All(deployed, t => Assert.Same(hut, t.compTroopObject.targetObject));

                // The battle runs until both buildings fall: a win with every star, the result window shows
                // it and the result goes to the server.
                AttackBattleResultWindow result = null;
                Assert.True(JobsHost.StepUntil(() => (result = Battle.Live<AttackBattleResultWindow>()) != null
                    && village.Server.Requests().Exists(r => r.path == "/game/winning_streak/attackend"), 6000), "battle " + attack.state + " " + me.enemyPlayerData.bgData.destroyedRate);
                Assert.Equal(BattleController.StateType.WIN, attack.state);
                Assert.Equal("100%", result.destroyedRateLabel.text);
                Assert.True(result.resultGo[0].activeSelf);
                Server.Received sent = village.Server.Requests().Find(r => r.path == "/game/winning_streak/attackend");
                Assert.Equal(9001L, Convert.ToInt64(sent.data["matching_uid"]));
                Assert.Equal(100L, Convert.ToInt64(sent.data["destruction_rate"]));
                Dictionary<string, object> destroyed = (Dictionary<string, object>)sent.data["destructionBgData"];
                Assert.Equal(new[] { "101", "501" }, destroyed.Keys.OrderBy(k => k));
            }
        }

        // When the read of the troops and heroes before the match fails, the village comes back
        // instead of the attack's loading screen staying up.
        [Fact]
        public void Attack_TroopReadFails_VillageComesBack()
        {
            using (var village = new StartTitleTests.Village())
            {
                Battle.ModeScreens();
                Battle.LaterVillage(village);
                JobsHost.AddWindow<BattleWindow>("GUIPrefabs/Windows/BattleWindow", Battle.FillBattleWindow);
                JobsHost.AddPopup<SystemTwoButtonPopup>("GUIPrefabs/Popup/SystemTwoButtonPopup");
                village.Server.testAnswer = (r, p) => r.path == "/game/partialread"
                    ? new KeyValuePair<int, Dictionary<string, object>>(1, null) : (KeyValuePair<int, Dictionary<string, object>>?)null;
                Battle.Tap(NguiController.instance.buildHud, "OnClickBattleWindowButton");
                BattleWindow battleWindow = Battle.Live<BattleWindow>();
                Battle.Tap(battleWindow.gameObject, "OnClickTabWinningStreakButton");
                Battle.Tap(battleWindow.gameObject, "OnClickAttackButton");
                Battle.Tap(Assert.IsType<SystemTwoButtonPopup>(PopupManager.instance.curPopup).gameObject, "OnClickFirstButton");
                FieldInfo loading = typeof(NguiController).GetField("_loadingType", BindingFlags.Instance | BindingFlags.NonPublic);
                Assert.True(JobsHost.StepUntil(() => village.Server.Requests().Exists(r => r.path == "/game/partialread"), 600));
                Assert.True(JobsHost.StepUntil(() => Main.instance.gameMode == Main.GameModeType.BUILD
                    && Main.instance.gameModeLoadingState == Main.GameModeLoadingState.LOAD_COMPLETE
                    && (NguiController.LoadingType)loading.GetValue(NguiController.instance) == NguiController.LoadingType.NONE, 600),
                    "loading: " + loading.GetValue(NguiController.instance) + " " + Main.instance.gameModeLoadingState);
            }
        }
    }

    /// <summary>
    /// Missions: the battle window's mission tab opens the mission window, where a mission's button and
    /// the start button begin the attack mission (its enemy village read from the shipped preset) or the
    /// defense mission; the Hades mission starts from its own battle window.
    /// </summary>
    [Collection("Engine")]
    public class JobsMissionTests
    {
        // Up to the mission window of the later village (or the new player's), as the player opens it from the
        // battle window.
        static MissionWindow OpenMissionWindow(StartTitleTests.Village village, bool later = true)
        {
            Battle.ModeScreens();
            if (later) Battle.LaterVillage(village);
            JobsHost.AddWindow<BattleWindow>("GUIPrefabs/Windows/BattleWindow", Battle.FillBattleWindow);
            JobsHost.AddWindow<MissionWindow>("GUIPrefabs/Windows/MissionWindow", Battle.FillMissionWindow);
            Battle.Tap(NguiController.instance.buildHud, "OnClickBattleWindowButton");
            BattleWindow battleWindow = Battle.Live<BattleWindow>();
            Battle.Tap(battleWindow.gameObject, "OnClickTabMissionButton");
            Battle.Tap(battleWindow.gameObject, "OnClickMissionButton");
            MissionWindow missionWindow = Battle.Live<MissionWindow>();
            Assert.NotNull(missionWindow);
            return missionWindow;
        }

        static void StartMission(MissionWindow window, string id)
        {
            MissionButton button = window.GetComponentsInChildren<MissionButton>(true).Single(b => b.missionId == id);
            Battle.Tap(button.gameObject, "OnClickMissionButton");
            Assert.True(window.missionStartButtonGo.activeSelf);
            Battle.Tap(window.gameObject, "OnClickActivateMissionButton");
        }

        [Fact]
        public void Mission_AttackMissionStartsOnThePresetVillage()
        {
            // The new player, the first mission not yet played.
            string newPlayer = System.IO.File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "NewPlayer.json"));
            using (var village = new StartTitleTests.Village(newPlayer))
            {
                AttackHud hud = Battle.AttackHud();
                MissionWindow window = OpenMissionWindow(village, false);
                int nectar = Main.instance.myPlayerDataManager.playerData.bgData.totalNectar, since = village.Server.Requests().Count;

                StartMission(window, "M1001");

                AttackController attack = Main.instance.attackController;
                Assert.True(JobsHost.StepUntil(() => Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION
                    && Main.instance.gameModeLoadingState == Main.GameModeLoadingState.LOAD_COMPLETE
                    && attack.state == BattleController.StateType.NORMAL && JGUI.instance.isGameInputAllowed, 600), "mission: " + Main.instance.gameMode + " " + Main.instance.gameModeLoadingState);
                Assert.Equal("M1001", attack.currentMissionTable.id);
                Player.PlayerData enemy = Main.instance.myPlayerDataManager.playerData.enemyPlayerData;
                Assert.Equal(999, enemy.userId);
                Assert.NotNull(enemy.bgData.cachedBgTownHall.compBgObject);
                Assert.Single(enemy.bgData.cachedBgGoldStorages);
                Assert.True(hud.gameObject.activeSelf);
                Assert.True(hud.missionTitleLabel.gameObject.activeSelf);
                Assert.Equal("The first raid", hud.missionTitleLabel.text);

                // The preset's nectar storage holds the mission's nectar; the player's five barbarians take the
                // village and the player gets it.
                Assert.Equal(500, enemy.bgData.totalNectar);
                Battle.Tap(hud.deploybuttonsUiGrid.GetComponentsInChildren<AttackDeployButton>(true).Single(b => b.deployTroopType == TroopType.BARBARIAN).gameObject, "Process");
                for (int i = 0; i < 5; i++) JobsHost.TapMap(new Vector3(36.5f, 0f, -21.5f));
                MissionWindow result = null;
                Assert.True(JobsHost.StepUntil(() => (result = Battle.Live<MissionWindow>()) != null, 6000), "mission " + attack.state + " " + enemy.bgData.destroyedRate);
                Assert.Equal(BattleController.StateType.WIN, attack.state);
                Battle.Tap(result.gameObject, "OnClickReturnButton");
                Assert.True(JobsHost.StepUntil(() => StartScene.VillageUp, 900));
                Assert.Equal(nectar + 500, Main.instance.myPlayerDataManager.playerData.bgData.totalNectar);
                Assert.True(JobsHost.StepUntil(() => JobsVillage.Logs(village, since).Any(l => JobsVillage.Code(l) == (int)ActionLogType.MISSION_ATTACK_END), 3000));
                Assert.Equal(500, Convert.ToInt32(JobsVillage.Data(JobsVillage.Logs(village, since).Single(l => JobsVillage.Code(l) == (int)ActionLogType.MISSION_ATTACK_END))["ACQUIRED_NECTAR"]));
            }
        }

        // Won: five barbarians go down on the first wave as it comes in, and five where the second comes in,
        // and every wave's troops die. Lost: three barbarians by the town hall take the first wave, but the
        // second outlasts its wave's time limit.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Mission_DefenseMissionStartsAndItsFirstWaveComes(bool won)
        {
            using (var village = new StartTitleTests.Village())
            {
                DefenseHud hud = Battle.DefenseHud();
                ((Dictionary<string, object>)((Dictionary<string, object>)village.Server.GetPlayer(JWWW.instance.uid).state["troopData"])["TROOPOBJECTS"])["BARBARIAN"] = 10;
                MissionWindow window = OpenMissionWindow(village);

                StartMission(window, "M1002");

                DefenseMissionController defense = Main.instance.defenseMissionController;
                Assert.True(JobsHost.StepUntil(() => Main.instance.gameMode == Main.GameModeType.DEFENSE_MISSION
                    && Main.instance.gameModeLoadingState == Main.GameModeLoadingState.LOAD_COMPLETE && JGUI.instance.isGameInputAllowed, 600), "mission: " + Main.instance.gameMode + " " + Main.instance.gameModeLoadingState);
                Assert.Equal("M1002", defense.currentMissionTable.id);
                Assert.True(hud.gameObject.activeSelf);
                // The player's own village is defended, with the hero of its temple; the first wave (three
                // barbarians of the mission's table) comes in once the battle begins.
                Player.PlayerData me = Main.instance.myPlayerDataManager.playerData;
                Assert.NotNull(me.bgData.cachedBgTownHall.compBgObject);
                Assert.Single(defense.heroObjectsInHeroTemple);
                List<TroopObject> enemies = me.enemyPlayerData.troopData.deployedTroopObjects;
                Assert.True(JobsHost.StepUntil(() => defense.state == BattleController.StateType.BATTLE && enemies.Count == 3, 300), "defense " + defense.state + " " + enemies.Count);
                // The wave label names the wave and the mission's wave count.
                Assert.True(JobsHost.StepUntil(() => hud.waveLabel.text == "Wave 1/2", 30), hud.waveLabel.text);
                int since = village.Server.Requests().Count;

                AttackDeployButton barbarians = hud.deploybuttonsUiGrid.GetComponentsInChildren<AttackDeployButton>(true).Single(b => b.deployTroopType == TroopType.BARBARIAN);
                Battle.Tap(barbarians.gameObject, "Process");
                Vector3 first = won ? enemies[0].position : me.bgData.cachedBgTownHall.position + new Vector3(-3f, 0f, 0f);
                for (int i = 0; i < (won ? 5 : 3); i++) JobsHost.TapMap(first);
                // The first wave falls and the second begins; its two barbarians come in at its sector twenty
                // seconds later, ten before its time limit.
                Assert.True(JobsHost.StepUntil(() => hud.waveLabel.text == "Wave 2/2", 1500), hud.waveLabel.text + " " + enemies.Count);
                if (won)
                {
                    // Barbarians put down on them as they walk off catch them only where they stop, at the hero or a
                    // building; five waiting in the wave's sector are nearer, so the two go for them and fall there.
                    Vector3 comingIn = defense.deploySectorList[defense.listCDefenseMissionWave.First(w => w.wave == 1).deploySector];
                    for (int i = 0; i < 5; i++) JobsHost.TapMap(comingIn);
                    Assert.True(me.troopData.isAllTroopObjectsDeployed);
                }
                Assert.True(JobsHost.StepUntil(() => enemies.Count == 5, 900), "wave " + defense.currentWave + " " + enemies.Count);

                // The battle ends, and after the end's pause the mission window shows the result.
                MissionWindow result = null;
                Assert.True(JobsHost.StepUntil(() => (result = Battle.Live<MissionWindow>()) != null, 1500), "defense " + defense.state + " " + me.enemyPlayerData.troopData.deadTroopObjectCount);
                Assert.Equal(won ? BattleController.StateType.WIN : BattleController.StateType.LOSE, defense.state);
                Assert.Equal(won, result.missionSuccessFrameGo.activeSelf);
                Assert.Equal(!won, result.missionFailedFrameGo.activeSelf);
                Assert.Equal(won, me.missionData.GetMissionProgressInfo("M1002").isComplete);
                if (!won)
                {
                    // Lost with the town hall standing: the two of the second wave were still alive.
                    Assert.True(me.bgData.cachedBgTownHall.isAlive);
                    Assert.Equal(3, me.enemyPlayerData.troopData.deadTroopObjectCount);
                }

                // Back home, the mission's end goes to the server with the next sync.
                Battle.Tap(result.gameObject, "OnClickReturnButton");
                Assert.True(JobsHost.StepUntil(() => StartScene.VillageUp, 900));
                Assert.True(JobsHost.StepUntil(() => JobsVillage.Logs(village, since).Any(l => JobsVillage.Code(l) == (int)ActionLogType.MISSION_DEFENSE_END), 3000));
                Dictionary<string, object> end = JobsVillage.Data(JobsVillage.Logs(village, since).Single(l => JobsVillage.Code(l) == (int)ActionLogType.MISSION_DEFENSE_END));
                Assert.Equal("M1002", end["MISSION_ID"]);
                Assert.Equal(won ? 100 : 55, Convert.ToInt32(end["DESTROY_RATE"]));
            }
        }

        // The Hades mission's deploy bar: a tap on a troop button and then on the map puts down that kind,
        // each kind in turn; a tap on the hero's button and then on the map puts the hero down.
        [Fact]
        public void Mission_HadesMissionDeploysTheTroopKindAndTheHeroTapped()
        {
            using (var village = new StartTitleTests.Village())
            {
                ((Dictionary<string, object>)((Dictionary<string, object>)village.Server.GetPlayer(JWWW.instance.uid).state["troopData"])["TROOPOBJECTS"])["ARCHER"] = 5;
                Battle.ModeScreens();
                Battle.LaterVillage(village);
                HadesMissionHud hud = Battle.HadesHud();
                JobsHost.AddWindow<HadesMissionBattleWindow>("GUIPrefabs/Windows/HadesMissionBattleWindow", w =>
                {
                    w.battleWindowComponents = Battle.HeroSlots(w.gameObject);
                    w.troopGridContentPrefab = JobsHost.Prefab<TroopComponent>("TroopRow");
                    w.armyShipTroopsGrid.transform.SetParent(JobsHost.Many<UIDraggablePanel>(w.gameObject, "TroopPanel", 1)[0].transform, false);
                });
                HadesMissionController hades = Main.instance.hadesMissionController;
                HadesMissionBattleWindow window = WindowManager.instance.PushWindow<HadesMissionBattleWindow>("H1001");
                Battle.Tap(window.gameObject, "OnClickAttackButton");
                Assert.True(JobsHost.StepUntil(() => Main.instance.gameMode == Main.GameModeType.HADES_MISSION
                    && Main.instance.gameModeLoadingState == Main.GameModeLoadingState.LOAD_COMPLETE && JGUI.instance.isGameInputAllowed, 600), "hades: " + Main.instance.gameMode + " " + Main.instance.gameModeLoadingState);
                Assert.True(JobsHost.StepUntil(() => hades.state == BattleController.StateType.BATTLE, 600), "hades " + hades.state);

                Player.PlayerData me = Main.instance.myPlayerDataManager.playerData;
                Vector3 east = new Vector3(36.5f, 0f, -40.5f);
                AttackDeployButton[] troopButtons = hud.deploybuttonsUiGrid.GetComponentsInChildren<AttackDeployButton>(true);
                foreach (TroopType kind in new[] { TroopType.ARCHER, TroopType.BARBARIAN })
                {
                    Battle.Tap(troopButtons.Single(b => b.deployTroopType == kind).gameObject, "Process");
                    JobsHost.TapMap(east);
                    Assert.Equal(1, me.troopData.deployedTroopObjects.Count(t => t.troopType == kind));
                }
                Assert.Equal(2, me.troopData.deployedTroopObjects.Count);
                Assert.Equal(0, me.heroData.deployedHeroObjectCount);

                // The hero is the temple's knight, whom the battle window sent out.
                AttackDeployButton heroButton = hud.heroDeployButtons[0];
                Assert.Equal("knight_man_1", heroButton.currentHeroObject.heroProductTable.id);
                Battle.Tap(heroButton.gameObject, "Process");
                Assert.Same(heroButton.currentHeroObject, hades.selectedHero);
                JobsHost.TapMap(east);
                Assert.Equal(1, me.heroData.deployedHeroObjectCount);
                Assert.True(heroButton.currentHeroObject.isDeployed);
                Assert.Equal(2, me.troopData.deployedTroopObjects.Count);
            }
        }

        [Fact]
        public void Mission_HadesMissionStartsFromItsBattleWindow()
        {
            using (var village = new StartTitleTests.Village())
            {
                Battle.ModeScreens();
                Battle.LaterVillage(village);
                HadesMissionHud hud = Battle.HadesHud();
                JobsHost.AddWindow<HadesMissionBattleWindow>("GUIPrefabs/Windows/HadesMissionBattleWindow", w =>
                {
                    w.battleWindowComponents = Battle.HeroSlots(w.gameObject);
                    w.troopGridContentPrefab = JobsHost.Prefab<TroopComponent>("TroopRow");
                    w.armyShipTroopsGrid.transform.SetParent(JobsHost.Many<UIDraggablePanel>(w.gameObject, "TroopPanel", 1)[0].transform, false);
                });
                // The special mission window opens this window with the Hades mission the server has open.
                string missionId = null;
                NetworkManager.instance.RequestHadesMissionStartData((error, data) => missionId = ((Dictionary<string, object>)data)["hadesMID"] as string);
                Assert.True(JobsHost.StepUntil(() => missionId != null));
                Assert.Equal("H1001", missionId);
                HadesMissionBattleWindow window = WindowManager.instance.PushWindow<HadesMissionBattleWindow>(missionId);
                Battle.Tap(window.gameObject, "OnClickAttackButton");

                HadesMissionController hades = Main.instance.hadesMissionController;
                Assert.True(JobsHost.StepUntil(() => Main.instance.gameMode == Main.GameModeType.HADES_MISSION
                    && Main.instance.gameModeLoadingState == Main.GameModeLoadingState.LOAD_COMPLETE && JGUI.instance.isGameInputAllowed, 600), "hades: " + Main.instance.gameMode + " " + Main.instance.gameModeLoadingState);
                Assert.Equal("H1001", hades.hadesMissionId);
                Assert.True(hud.gameObject.activeSelf);
                Assert.Contains(village.Server.Requests(), r => r.path == "/mission/hades/read");

                // After Hades' talk the battle begins: Hades stands at his island's spot, and the mission's
                // first monsters (four, at five seconds) come down.
                BossHeroObject boss = hades.hadesHeroObject;
                Assert.True(JobsHost.StepUntil(() => hades.state == BattleController.StateType.BATTLE && boss.compHeroObject != null, 600), "hades " + hades.state);
                Assert.Equal(new Vector3(22f, 0f, -14f), boss.position);
                Player.PlayerData enemy = Main.instance.myPlayerDataManager.playerData.enemyPlayerData;
                Assert.True(JobsHost.StepUntil(() => enemy.troopData.deployedTroopObjects.Count(t => t.troopProductTable.id == 11) >= 4, 600),
                    "monsters " + enemy.troopData.deployedTroopObjects.Count);
            }
        }

        // Two Hades missions whose line deploy rows both use line 1 and object 1: each mission gets its own line
        // table, with its own troops.
        [Fact]
        public void Mission_HadesLineDeployTableKeepsEachMissionsLine()
        {
            using (var village = new StartTitleTests.Village())
            {
                var lines = Player.Mission.HadesMissionLineDeployTable.Parse("missionId\tobjectLineIndex\tobjectIndex\trandom\ttroopProductId\tDeployCount\n"
                    + "H1001\t1\t1\t2\t11\t2\nH1002\t1\t1\t2\t12\t1\n");
                Assert.Equal(11, lines["H1001"].Single().hadesMissionLineDeployList.Single().troopProductId);
                Assert.Equal(12, lines["H1002"].Single().hadesMissionLineDeployList.Single().troopProductId);
            }
        }
    }

    /// <summary>
    /// Training battle: the building menu's training button opens the training window; the troops taken on
    /// board, its attack button and the confirming popup pay the nectar and start a battle on the player's
    /// own village, which the HUD's end button ends with the training result.
    /// </summary>
    [Collection("Engine")]
    public class JobsTrainingTests
    {
        [Fact]
        public void Training_SelfAttackPaysNectarAndFightsTheOwnVillage()
        {
            using (var village = new StartTitleTests.Village())
            {
                Battle.ModeScreens();
                Battle.LaterVillage(village);
                TrainingHud hud = Battle.TrainingHud();
                JobsHost.AddWindow<TrainingBattleWindow>("GUIPrefabs/Windows/TrainingBattleWindow", w =>
                {
                    w.battleWindowHeroComponents = Battle.HeroSlots(w.gameObject);
                    w.troopGridContentPrefab = JobsHost.Prefab<TroopComponent>("TroopRow", row => row.gameObject.AddComponent<SelectTroopListButtonMsgHandler>());
                    w.selectTroopsGrid.transform.SetParent(JobsHost.Many<UIDraggablePanel>(w.gameObject, "TroopPanel", 1)[0].transform, false);
                });
                JobsHost.AddPopup<TwoButtonPopup>("GUIPrefabs/Popup/TwoButtonPopup");
                JobsHost.AddWindow<TrainingResultWindow>("GUIPrefabs/Windows/TrainingResultWindow", w =>
                {
                    w.troopComponentPrefab = JobsHost.Prefab<BattleLogTroopComponent>("DeployedTroop");
                    w.heroComponentPrefab = JobsHost.Prefab<BattleLogHeroComponent>("DeployedHero");
                });
                Player.PlayerData me = Main.instance.myPlayerDataManager.playerData;
                int nectar = me.bgData.totalNectar;
                int price = me.bgData.cachedBgTownHall.bgProductTable.capacity;

                Battle.Tap(NguiController.instance.bgMenuUi.gameObject, "OnClickTrainingButton");
                TrainingBattleWindow window = Battle.Live<TrainingBattleWindow>();
                Assert.NotNull(window);
                // Three barbarians are taken on board from the troop list.
                SelectTroopListButtonMsgHandler barbarian = window.selectTroopsGrid.GetComponentsInChildren<SelectTroopListButtonMsgHandler>(true).Single(b => b.troopType == TroopType.BARBARIAN);
                for (int i = 0; i < 3; i++) Battle.Tap(barbarian.gameObject, "OnClickTroopButton");
                Assert.Equal("3/" + me.bgData.totalTroopCapacity, window.armyShipTroopCountLabel.text);
                Battle.Tap(window.gameObject, "OnClickAttackButton");
                TwoButtonPopup confirm = Assert.IsType<TwoButtonPopup>(PopupManager.instance.curPopup);
                Battle.Tap(confirm.gameObject, "OnClickFirstButton");
                Assert.Equal(nectar - price, me.bgData.totalNectar);

                TrainingController training = Main.instance.trainingController;
                Assert.True(JobsHost.StepUntil(() => Main.instance.gameMode == Main.GameModeType.TRAINING
                    && Main.instance.gameModeLoadingState == Main.GameModeLoadingState.LOAD_COMPLETE
                    && training.state == BattleController.StateType.NORMAL && JGUI.instance.isGameInputAllowed, 600), "training: " + Main.instance.gameMode + " " + Main.instance.gameModeLoadingState);
                Assert.True(hud.gameObject.activeSelf);
                Player.PlayerData trainer = Main.instance.myPlayerDataManager.playerData;
                Assert.Equal(9, trainer.enemyPlayerData.bgData.GetAllBgObjectsToList().Count);
                Assert.NotNull(trainer.enemyPlayerData.bgData.cachedBgTownHall.compBgObject);
                Assert.Equal(3, training.troopCounts[TroopType.BARBARIAN]);

                // Two taps south of the village put two of them down; the end button ends the battle (after
                // its popup) and the training result shows.
                Vector3 south = new Vector3(20.5f, 0f, -40.5f);
                JobsHost.TapMap(south);
                JobsHost.TapMap(south);
                Assert.Equal(1, training.troopCounts[TroopType.BARBARIAN]);
                Assert.Equal(BattleController.StateType.BATTLE, training.state);
                Battle.Tap(hud.gameObject, "OnClickEndBattleButton");
                Battle.Tap(Assert.IsType<TwoButtonPopup>(PopupManager.instance.curPopup).gameObject, "OnClickFirstButton");
                TrainingResultWindow result = null;
                Assert.True(JobsHost.StepUntil(() => (result = Battle.Live<TrainingResultWindow>()) != null, 300), "training " + training.state);
                JobsHost.StepUntil(() => false, 5);
                BattleLogTroopComponent deployed = Assert.Single(result.deployedUnitGridGo.GetComponentsInChildren<BattleLogTroopComponent>(true));
                Assert.Equal("x2", deployed.troopCountLabel.text);
                Assert.Equal("TroopCircleButton_barbarianSmall", deployed.troopThumb.spriteName);
            }
        }
    }

    /// <summary>
    /// Replay: an attack ended early is kept by the server with its recorded replay; back home, the battle
    /// log's attack tab lists it and its replay button plays it back in the replay mode.
    /// </summary>
    [Collection("Engine")]
    public class JobsReplayTests
    {
        [Fact]
        public void Replay_BattleLogReplaysTheAttackAsRecorded()
        {
            using (var village = new StartTitleTests.Village())
            {
                // A premium summon (the stand-in's draw) gives knight_woman; placed in the hero temple, she goes
                // to the attack in the knight's stead.
                HeroObject summoned = null;
                AttackHud attackHud = JobsAttackTests.EnterAttack(village, () =>
                {
                    Player.PlayerData me = Main.instance.myPlayerDataManager.playerData;
                    Assert.True(me.heroData.SummonHero(true, hero => summoned = hero, true));
                    Assert.True(JobsHost.StepUntil(() => summoned != null, 300));
                    BgHeroTemple temple = me.bgData.cachedBgHeroTemple[0];
                    temple.currentHero.currentBgHeroTemple = null;
                    summoned.currentBgHeroTemple = temple;
                });
                Assert.Equal("knight_woman_1", summoned.heroProductTable.id);
                JobsHost.AddPopup<TwoButtonPopup>("GUIPrefabs/Popup/TwoButtonPopup");
                JobsHost.AddWindow<BattlelogWindow>("GUIPrefabs/Windows/BattlelogWindow", w => w.battleLogComponentPrefab = JobsHost.Prefab<BattlelogComponent>("BattleLog", row => JobsHost.Objects(row.infoButton, "Icon", 1)));
                ReplayHud replayHud = JobsHost.AddHud<ReplayHud>("Replay Hud");
                JobsHost.Fill(replayHud);

                // She and two barbarians go down east of the hut; the end button and its popup end the battle at once.
                JobsHost.TapMap(new Vector3(36.5f, 0f, -21.5f));
                Assert.Equal(1, Main.instance.myPlayerDataManager.playerData.heroData.deployedHeroObjectCount);
                AttackDeployButton barbarians = attackHud.deploybuttonsUiGrid.GetComponentsInChildren<AttackDeployButton>(true).Single(b => b.deployTroopType == TroopType.BARBARIAN);
                Battle.Tap(barbarians.gameObject, "Process");
                JobsHost.TapMap(new Vector3(36.5f, 0f, -21.5f));
                JobsHost.TapMap(new Vector3(36.5f, 0f, -22.5f));
                Battle.Tap(attackHud.gameObject, "OnClickEndBattleButton");
                Battle.Tap(Assert.IsType<TwoButtonPopup>(PopupManager.instance.curPopup).gameObject, "OnClickFirstButton");
                AttackBattleResultWindow result = null;
                Assert.True(JobsHost.StepUntil(() => (result = Battle.Live<AttackBattleResultWindow>()) != null
                    && village.Server.Requests().Exists(r => r.path == "/game/winning_streak/attackend"), 600));
                Battle.Tap(result.gameObject, "OnClickReturnHomeButton");
                Assert.True(JobsHost.StepUntil(() => StartScene.VillageUp, 900));

                Battle.Tap(NguiController.instance.buildHud, "OnClickBattleLogButton");
                BattlelogWindow log = Battle.Live<BattlelogWindow>();
                Battle.Tap(log.gameObject, "OnClickAttackLogTab");
                BattlelogComponent entry = Assert.Single(log.attackLogGrid.GetComponentsInChildren<BattlelogComponent>(true));
                Battle.Tap(entry.gameObject, "OnReplayButtonClick");

                ReplayController replay = Main.instance.replayController;
                Assert.True(JobsHost.StepUntil(() => Main.instance.gameMode == Main.GameModeType.REPLAY
                    && Main.instance.gameModeLoadingState == Main.GameModeLoadingState.LOAD_COMPLETE && replayHud.gameObject.activeSelf, 600), "replay: " + Main.instance.gameMode + " " + Main.instance.gameModeLoadingState);
                Assert.Equal(9001, replay.defenderPlayerData.userId);
                // The recorded deploys come back: the summoned hero and the two barbarians walk again.
                Assert.True(JobsHost.StepUntil(() => replay.attackerPlayerData.troopData.deployedTroopObjects.Count(t => t.troopType == TroopType.BARBARIAN) == 2
                    && replay.attackerPlayerData.heroData.deployedHeroObjectCount == 1, 300), "replayed " + replay.attackerPlayerData.troopData.deployedTroopObjects.Count);
                Assert.Equal(summoned.id, replay.attackerPlayerData.heroData.deployedHeroObjects.Single().id);
            }
        }

        // A battle log whose replay file is gone: the replay's error popup takes the player back to the village.
        [Fact]
        public void Replay_ReplayFileGone_PopupReturnsToVillage()
        {
            using (var village = new StartTitleTests.Village())
            {
                Battle.ModeScreens();
                JobsHost.AddPopup<SystemOneButtonPopup>("GUIPrefabs/Popups/SystemOneButtonPopup");
                JobsHost.AddWindow<BattlelogWindow>("GUIPrefabs/Windows/BattlelogWindow", w => w.battleLogComponentPrefab = JobsHost.Prefab<BattlelogComponent>("BattleLog", row => JobsHost.Objects(row.infoButton, "Icon", 1)));
                string gone = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "replay-gone-" + Guid.NewGuid().ToString("N") + ".txt");
                Dictionary<string, object> state = village.Server.GetPlayer(JWWW.instance.uid).state;
                state["battleLogData"] = new Dictionary<string, object> { { "BATTLELOGS", new List<object> { new Dictionary<string, object> {
                    { "battle_id", 1 }, { "BATTLESTARTTIME", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }, { "ENEMYUID", 9001 }, { "ENEMYLV", 1 },
                    { "ISDEFENSELOG", false }, { "DESTROYEDRATE", 100 }, { "STARSFROMBATTLE", 3 }, { "MARBLE", 0 }, { "TROPHY", 0 },
                    { "DEPLOY_COUNTS", new List<object>() }, { "DEPLOY_HEROINFO", new List<object>() },
                    { "REPLAY_URL", new Uri(gone).AbsoluteUri }, { "EXPIRATIONTIME", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + 7 * 86400000L } } } } };
                NetworkManager.instance.RequestReadAll((error, data) => Main.instance.buildController.Exit(Main.GameModeType.BUILD,
                    new Dictionary<string, object> { { "PLAYER_DATA", data }, { "IS_ZOOM", false } }));
                Assert.True(JobsHost.StepUntil(() => StartScene.VillageUp && Main.instance.myPlayerDataManager.playerData.battleLogData.Count == 1, 900));

                Battle.Tap(NguiController.instance.buildHud, "OnClickBattleLogButton");
                BattlelogWindow log = Battle.Live<BattlelogWindow>();
                Battle.Tap(log.gameObject, "OnClickAttackLogTab");
                Battle.Tap(Assert.Single(log.attackLogGrid.GetComponentsInChildren<BattlelogComponent>(true)).gameObject, "OnReplayButtonClick");
                SystemOneButtonPopup error = null;
                Assert.True(JobsHost.StepUntil(() => PopupManager.instance.IsPopupActive() && (error = PopupManager.instance.curPopup as SystemOneButtonPopup) != null, 600), "replay: " + Main.instance.gameMode + " " + Main.instance.gameModeLoadingState);
                Assert.Equal(Main.GameModeType.REPLAY, Main.instance.gameMode);

                Battle.Tap(error.gameObject, "OnClickOkButton");
                Assert.True(JobsHost.StepUntil(() => StartScene.VillageUp, 900), "back: " + Main.instance.gameMode + " " + Main.instance.gameModeLoadingState);
            }
        }

        // A winning-streak battle in the battle log: its row shows the winning-streak marker, not the trophy one.
        [Fact]
        public void Replay_WinningStreakLogShowsTheWinningStreakMarker()
        {
            using (var village = new StartTitleTests.Village())
            {
                Battle.ModeScreens();
                JobsHost.AddWindow<BattlelogWindow>("GUIPrefabs/Windows/BattlelogWindow", w => w.battleLogComponentPrefab = JobsHost.Prefab<BattlelogComponent>("BattleLog", row => JobsHost.Objects(row.infoButton, "Icon", 1)));
                Dictionary<string, object> state = village.Server.GetPlayer(JWWW.instance.uid).state;
                state["battleLogData"] = new Dictionary<string, object> { { "BATTLELOGS", new List<object> { new Dictionary<string, object> {
                    { "battle_id", 1 }, { "BATTLESTARTTIME", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }, { "ENEMYUID", 9001 }, { "ENEMYLV", 1 },
                    { "ISDEFENSELOG", false }, { "DESTROYEDRATE", 100 }, { "STARSFROMBATTLE", 3 }, { "MARBLE", 0 }, { "TROPHY", 0 }, { "MODE", "WinningStreakChallenge" },
                    { "DEPLOY_COUNTS", new List<object>() }, { "DEPLOY_HEROINFO", new List<object>() },
                    { "REPLAY_URL", "" }, { "EXPIRATIONTIME", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + 7 * 86400000L } } } } };
                NetworkManager.instance.RequestReadAll((error, data) => Main.instance.buildController.Exit(Main.GameModeType.BUILD,
                    new Dictionary<string, object> { { "PLAYER_DATA", data }, { "IS_ZOOM", false } }));
                Assert.True(JobsHost.StepUntil(() => StartScene.VillageUp && Main.instance.myPlayerDataManager.playerData.battleLogData.Count == 1, 900));

                Battle.Tap(NguiController.instance.buildHud, "OnClickBattleLogButton");
                BattlelogWindow log = Battle.Live<BattlelogWindow>();
                Battle.Tap(log.gameObject, "OnClickAttackLogTab");
                BattlelogComponent entry = Assert.Single(log.attackLogGrid.GetComponentsInChildren<BattlelogComponent>(true));
                Assert.True(entry.winningStreakGo.activeSelf);
                Assert.False(entry.hermesTrophyGo.activeSelf);
            }
        }
    }

    /// <summary>What the battle jobs share: the HUDs and windows as their prefabs hold them, taps, and the data.</summary>
    file static class Battle
    {
        // What a change of mode shows (JobsHost.ModeScreens), with what the battle modes read besides.
        public static void ModeScreens()
        {
            JobsHost.ModeScreens();
            // The battle modes' resources, as the Main prefab's controllers name them.
            foreach (BattleController mode in new BattleController[] { Main.instance.attackController, Main.instance.trainingController, Main.instance.defenseMissionController, Main.instance.hadesMissionController })
            {
                mode.sceneryResourcePath = mode.sceneryResourcePath ?? "System/Bg/Scenery/Scenery_EnemySky";
                mode.bgIslandCoverCloudResourcePath = mode.bgIslandCoverCloudResourcePath ?? "System/Bg/Scenery/CoverCloud";
                mode.jEffectResourcePath = mode.jEffectResourcePath ?? "Effect/JEffect_Attack_Prefab";
                mode.attackerGuildMarkMatrial = mode.attackerGuildMarkMatrial ?? "System/GuildMark/Attacker";
                mode.defenderGuildMarkMatrial = mode.defenderGuildMarkMatrial ?? "System/GuildMark/Defender";
            }
            // The islands of the mission maps (scenery only: blank objects).
            Main.instance.quarterMapSubController.missionIslandInspectorGo = "System/Bg/Island/MissionIsland";
            Main.instance.quarterMapSubController.hadesMissionIslandInspectorGo = "System/Bg/Island/HadesMissionIsland";
            // Hades' island names the spot where he stands, north of his town hall.
            GameObject hadesIsland = EngineLoop.MakeAsset(() =>
            {
                GameObject island = new GameObject("HadesMissionIsland");
                new GameObject("HadesPos").transform.SetParent(island.transform, false);
                island.transform.Find("HadesPos").localPosition = new Vector3(22f, 0f, -14f);
                return island;
            });
            Resources.AddAsset("System/Bg/Island/HadesMissionIsland", hadesIsland);
            Resources.AddAsset("System/Bg/Island/HadesMissionIsland_halftexture", hadesIsland);
            // The pools shots and pooled effects are spawned from.
            if (JPool.instance == null) new GameObject("JPool").AddComponent<JPool>();
            // The effects a battle plays: the marker over a targeted enemy (the others play nothing here).
            Resources.AddAsset("Effect/JEffect_Attack_Prefab", JobsHost.Prefab<JEffect>("JEffect_Attack", e => e.listEffects.Add(new JEffect.Effect { name = "Hit_Target", goEffectRes = "Effect/Hit_Target" })));
            Resources.AddAsset("Effect/Hit_Target", EngineLoop.MakeAsset(() => { GameObject marker = new GameObject("Hit_Target"); marker.AddComponent<Animation>(); return marker; }));
            // The level and grade shown over each hero, and the icon of its skill.
            NguiController.instance.uiHeroSkillInfoRes = "GUIPrefabs/Hud/UIHeroSkillInfo";
            Resources.AddAsset(NguiController.instance.uiHeroSkillInfoRes, JobsHost.Prefab<UIHeroSkillInfo>("UIHeroSkillInfo"));
            NguiController.instance.uiHeroInfoRes = "GUIPrefabs/Hud/UIHeroInfo";
            Resources.AddAsset(NguiController.instance.uiHeroInfoRes, JobsHost.Prefab<UIHeroInfo>("UIHeroInfo"));
            // The knight's model.
        }

        // The live (not prefab) instance of T in the scene.
        public static T Live<T>() where T : MonoBehaviour
        {
            return UnityEngine.Object.FindObjectsOfType(typeof(T)).Cast<T>().FirstOrDefault(t => t.gameObject.activeInHierarchy);
        }

        // A tap on a button whose message names method on target (NGUI's UIButtonMessage).
        public static void Tap(GameObject target, string method)
        {
            target.SendMessage(method, null, SendMessageOptions.RequireReceiver);
        }

        // The button a deploy bar instantiates for each troop type.
        static GameObject DeployButtonPrefab()
        {
            return JobsHost.Prefab<AttackDeployButton>("BattleDeployButton", b => b.gameObject.AddComponent<UIImageButton>().target = b.deployButtonImage);
        }

        // Three hero buttons, each two levels under the hero grid, and their skill buttons with a selection ring.
        static void HeroButtons(UIGrid grid, GameObject list, List<AttackDeployButton> heroButtons, List<UIImageButton> skillButtons)
        {
            for (int i = 0; i < 3; i++)
            {
                GameObject slot = new GameObject("HeroSlot" + i);
                slot.transform.SetParent(grid.transform, false);
                GameObject holder = new GameObject("Holder");
                holder.transform.SetParent(slot.transform, false);
                AttackDeployButton button = JobsHost.Many<AttackDeployButton>(holder, "HeroDeployButton", 1)[0];
                button.gameObject.AddComponent<UIImageButton>().target = button.deployButtonImage;
                heroButtons.Add(button);
                UIImageButton skill = new GameObject("SkillButton" + i).AddComponent<UIImageButton>();
                skill.transform.SetParent(list.transform, false);
                skill.target = new GameObject("Sprite").AddComponent<UISprite>();
                skill.target.transform.SetParent(skill.transform, false);
                new GameObject("SelectedRing").transform.SetParent(skill.transform, false);
                skillButtons.Add(skill);
            }
        }

        // The attack HUD as its prefab holds it: the deploy bar, the hero bar, the win stars and the
        // end button with its label.
        public static AttackHud AttackHud()
        {
            AttackHud hud = JobsHost.AddHud<AttackHud>("AttackHud");
            JobsHost.Fill(hud);
            hud.battleDeployButtonPrefab = DeployButtonPrefab();
            HeroButtons(hud.heroGrid, hud.heroList, hud.heroDeployButtons, hud.heroSkillButtons);
            hud.skillIconSprite.AddRange(JobsHost.Many<UITexture>(hud.heroList, "SkillIcon", 3));
            hud.heroDeadImages = JobsHost.Objects(hud.heroList, "HeroDead", 3);
            hud.winStarGoLisit.AddRange(JobsHost.Objects(hud.gameObject, "WinStar", 3));
            JobsHost.Many<UILabel>(hud.endBattleButtonGo, "Label", 1);
            return hud;
        }

        // The training HUD: the deploy bar, the hero bar and the end button with its label.
        public static TrainingHud TrainingHud()
        {
            TrainingHud hud = JobsHost.AddHud<TrainingHud>("TrainingHud");
            JobsHost.Fill(hud);
            hud.battleDeployButtonPrefab = DeployButtonPrefab();
            HeroButtons(hud.heroGrid, hud.heroList, hud.heroDeployButtons, hud.heroSkillButtons);
            hud.skillIconSprite.AddRange(JobsHost.Many<UITexture>(hud.heroList, "SkillIcon", 3));
            hud.heroDeadImages = JobsHost.Objects(hud.heroList, "HeroDead", 3);
            JobsHost.Many<UILabel>(hud.endBattleButtonGo, "Label", 1);
            return hud;
        }

        // The defense HUD: the deploy bar, the hero bar with the skills' icons and cool-down marks, the
        // stars and the mark of a wave on the wave bar.
        public static DefenseHud DefenseHud()
        {
            DefenseHud hud = JobsHost.AddHud<DefenseHud>("Defense Hud");
            JobsHost.Fill(hud);
            hud.battleDeployButtonPrefab = DeployButtonPrefab();
            HeroButtons(hud.heroGrid, hud.heroList, hud.heroDeployButtons, hud.skillButton);
            hud.heroDeadImages = JobsHost.Objects(hud.heroList, "HeroDead", 3);
            hud.skillIconTexture = JobsHost.Many<UITexture>(hud.heroList, "SkillIcon", 3);
            hud.skillCooltimeLabels = JobsHost.Many<UILabel>(hud.heroList, "Cooltime", 3);
            hud.skillCooltimeImage = JobsHost.Many<UISprite>(hud.heroList, "CooltimeImage", 3);
            hud.cooltimeEffects = JobsHost.Objects(hud.heroList, "CooltimeEffect", 3);
            hud.starGos = JobsHost.Objects(hud.gameObject, "Star", 3);
            hud.wavePoint = JobsHost.Prefab<UISprite>("WavePoint");
            return hud;
        }

        // A battle window's three hero slots, each with its four equipment marks.
        public static BattleWindowHeroComponent[] HeroSlots(GameObject window)
        {
            BattleWindowHeroComponent[] slots = JobsHost.Many<BattleWindowHeroComponent>(window, "HeroSlot", 3);
            foreach (BattleWindowHeroComponent slot in slots)
            {
                slot.equipList = JobsHost.Objects(slot.gameObject, "Equip", 4);
                slot.equipUITextureList = JobsHost.Many<UITexture>(slot.gameObject, "EquipTexture", 4);
                slot.equipBackgroundList = JobsHost.Many<UISprite>(slot.gameObject, "EquipBackground", 4);
                slot.equipItemLevelList = JobsHost.Many<UILabel>(slot.gameObject, "EquipLevel", 4);
            }
            return slots;
        }

        // The Hades mission HUD: the deploy bar, the hero bar with its skills and cool-down marks (hidden
        // until a skill is used), the marks of the two troop revivals, and Hades' talk in three balloons.
        public static HadesMissionHud HadesHud()
        {
            HadesMissionHud hud = JobsHost.AddHud<HadesMissionHud>("hadesMission Hud");
            JobsHost.Fill(hud);
            hud.battleDeployButtonPrefab = DeployButtonPrefab();
            HeroButtons(hud.heroGrid, hud.heroList, hud.heroDeployButtons, hud.heroSkillButtons);
            hud.skillIconSprite.AddRange(JobsHost.Many<UITexture>(hud.heroList, "SkillIcon", 3));
            hud.heroDeadImages = JobsHost.Objects(hud.heroList, "HeroDead", 3);
            hud.skillCooltimeLabels = JobsHost.Many<UILabel>(hud.heroList, "Cooltime", 3);
            hud.skillCooltimeImage = JobsHost.Many<UISprite>(hud.heroList, "CooltimeImage", 3);
            hud.cooltimeEffects = JobsHost.Objects(hud.heroList, "CooltimeEffect", 3);
            foreach (UISprite cooltime in hud.skillCooltimeImage) cooltime.gameObject.SetActive(false);
            hud.reviveTroopSprite = JobsHost.Many<UISprite>(hud.gameObject, "ReviveTroop", 2);
            hud.missionTalking.ballonList = JobsHost.Objects(hud.missionTalking.gameObject, "Balloon", 3);
            hud.missionTalking.nextTimeList = new[] { 0.5f, 0.5f, 0.5f, 0.5f };
            return hud;
        }

        // The battle window: three hero slots (one open per temple), the troop grid inside its
        // draggable panel, a troop row prefab.
        public static void FillBattleWindow(BattleWindow w)
        {
            w.battleWindowHeroComponents = HeroSlots(w.gameObject);
            w.troopGrid.transform.SetParent(w.troopPanel.transform, false);
            // The tabs' pages are hidden until a tab shows its own.
            w.HermesTabGo.SetActive(false);
            w.WinningStreakTabGo.SetActive(false);
            w.MissionTabGo.SetActive(false);
            w.troopGridContentPrefab = JobsHost.Prefab<TroopComponent>("TroopRow");
        }

        // The mission window: the first chapter's page with a button for each of its missions (the
        // mission of difficulty 1 at index 1), the difficulty buttons and the three stars.
        public static void FillMissionWindow(MissionWindow w)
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

        // The attack result window: the victory and defeat banners, three stars, the bonus text on its own panel.
        public static void FillResultWindow(AttackBattleResultWindow w)
        {
            w.bonusDescription.transform.SetParent(JobsHost.Objects(w.gameObject, "Bonus", 1)[0].transform, false);
            w.resultGo = JobsHost.Objects(w.gameObject, "Result", 2);
            w.starsGo = JobsHost.Objects(w.gameObject, "Star", 3);
        }

        // The player's village as it stands later in the game, kept by the server: a full nectar storage,
        // the hero knight_man_1
        // placed in a hero temple, the wreck of the trojan horse on a dock, the first mission (attack)
        // done and the second (defense) open. The village is then read again and rebuilt as the
        // program does on coming back from a battle.
        public static void LaterVillage(StartTitleTests.Village village)
        {
            Dictionary<string, object> state = village.Server.GetPlayer(JWWW.instance.uid).state;
            Dictionary<string, object> bgData = (Dictionary<string, object>)state["bgData"];
            Dictionary<string, object> objects = (Dictionary<string, object>)bgData["BGOBJECTS"];
            ((Dictionary<string, object>)objects["3"])["NECTAR"] = 1000;
            objects["8"] = new Dictionary<string, object> { { "UID", "8" }, { "PID", 1101 }, { "TC", new List<object> { 30, 14 } } };
            objects["9"] = new Dictionary<string, object> { { "UID", "9" }, { "PID", 1201 }, { "DOCK_ID", 1 }, { "IS_REPAIRED", true }, { "IS_REBUILT", false } };
            bgData["CREATED_BGOBJECT_COUNT"] = 9;
            state["heroData"] = new Dictionary<string, object>
            {
                { "CREATED_HERO_COUNT", 1 },
                { "HERO_INFO_LIST", new Dictionary<string, object> { { "1", new Dictionary<string, object> {
                    { "HERO_ID", "1" }, { "HERO_PRODUCTTABLE_ID", "knight_man_1" }, { "MY_BGHEROTEMPLE_ID", "8" } } } } },
            };
            state["missionData"] = new Dictionary<string, object>
            {
                { "VER", 100 },
                { "NEXT_AVAILABLE_MISSION_ID", "M1002" },
                { "MISSION_PROGRESS_INFO_LIST", new Dictionary<string, object> {
                    { "M1001", new Dictionary<string, object> { { "MISSION_ID", "M1001" }, { "IS_LOCKED", false }, { "IS_COMPLETE", true }, { "STARS", 3 } } },
                    { "M1002", new Dictionary<string, object> { { "MISSION_ID", "M1002" }, { "IS_LOCKED", false }, { "IS_COMPLETE", false }, { "STARS", 0 } } } } },
            };
            NetworkManager.instance.RequestReadAll((error, data) => Main.instance.buildController.Exit(Main.GameModeType.BUILD,
                new Dictionary<string, object> { { "PLAYER_DATA", data }, { "IS_ZOOM", false } }));
            Assert.True(JobsHost.StepUntil(() => StartScene.VillageUp && Main.instance.myPlayerDataManager.playerData.bgData.cachedBgHeroTemple.Count == 1, 900));
        }

        // Another player's village to attack: a town hall and a builder's hut.
        public static Dictionary<string, object> EnemyVillage(long uid)
        {
            return new Dictionary<string, object>
            {
                { "uid", uid },
                { "basicData", new Dictionary<string, object> { { "LEVEL", 1 }, { "NICKNAME", "Enemy" }, { "TROPHY", 10 } } },
                { "bgData", new Dictionary<string, object> { { "VER", 101 }, { "CREATED_BGOBJECT_COUNT", 2 }, { "BGOBJECTS", new Dictionary<string, object> {
                    { "1", new Dictionary<string, object> { { "UID", "1" }, { "PID", 101 }, { "TC", new List<object> { 20, 20 } } } },
                    { "2", new Dictionary<string, object> { { "UID", "2" }, { "PID", 501 }, { "TC", new List<object> { 28, 21 } } } } } } } },
                { "troopData", new Dictionary<string, object> { { "TROOP_LEVEL_LIST", new Dictionary<string, object>() }, { "TROOPOBJECTS", new Dictionary<string, object>() }, { "TROOPOBJECTS_IN_TROJANHORSE", new Dictionary<string, object>() } } },
            };
        }
    }
}
