/*
 * Tests the battle side of the game: grid path search with AStarPathFinder, troop shots against
 * enemy buildings during an attack, and replay recording, serialization and the battle log. The
 * path tests build a fresh finder for each case and read results back as cell indices through the
 * World and CellX/CellY helpers. The shot tests start from a village, enter an attack and deploy
 * one barbarian, then step the engine until the target's hp changes. BattleReplayTests points
 * UNITY_RESOURCES_PATH at a temporary folder, builds the managers and Main by hand and runs the
 * start of Main's InitComponent; Dispose undoes this. Every class joins the "Engine" collection,
 * so they never run alongside other tests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Player;
using Player.Common.Interface;
using Player.Component.Utilities;
using Player.Replay;
using Player.Troop.FSM;
using RenriVo.AssistantSystem.FSM;
using RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem.PathFinder;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Controller.SubController;
using RenriVo.Manager;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Path search on the program's grid: tiles of 0.5 with a 0.25 offset, as the program's
    /// PathFinder component builds it.
    /// </summary>
    [Collection("Engine")]
    public class BattlePathTests
    {
        /// <summary>
        /// Builds a size-by-size grid with 0.5 tiles offset by 0.25, so cell (x, y) is centred at
        /// 0.5x + 0.25 on each axis.
        /// </summary>
        static AStarPathFinder Grid(int size)
        {
            return new AStarPathFinder(size, size, 0.5f, 0.5f, 0.25f, 0.25f);
        }

        /// <summary>
        /// Centre of cell (x, y) on the ground, e.g. World(8, 0) = (4.25, 0, 0.25); z grows with y
        /// here.
        /// </summary>
        static Vector3 World(int x, int y) { return new Vector3(x * 0.5f + 0.25f, 0, y * 0.5f + 0.25f); }

        /// <summary>
        /// Inverse of World: (4.25 - 0.25) * 2 = 8; rounding absorbs float error and maps an
        /// off-centre point to its nearest cell.
        /// </summary>
        static int CellX(Vector3 p) { return Mathf.RoundToInt((p.x - 0.25f) * 2); }
        static int CellY(Vector3 p) { return Mathf.RoundToInt((p.z - 0.25f) * 2); }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Battle_FindPath_OpenGridIsOneStraightLeg(bool bestFirst)
        {
            AStarPathFinder finder = Grid(20);
            Vector3 start = new Vector3(0.3f, 0, 0.2f);

            // The start (0.3, 0, 0.2) lies off-centre in cell (0, 0), yet the path is expected to
            // begin at that exact point, and on an open grid to have only it and the goal.
            List<Vector3> path = finder.FindPath(start, World(8, 0), 1, bestFirst);

            Assert.Equal(new[] { start, World(8, 0) }, path);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Battle_FindPath_GoesAroundAWallWithClearLegs(bool bestFirst)
        {
            AStarPathFinder finder = Grid(12);
            // Blocks column x = 5 for y 0 to 8 on a 12-cell grid, leaving only y 9 to 11 open, so
            // any route must turn at least once.
            for (int y = 0; y < 9; y++)
                finder.SetPathNode(5, y, false, PathNode.DEFAULT_PENALTY);

            List<Vector3> path = finder.FindPath(World(0, 0), World(10, 0), 1, bestFirst);

            Assert.Equal(World(10, 0), path[path.Count - 1]);
            // More than two points means the path has at least one turn; each leg must then pass
            // CheckCollision with no blocked cell in between.
            Assert.True(path.Count > 2);
            for (int i = 1; i < path.Count; i++)
                Assert.True(finder.CheckCollision(path[i - 1], path[i], false), "leg " + i + " crosses the wall");
        }

        [Fact]
        public void Battle_FindPath_UnreachableGoalEndsAtTheNearestReachedCell()
        {
            AStarPathFinder finder = Grid(12);
            // Blocks the eight cells around (8, 8), sealing the goal in; its four direct
            // neighbours are walls, so the nearest walkable cells, such as (6, 8), lie at
            // Manhattan distance 2.
            for (int x = 7; x <= 9; x++)
                for (int y = 7; y <= 9; y++)
                    if (x != 8 || y != 8)
                        finder.SetPathNode(x, y, false, PathNode.DEFAULT_PENALTY);

            List<Vector3> path = finder.FindPath(World(0, 0), World(8, 8), 1, false);

            Vector3 end = path[path.Count - 1];
            Assert.True(finder.GetWalkable(CellX(end), CellY(end)));
            Assert.Equal(2, Math.Abs(CellX(end) - 8) + Math.Abs(CellY(end) - 8));
        }

        [Fact]
        public void Battle_FindPath_BestFirstStopsAtTheEdgeOfTheRange()
        {
            AStarPathFinder finder = Grid(20);

            // With 3 as the fourth argument the best-first search is expected to stop at cell 8,
            // two cells short of the goal at 10.
            List<Vector3> path = finder.FindPath(World(0, 0), World(10, 0), 3, true);

            Assert.Equal(World(8, 0), path[path.Count - 1]);
        }

        [Fact]
        public void Battle_FindPath_FitnessDetoursRoundPenaltyCellsBestFirstDoesNot()
        {
            AStarPathFinder finder = Grid(12);
            // Cells (5, 0) to (5, 3) stay walkable but carry a penalty of 50; the fitness search
            // is expected to go round them through y of 4 or more, while best-first walks straight
            // through.
            for (int y = 0; y < 4; y++)
                finder.SetPathNode(5, y, true, 50);

            List<Vector3> fitness = finder.FindPath(World(0, 0), World(10, 0), 1, false);
            // Resets the node state the first search left behind, so the second search starts from
            // a clean grid.
            finder.ClearPathState();
            List<Vector3> bestFirst = finder.FindPath(World(0, 0), World(10, 0), 1, true);

            Assert.Contains(fitness, p => CellY(p) >= 4);
            Assert.DoesNotContain(bestFirst, p => CellY(p) >= 4);
        }

        [Fact]
        public void Battle_PotentialField_CountsStepsFromTheGoalAndPointsAtIt()
        {
            AStarPathFinder finder = Grid(12);
            // A wall directly above the goal (5, 5) forces the field to route round it.
            finder.SetPathNode(5, 6, false, PathNode.DEFAULT_PENALTY);

            finder.SetGoalNode(new IntVector2(5, 5));
            finder.SetPotentialField();
            finder.SetVectorField();

            // Sideways steps cost 2, steps along y cost 1; the wall above the goal is walked round.
            Assert.Equal(4, finder.GetNode(7, 5).goal);
            // Traced: (5, 5) to (4, 5) costs 2, up to (4, 6) and (4, 7) costs 1 each, across to
            // (5, 7) costs 2, a total of 6; (7, 5) is two sideways steps, 2 + 2 = 4.
            Assert.Equal(6, finder.GetNode(5, 7).goal);
            // Read as a world direction (x, 0, potentialY) with world z = -y, it leads to the goal.
            Assert.True(finder.GetNode(7, 5).potentialX < 0);
            // (5, 3) has a smaller y than the goal, and with world z = -y a negative potentialY
            // moves it towards larger y.
            Assert.True(finder.GetNode(5, 3).potentialY < 0);
        }

        // In an attack, a barbarian put down east of the enemy's builder's hut, and an arrow made at
        // a building to be shot from it.
        static Player.Troop.TroopObject Barbarian(StartTitleTests.Village village)
        {
            // Enters the attack, presses the barbarian's deploy button through its Process message
            // and taps one map point; Single then requires exactly one troop to be deployed.
            RenriVo.GUI.Hud.AttackHud hud = JobsAttackTests.EnterAttack(village);
            hud.deploybuttonsUiGrid.GetComponentsInChildren<RenriVo.GUI.Components.AttackDeployButton>(true).First(b => b.deployTroopType == Player.Troop.TroopType.BARBARIAN).gameObject.SendMessage("Process");
            JobsHost.TapMap(new Vector3(36.5f, 0f, -21.5f));
            return Main.instance.myPlayerDataManager.playerData.troopData.deployedTroopObjects.Single();
        }

        static Player.Component.CompShot Arrow(IDestructible at)
        {
            // A fast arrow placed on the target itself, so it lands within the few steps the tests
            // wait for.
            Player.Component.CompShot arrow = new GameObject("Arrow").AddComponent<Player.Component.CompShotArrow>();
            arrow.speed = 100f;
            arrow.shotYCurve = new AnimationCurve();
            arrow.transform.position = at.attackablePosition;
            return arrow;
        }

        static IDestructible EnemyBuilding(string uid)
        {
            // Uid "1" is the enemy's town hall and "2" the builder's hut, as the tests below use
            // them.
            return (IDestructible)Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.GetBgObject(uid);
        }

        // A troop's arrow at a building of the troop's favourite category deals the troop's damage
        // times its favourite multiplier, as its melee hit does; the enemy's town hall stands for a
        // resource building here.
        [Fact]
        public void Battle_Shot_FavouriteCategoryBuildingTakesTheMultipliedDamage()
        {
            using (var village = new StartTitleTests.Village())
            {
                Player.Troop.TroopObject barbarian = Barbarian(village);
                IDestructible hall = EnemyBuilding("1");
                // Reflection sets the category and multiplier; with a multiplier of 3 the hall
                // should lose exactly attackDamage * 3.
                typeof(Player.Bg.BgObject).GetProperty("bgTargetCategory").SetValue(hall, Player.Bg.BgTargetCategoryType.RESOURCE);
                barbarian.troopProductTable.favoriteTargetBgCategory = Player.Bg.BgTargetCategoryType.RESOURCE;
                typeof(Player.Troop.TroopProductTable).GetProperty("damageMultiplier").SetValue(barbarian.troopProductTable, 3f);
                Player.Component.CompShot arrow = Arrow(hall);
                int hp = hall.hp;

                arrow.Shoot(barbarian, hall);
                // StepUntil reports whether the condition held within its limit, so a shot that
                // never lands fails here, not at the damage check.
                Assert.True(JobsHost.StepUntil(() => hall.hp != hp, 5));

                Assert.Equal(hp - barbarian.attackDamage * 3, hall.hp);
            }
        }

        // A troop's splash arrow hits each building within its splash range, in world units, of
        // where it lands: a range of 7 at the builder's hut reaches the town hall 5 units west of
        // the hut's middle.
        [Fact]
        public void Battle_Shot_SplashReachesBuildingsWithinItsRangeInWorldUnits()
        {
            using (var village = new StartTitleTests.Village())
            {
                Player.Troop.TroopObject barbarian = Barbarian(village);
                IDestructible hut = EnemyBuilding("2"), hall = EnemyBuilding("1");
                // The hall stands 5 units from where the arrow lands, inside a range of 7, so it
                // should lose the plain attackDamage once.
                typeof(Player.Troop.TroopProductTable).GetProperty("splashDamageRange").SetValue(barbarian.troopProductTable, 7f);
                Player.Component.CompShot arrow = Arrow(hut);
                int hutHp = hut.hp, hallHp = hall.hp;

                arrow.Shoot(barbarian, hut);
                Assert.True(JobsHost.StepUntil(() => hut.hp != hutHp, 5));

                Assert.Equal(hallHp - barbarian.attackDamage, hall.hp);
            }
        }
    }

    /// <summary>A unit on the battle map: only its id and position count here.</summary>
    class BattleUnit : IDestructible
    {
        /// <summary>
        /// The map's y is stored negated as world z: (3, 4) becomes (3, 0, -4), the same positions
        /// the replay tests record.
        /// </summary>
        public BattleUnit(string id, float x, float y) { this.id = id; attackablePosition = new Vector3(x, 0, -y); }
        public string id { get; private set; }
        public string typeName { get { return "TEST"; } }
        public int hp { get; set; }
        public float hpBuffRate { get; set; }
        public int maxHp { get { return 0; } }
        public bool isAlive { get; set; }
        public bool isTargetable { get; set; }
        public float progressHP { get { return 0; } }
        public Vector3 attackablePosition { get; set; }
        public bool isGroundType { get { return true; } }
        public OnTargetDamaged onTargetDamaged { get; set; }
        public Action onTargetDestructed { get; set; }
        public Action<int, object> onTargetDamagedReflectSkill { get; set; }
        /// <summary>
        /// Reports a hit without changing hp; the replay tests only need the unit's id and
        /// position.
        /// </summary>
        public bool Damage(int damage, Vector3 attackDirection, object attacker) { return true; }
        public void Destruct() { }
        public void OnTargeted() { }
    }

    /// <summary>
    /// Replays: the compact vector text, and a battle recorded through ReplayManager, saved as the
    /// program uploads it and read back as the replay player reads it. The serializer takes the
    /// grid's tile size from Main's path finder, so Main and its map controller are brought up as
    /// the program's InitComponent does.
    /// </summary>
    [Collection("Engine")]
    public class BattleReplayTests : IDisposable
    {
        /// <summary>
        /// Read once per test instance so Dispose can put the variable back as it was.
        /// </summary>
        readonly string _oldResources = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");

        public BattleReplayTests()
        {
            // A fresh folder per test holding a copy of the shipped MyIni.txt and a hero
            // collection table with only its header line and no rows.
            string root = Path.Combine(Path.GetTempPath(), "battle-res-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "Table"));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Resources", "MyIni.txt"), Path.Combine(root, "MyIni.txt"));
            File.WriteAllText(Path.Combine(root, "Table", "HeroCollectionTable.txt"), "heroType\tcollectRewardType");
            Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", root);
            // xUnit never calls Dispose when a constructor throws, so a failed setup restores the
            // variable and unloads the scene itself before rethrowing.
            try
            {
                SetUp();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        static void SetUp()
        {
            GameObject managers = new GameObject("Managers");
            managers.AddComponent<FiveRocksManager>();
            managers.AddComponent<ResourceManager>();
            managers.AddComponent<TableManager>();
            RenriVo.GUI.NguiController ngui = managers.AddComponent<RenriVo.GUI.NguiController>();
            ngui.uiCamera = managers.AddComponent<UICamera>();
            TableManager.instance.AddTable<Player.Bg.BgTable>();
            TableManager.instance.AddTable<Player.Hero.HeroTable>();

            GameObject main = new GameObject("Main");
            // The map controller gets its PathFinder prefab before Main is added, since the replay
            // serializer reads tile size from Main's path finder.
            main.AddComponent<QuarterMapSubController>().pathFinderPrefab = new GameObject("PathFinder");
            main.GetComponent<QuarterMapSubController>().pathFinderPrefab.AddComponent<PathFinder>();
            main.AddComponent<Main>();
            // InitComponent is a private coroutine reached through reflection; only its first two
            // steps run and the rest is never resumed.
            IEnumerator init = (IEnumerator)typeof(Main).GetMethod("InitComponent", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Main.instance, null);
            init.MoveNext();
            init.MoveNext();
        }

        public void Dispose()
        {
            // Returns the game to build mode before the scene is unloaded and Main is cleared.
            if (Main.instance != null) Main.instance.gameMode = Main.GameModeType.BUILD;
            EngineLoop.UnloadScene();
            Main.instance = null;
            Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", _oldResources);
        }

        [Fact]
        public void Battle_ReplaySerializer_PathRoundTripsAtOneDecimalOnTheGround()
        {
            var path = new List<Vector3> { new Vector3(1.24f, 3f, -3.56f), new Vector3(0f, 0f, 2f) };

            string text = ReplayCommandSerializer.SerializeVector3List(path);

            // x is rounded to one decimal, y dropped and z negated: (1.24, 3, -3.56) becomes
            // "1.2,3.6" and (0, 0, 2) becomes "0,-2".
            Assert.Equal("1.2,3.6;0,-2", text);
            Assert.Equal(new[] { new Vector3(1.2f, 0, -3.6f), new Vector3(0, 0, 2f) }, ReplayCommandSerializer.DeserializeVector3List(text));
        }

        [Fact]
        public void Battle_ReplaySerializer_MalformedTextGivesZeroesNotErrors()
        {
            List<Vector3> read = ReplayCommandSerializer.DeserializeVector3List("1,2;;junk;3,x;1,2,3");

            // Five segments yield four vectors: "3,x" keeps its readable 3, and the other bad
            // segments give zeros or are left out, without throwing; empty text gives an empty
            // list.
            Assert.Equal(new[] { new Vector3(1, 0, -2), Vector3.zero, new Vector3(3, 0, 0), Vector3.zero }, read);
            Assert.Empty(ReplayCommandSerializer.DeserializeVector3List(""));
        }

        [Fact]
        public void Battle_Replay_RecordedBattleReadsBackAsTheSameCommands()
        {
            Main.instance.gameMode = Main.GameModeType.ATTACK;
            ReplayManager replays = ReplayManager.instance;
            replays.StartRecords("2", new PlayerData(1, true), new PlayerData(2, false));
            var troop = new BattleUnit("T1", 3f, 4f);
            var wall = new BattleUnit("B7", 5.5f, 4f);

            // Each call records a command code, the unit's id, an optional target id and metadata,
            // which is a point, a path or a dictionary.
            replays.Record(ReplayCommand.DEPLOY, troop, null, new Vector3(3f, 0, -4f));
            replays.Record(ReplayCommand.MOVE, troop, wall, new List<Vector3> { new Vector3(3f, 0, -4f), new Vector3(5.5f, 0, -4f) });
            replays.Record(ReplayCommand.DAMAGE, wall, null, new Dictionary<string, object> { { "dmg", 40 }, { "dir", new Vector3(1f, 0, -1f) } });
            replays.Record(ReplayCommand.DONATION, null, null, new Vector3(1f, 0, -1f));
            replays.SaveRecords();

            // Reads back the text SaveRecords produced, the same form that is uploaded.
            ReplayData read = replays.GetReplayData(replays.serializedReplayRecordingData);

            var lines = read.replayCommands.ConvertAll(c => MiniJSON.Json.Serialize(c.Serialize()));
            // DEPLOY, MOVE, DAMAGE and DONATION are expected as codes 0, 1, 3 and 6; a missing
            // unit or target becomes an empty id, every t is 0, and vectors inside dictionary
            // metadata are packed as "x,-z" too.
            string[] expected =
            {
                "{\"c\":0,\"id\":\"T1\",\"tid\":\"\",\"t\":0,\"meta\":\"3,4\"}",
                "{\"c\":1,\"id\":\"T1\",\"tid\":\"B7\",\"t\":0,\"meta\":\"3,4;5.5,4\"}",
                "{\"c\":3,\"id\":\"B7\",\"tid\":\"\",\"t\":0,\"meta\":\"{\\\"dmg\\\":40,\\\"dir\\\":\\\"1,1\\\"}\"}",
                "{\"c\":6,\"id\":\"\",\"tid\":\"\",\"t\":0,\"meta\":\"1,1\"}",
            };
            Assert.Equal(expected.Length, lines.Count);
            for (int i = 0; i < expected.Length; i++)
                Assert.Equal(expected[i], lines[i]);
            // The MOVE command must come back as its own subclass, not a plain command.
            Assert.IsType<MoveReplayComand>(read.replayCommands[1]);
            // Troop ids (T...) are not heroes deployed.
            Assert.Empty(read.deployedHeroObjectIds);
        }

        // On a device whose culture writes a decimal comma, the recorded positions still read back.
        [Fact]
        public void Battle_Replay_CommaDecimalCultureKeepsTheRecordedPositions()
        {
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            try
            {
                // German culture writes a decimal comma, yet the metadata is expected with points,
                // and z -4.25 as "4.2".
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                Main.instance.gameMode = Main.GameModeType.ATTACK;
                ReplayManager replays = ReplayManager.instance;
                replays.StartRecords("2", new PlayerData(1, true), new PlayerData(2, false));
                var troop = new BattleUnit("T1", 3f, 4f);
                replays.Record(ReplayCommand.DEPLOY, troop, null, new Vector3(3.5f, 0, -4.5f));
                replays.Record(ReplayCommand.MOVE, troop, null, new List<Vector3> { new Vector3(3.5f, 0, -4.5f), new Vector3(5.5f, 0, -4.25f) });
                replays.SaveRecords();

                ReplayData read = replays.GetReplayData(replays.serializedReplayRecordingData);

                Assert.Equal("3.5,4.5", read.replayCommands[0].Serialize()["meta"]);
                Assert.Equal("3.5,4.5;5.5,4.2", read.replayCommands[1].Serialize()["meta"]);
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void Battle_Log_LostDefenseStaysLostAfterASaveAndReload()
        {
            // An empty log's Serialize gives the full key set; marking it a defense log stored as
            // won is expected to load as not won, and to stay so after another save and load.
            Dictionary<string, object> stored = new Player.BattleLog.BattleLog().Serialize();
            stored["ISDEFENSELOG"] = true;
            stored["IS_WON"] = true;
            var log = new Player.BattleLog.BattleLog();
            log.Deserialize(stored);
            var reloaded = new Player.BattleLog.BattleLog();

            reloaded.Deserialize(log.Serialize());

            Assert.False(log.isWon);
            Assert.False(reloaded.isWon);
        }

        [Fact]
        public void Battle_Replay_MalformedReplayText()
        {
            ReplayManager replays = ReplayManager.instance;

            // Empty text gives no replay, and text that is not base64 throws FormatException
            // instead of returning null.
            Assert.Null(replays.GetReplayData(""));
            Assert.Throws<FormatException>(() => replays.GetReplayData("not base64!"));
            // A command number the factory doesn't know stops the reading.
            Assert.Throws<Exception>(() => replays.GetReplayRecordedData("{\"replayCommands\":[{\"c\":10,\"id\":\"T1\",\"t\":0}]}"));
        }
    }
}
