using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using GameServer;
using Player.Guild;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.BaseSystem.GuildDonation;
using RenriVo.GUI.Components;
using RenriVo.GUI.Hud;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Windows;
using Start;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Another player of the same server, speaking the program's protocol from outside the program:
    /// logs in with its own gid and sends requests as its client would.
    /// </summary>
    file sealed class OtherPlayer
    {
        static readonly HttpClient http = new HttpClient();
        readonly Server _server;
        public readonly long uid;
        readonly string _sid;

        // The player of an existing session (another device of the same account).
        public OtherPlayer(Server server, long uid, string sid)
        {
            _server = server;
            this.uid = uid;
            _sid = sid;
        }

        public OtherPlayer(Server server, string gid)
        {
            _server = server;
            Dictionary<string, object> reply = Post("/auth/talvotor", new Dictionary<string, object> { { "gid", gid } });
            uid = Convert.ToInt64(((Dictionary<string, object>)reply["data"])["uid"]);
            _sid = (string)reply["sid"];
        }

        // The reply data of a request sent as this player.
        public Dictionary<string, object> Send(string path, Dictionary<string, object> data)
        {
            Dictionary<string, object> reply = Post(path, data);
            Assert.Equal(0L, Convert.ToInt64(reply["error"]));
            return (Dictionary<string, object>)reply["data"];
        }

        Dictionary<string, object> Post(string path, Dictionary<string, object> data)
        {
            string body = Convert.ToBase64String(Encoding.UTF8.GetBytes(Json.Write(new Dictionary<string, object> { { "uid", uid }, { "sid", _sid }, { "data", data } })));
            string text = http.PostAsync(_server.baseUrl + path, new StringContent(body)).Result.Content.ReadAsStringAsync().Result;
            return (Dictionary<string, object>)Json.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(text.Trim())));
        }
    }

    /// <summary>
    /// Visiting another player's village: from the controller method a player's visit button calls, through the
    /// server's read of that village to the visit mode, a friend request sent from its HUD, and the way back home;
    /// a visit to a player the server does not know refused.
    /// </summary>
    [Collection("Engine")]
    public class JobsVisitTests
    {
        [Fact]
        public void VisitShowsTheOtherVillageSendsAFriendRequestAndReturnsHome()
        {
            using (var village = new StartTitleTests.Village())
            {
                JobsSocial.AddPopups();
                OtherPlayer neighbour = new OtherPlayer(village.Server, "neighbour");
                neighbour.Send("/game/change/nick", new Dictionary<string, object> { { "nickname", "Mira" } });
                JobsHost.ModeScreens();
                VisitHud hud = JobsHost.AddHud<VisitHud>("Visit Hud");

                Main.instance.buildController.StartCoroutine(Main.instance.currentController.OnClickFriendVisit(neighbour.uid));

                Assert.True(JobsHost.StepUntil(() => Main.instance.gameMode == Main.GameModeType.VISIT
                    && Main.instance.gameModeLoadingState == Main.GameModeLoadingState.LOAD_COMPLETE && hud.gameObject.activeSelf));
                Server.Received read = village.Server.Requests().FindLast(r => r.path == "/game/visitread");
                Assert.Equal(neighbour.uid, Convert.ToInt64(read.data["target_uid"]));
                Assert.Equal("Mira", hud.userNickname.text);
                Assert.True(hud.requestButton.activeSelf);
                Player.PlayerData visited = Main.instance.myPlayerDataManager.playerData.enemyPlayerData;
                Assert.Equal(neighbour.uid, visited.userId);
                Assert.NotNull(visited.bgData.cachedBgTownHall.compBgObject);

                hud.gameObject.SendMessage("OnClickRequestButton");
                TwoButtonPopup ask = Assert.IsType<TwoButtonPopup>(JobsSocial.Popup());
                ask.gameObject.SendMessage("OnClickFirstButton");
                Assert.True(JobsHost.StepUntil(() => !hud.requestButton.activeSelf));
                Server.Received sent = village.Server.Requests().FindLast(r => r.path == "/friend/request");
                Assert.Equal(neighbour.uid, Convert.ToInt64(sent.data["friend_uid"]));
                Assert.IsType<OneButtonPopup>(JobsSocial.Popup()).gameObject.SendMessage("OnClickOkButton");
                List<object> waiting = (List<object>)neighbour.Send("/friend/waiting", new Dictionary<string, object>())["waitingList"];
                Assert.Single(waiting);

                hud.gameObject.SendMessage("OnClickReturnButton");
                Assert.True(JobsHost.StepUntil(() => Main.instance.gameMode == Main.GameModeType.BUILD
                    && Main.instance.gameModeLoadingState == Main.GameModeLoadingState.ZOOM_COMPLETE && StartScene.TownHall != null));
                Assert.Null(Main.instance.myPlayerDataManager.playerData.enemyPlayerData);
                Assert.False(hud.gameObject.activeSelf);

                // A player the server does not know: the visit is refused as an unknown player, and the error popup shows it.
                long unknown = neighbour.uid + 100;
                Main.instance.buildController.StartCoroutine(Main.instance.currentController.OnClickFriendVisit(unknown));
                Assert.True(JobsHost.StepUntil(() => JobsSocial.Popup() is SystemOneButtonPopup));
                Assert.Equal(unknown, Convert.ToInt64(village.Server.Requests().FindLast(r => r.path == "/game/visitread").data["target_uid"]));
                SystemOneButtonPopup error = (SystemOneButtonPopup)JobsSocial.Popup();
                Assert.Equal("Server error", error.titleLabel.text);
                Assert.StartsWith("This account was not found.", error.descLabel.text);
                Assert.EndsWith("Code : 3", error.descLabel.text);
                Assert.Equal(Main.GameModeType.BUILD, Main.instance.gameMode);
            }
        }
    }

    /// <summary>
    /// Friends: the friends window from the build HUD, a friend request from another player accepted from its
    /// waiting list and the friend then listed; the recommender named; a gift code refused empty and sent.
    /// </summary>
    [Collection("Engine")]
    public class JobsFriendsTests
    {
        [Fact]
        public void FriendRequestAcceptedFromTheWaitingListShowsInTheFriendList()
        {
            using (var village = new StartTitleTests.Village())
            {
                JobsSocial.AddPopups();
                JobsHost.AddWindow<FriendsWindow>("GUIPrefabs/Windows/FriendsWindow", w =>
                {
                    w.gameFriendTabButton.isChecked = true;
                    w.friendsListComponentPrefab = JobsSocial.Row<FriendListComponent>();
                    w.waitingUserComponent = JobsSocial.Row<AddFriendComponent>();
                    w.recommendedFriendComponent = JobsSocial.Row<AddFriendComponent>();
                    w.collectButton.AddComponent<UIImageButton>();
                    w.inputRewardDesc.font = w.inputRewardDesc.gameObject.AddComponent<UIFont>();
                    new GameObject("Icon").transform.SetParent(w.InputRewardGemRoot.transform, false);
                    JobsSocial.InScrollView(w.friendsListGrid, w.waitingFriendGrid, w.recommendGameFriendGrid);
                });

                NguiController.instance.buildHud.SendMessage("OnClickFriendButton");
                FriendsWindow window = WindowManager.instance.GetWindow<FriendsWindow>();
                Assert.True(JobsHost.StepUntil(() => window.noFriendLabel.gameObject.activeSelf));

                OtherPlayer neighbour = new OtherPlayer(village.Server, "neighbour");
                neighbour.Send("/game/change/nick", new Dictionary<string, object> { { "nickname", "Mira" } });
                neighbour.Send("/friend/request", new Dictionary<string, object> { { "friend_uid", JWWW.instance.uid } });
                window.gameObject.SendMessage("OnClickGameFriendTabAddButton");
                Assert.True(JobsHost.StepUntil(() => window.waitingFriendGrid.GetComponentInChildren<AddFriendComponent>() != null));
                AddFriendComponent waiting = window.waitingFriendGrid.GetComponentInChildren<AddFriendComponent>();
                Assert.Equal("Mira", waiting.nicknameLabel.text);

                waiting.gameObject.SendMessage("OnClickConfirmButton");
                Assert.True(JobsHost.StepUntil(() => JobsSocial.Popup() is OneButtonPopup));
                Server.Received accepted = village.Server.Requests().FindLast(r => r.path == "/friend/accept");
                Assert.Equal(neighbour.uid, Convert.ToInt64(accepted.data["friend_uid"]));
                Assert.True((bool)accepted.data["allow"]);
                // The accept popup tells the friend slots left (50 less the one friend).
                Assert.Equal("You can add 49 more friends.", ((OneButtonPopup)JobsSocial.Popup()).descLabel.text);
                JobsSocial.Popup().gameObject.SendMessage("OnClickOkButton");

                window.gameObject.SendMessage("OnClickGameFriendTabListButton");
                Assert.True(JobsHost.StepUntil(() => window.friendsListGrid.GetComponentInChildren<FriendListComponent>() != null));
                Assert.Equal("Mira", window.friendsListGrid.GetComponentInChildren<FriendListComponent>().nicknameLabel.text);
                // The last interaction: the acceptance, seconds ago.
                Assert.Matches(@"^Last interaction \d+s ago$", window.friendsListGrid.GetComponentInChildren<FriendListComponent>().lastInteractionLabel.text);
                Assert.False(window.noFriendLabel.gameObject.activeSelf);
                Assert.True(Main.instance.myPlayerDataManager.playerData.socialData.IsFriend(neighbour.uid));
            }
        }

        // The friends window's own recommender tab: the name sent, the server keeps the recommendation and
        // the tab hides its name input, the player now marked as having named a recommender.
        [Fact]
        public void FriendsWindowRecommenderTabHidesItsInputOnceSent()
        {
            using (var village = new StartTitleTests.Village())
            {
                JobsSocial.AddPopups();
                OtherPlayer recommender = new OtherPlayer(village.Server, "recommender");
                recommender.Send("/game/change/nick", new Dictionary<string, object> { { "nickname", "Mira" } });
                JobsHost.AddWindow<FriendsWindow>("GUIPrefabs/Windows/FriendsWindow", w =>
                {
                    w.gameFriendTabButton.isChecked = true;
                    w.friendsListComponentPrefab = JobsSocial.Row<FriendListComponent>();
                    w.inputRewardDesc.font = w.inputRewardDesc.gameObject.AddComponent<UIFont>();
                    new GameObject("Icon").transform.SetParent(w.InputRewardGemRoot.transform, false);
                    JobsSocial.InScrollView(w.friendsListGrid, w.waitingFriendGrid, w.recommendGameFriendGrid);
                    // The recommender tab's input panel stays hidden until the tab has read the player's state.
                    w.InputPanel.SetActive(false);
                });

                NguiController.instance.buildHud.SendMessage("OnClickFriendButton");
                FriendsWindow window = WindowManager.instance.GetWindow<FriendsWindow>();
                window.gameObject.SendMessage("OnClickRecommenderTabButton");
                Assert.True(JobsHost.StepUntil(() => window.InputPanel.activeSelf));
                Assert.True(window.recommenderTab.activeSelf);
                Assert.True(window.nicknameInputGo.activeSelf);
                Assert.False(Main.instance.myPlayerDataManager.playerData.basicData.recommended);

                // A guest is refused here; a player whose account is linked sends the name. (The platforms'
                // sign-in is not on this machine, so the link the login would report is given.)
                window.inputNickName.text = "Mira";
                window.gameObject.SendMessage("OnClickRecommenderSubmitButton");
                JobsHost.StepUntil(() => false, 5);
                Assert.DoesNotContain(village.Server.Requests(), r => r.path == "/game/recommendation");
                typeof(Main).GetField("_integrationOK", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(Main.instance, true);
                window.gameObject.SendMessage("OnClickRecommenderSubmitButton");
                Assert.True(JobsHost.StepUntil(() => JobsSocial.Popup() is OneButtonPopup));
                Assert.Equal("Mira", village.Server.Requests().FindLast(r => r.path == "/game/recommendation").data["nickname"]);
                Assert.Equal(1L, Convert.ToInt64(((Dictionary<string, object>)village.Server.GetPlayer(recommender.uid).state["basicData"])["RECOMMENDATION"]));
                Assert.True(Main.instance.myPlayerDataManager.playerData.basicData.recommended);
                Assert.False(window.nicknameInputGo.activeSelf);
                Assert.True(window.rewardCompleteTextGo.activeSelf);
            }
        }

        [Fact]
        public void RecommenderIsNamedAndAGiftCodeIsRefusedEmptyThenSent()
        {
            using (var village = new StartTitleTests.Village())
            {
                JobsSocial.AddPopups();
                OtherPlayer recommender = new OtherPlayer(village.Server, "recommender");
                recommender.Send("/game/change/nick", new Dictionary<string, object> { { "nickname", "Mira" } });
                JobsHost.AddWindow<RecommenderWindow>("GUIPrefabs/Windows/RecommenderWindow");
                JobsHost.AddWindow<GiftCodeInputWindow>("GUIPrefabs/Windows/GiftCodeInputWindow");

                RecommenderWindow recommenderWindow = WindowManager.instance.PushWindow<RecommenderWindow>(null, true);
                Assert.True(JobsHost.StepUntil(() => recommenderWindow.InputPanel.activeSelf));
                Assert.True(recommenderWindow.nicknameInputGo.activeSelf);
                recommenderWindow.inputNickName.text = "Mira";
                recommenderWindow.gameObject.SendMessage("OnClickSubmitButton");
                Assert.True(JobsHost.StepUntil(() => JobsSocial.Popup() is OneButtonPopup));
                Assert.Equal("Mira", village.Server.Requests().FindLast(r => r.path == "/game/recommendation").data["nickname"]);
                Assert.Equal(1L, Convert.ToInt64(((Dictionary<string, object>)village.Server.GetPlayer(recommender.uid).state["basicData"])["RECOMMENDATION"]));
                Assert.False(recommenderWindow.nicknameInputGo.activeSelf);
                Assert.True(recommenderWindow.rewardCompleteGo.activeSelf);
                JobsSocial.Popup().gameObject.SendMessage("OnClickOkButton");
                WindowManager.instance.PopWindow();

                GiftCodeInputWindow giftWindow = WindowManager.instance.PushWindow<GiftCodeInputWindow>(null);
                giftWindow.gameObject.SendMessage("OnClickSubmitButton");
                Assert.True(giftWindow.giftcodeErrorPopup.activeSelf);
                Assert.DoesNotContain(village.Server.Requests(), r => r.path == "/coupon/use");
                giftWindow.gameObject.SendMessage("OnClickGiftCodeErrorButton");
                giftWindow.giftcodeInput.text = "SPRING-GIFT1";
                giftWindow.gameObject.SendMessage("OnClickSubmitButton");
                Assert.True(JobsHost.StepUntil(() => giftWindow.giftcodeConfirmPopup.activeSelf));
                Assert.Equal("spring-gift1", village.Server.Requests().FindLast(r => r.path == "/coupon/use").data["couponId"]);
                Assert.False(giftWindow.giftcodeInputPopup.activeSelf);
            }
        }
    }

    /// <summary>
    /// The guild: created from the guild window the build HUD opens (the village holding a repaired guild
    /// hall), a chat message sent and listed, the guild's town visited and left, and troops donated to the
    /// guild's camp from the hall's menu.
    /// </summary>
    [Collection("Engine")]
    public class JobsGuildTests
    {
        [Fact]
        public void GuildIsCreatedChattedInVisitedAndGivenTroops()
        {
            using (var village = new StartTitleTests.Village())
            {
                JobsSocial.AddPopups();
                JobsHost.ModeScreens();
                Player.Bg.BgData bgData = Main.instance.myPlayerDataManager.playerData.bgData;
                JobsSocial.AddRepairedGuildHall(village.Server);
                JobsHost.AddWindow<GuildGuestWindow>("GUIPrefabs/Windows/GuildGuestWindow", w =>
                {
                    w.recommendTabButton.isChecked = true;
                    w.guildRecommendListComponent = JobsSocial.Row<GuildListComponent>();
                    JobsSocial.InScrollView(w.guildRecommendListGrid, w.invitationListGrid, w.guildSearchListGrid);
                });
                JobsHost.AddWindow<GuildJoinUserWindow>("GUIPrefabs/Windows/GuildJoinUserWindow", w =>
                {
                    w.guildChatListComponent = JobsSocial.Row<ChatListComponent>();
                });
                int gold = bgData.totalGold;

                NguiController.instance.buildHud.GetComponent<BuildHud>().OnClickGuildButton();
                GuildGuestWindow guest = WindowManager.instance.GetWindow<GuildGuestWindow>();
                Assert.True(JobsHost.StepUntil(() => village.Server.Requests().Exists(r => r.path == "/guild/recommend")));
                guest.OnClickCreateGuildTabButton();
                // The mark picked in the image window (its callback), then the name and description typed.
                guest.DidOnClickSelectGuildImageButton("1");
                guest.createInputNameLabel.text = "Lanterns";
                guest.createInputDescLabel.text = "Evening raids";
                guest.OnClickCreateGuildButton();

                GuildJoinUserWindow guild = WindowManager.instance.GetWindow<GuildJoinUserWindow>();
                Assert.True(JobsHost.StepUntil(() => guild != null && guild.gameObject.activeSelf && guild.guildChatListTable.GetComponentInChildren<ChatListComponent>() != null));
                Dictionary<string, object> created = village.Server.Requests().FindLast(r => r.path == "/guild/create").data;
                Assert.Equal("Lanterns", created["name"]);
                Assert.Equal("1", created["symbol"]);
                Player.Basic.BasicData basic = Main.instance.myPlayerDataManager.playerData.basicData;
                Assert.True(basic.guildUid > 0);
                Assert.Equal("Lanterns", basic.guildName);
                Assert.Equal(gold - ConfigDataTable.instance.guildGenerateCost, bgData.totalGold);
                Assert.False(guest.gameObject.activeSelf);
                Assert.Equal("Lanterns", NguiController.instance.guildHeroInfoUIParent.GetComponentInChildren<UIGuildInfo>().labelGuildName.text);
                // The guild chat's notice row of the creation.
                Assert.Contains(guild.guildChatListTable.GetComponentsInChildren<ChatListComponent>(), c => c.messageLabel.text == "The guild was created.");

                guild.InputMessageLabel.text = "Meet at the hall";
                guild.gameObject.SendMessage("OnClickMsgSendButton");
                Assert.True(JobsHost.StepUntil(() => Array.Exists(guild.guildChatListTable.GetComponentsInChildren<ChatListComponent>(), c => c.messageLabel.text == "Meet at the hall")));
                Dictionary<string, object> sent = village.Server.Requests().FindLast(r => r.path == "/guild/msg/send").data;
                Assert.Equal(basic.guildUid, Convert.ToInt64(sent["guild_uid"]));
                Assert.Equal("chat", sent["msg_type"]);

                // The guild's town (the guild mode), and back to the village as the server keeps it (the new player's data
                // holds no hero list, which the way back reads: the village's own, as the server would keep it).
                Dictionary<string, object> state = village.Server.GetPlayer(JWWW.instance.uid).state;
                if (!state.ContainsKey("heroData")) state["heroData"] = Main.instance.myPlayerDataManager.playerData.heroData.Serialize();
                GuildTownHud townHud = JobsHost.AddHud<GuildTownHud>("Guild Town Hud");
                Main.instance.guildController.sceneryResourcePath = "System/Bg/Scenery/Scenery_Sky";
                Main.instance.guildController.jEffectResourcePath = "Effect/JEffect_Build_Prefab";
                Main.instance.guildController.audioResourcePath = "Audio/AudioController_Build_Prefab";
                Main.instance.guildController.bgIslandCoverCloudNormalResourcePath = "System/Bg/Scenery/CoverCloud";
                Main.instance.quarterMapSubController.guildIslandInspectorGo = Main.instance.quarterMapSubController.islandInspectorGo;
                guild.gameObject.SendMessage("OnClickGuildTownButton");
                Assert.True(JobsHost.StepUntil(() => Main.instance.gameMode == Main.GameModeType.GUILD
                    && Main.instance.gameModeLoadingState == Main.GameModeLoadingState.ZOOM_COMPLETE && townHud.gameObject.activeSelf, 3000));
                Assert.Same(Main.instance.guildController, Main.instance.currentController);
                Assert.Equal(basic.guildUid, Main.instance.myPlayerDataManager.playerData.guildData.guildUid);
                townHud.gameObject.SendMessage("OnClickReturnButton");
                Assert.True(JobsHost.StepUntil(() => Main.instance.gameMode == Main.GameModeType.BUILD
                    && Main.instance.gameModeLoadingState == Main.GameModeLoadingState.ZOOM_COMPLETE && StartScene.TownHall != null, 3000));
                basic = Main.instance.myPlayerDataManager.playerData.basicData;
                Assert.Equal("Lanterns", basic.guildName);

                JobsHost.AddWindow<DonationWindow>("GUIPrefabs/Windows/DonationWindow", w =>
                {
                    w.shipToDonateButtons = JobsSocial.TroopButtons(w.donationShipGrid);
                    w.cancelDonataionButtons = JobsSocial.TroopButtons(w.donationTroopStationGrid);
                });
                Player.Troop.TroopData troops = Main.instance.myPlayerDataManager.playerData.troopData;
                int barbarians = troops.GetTroopObjectsByTroopType(Player.Troop.TroopType.BARBARIAN).Count;
                NguiController.instance.bgMenuUi.gameObject.SendMessage("OnClickDonationButton");
                DonationWindow donation = WindowManager.instance.GetWindow<DonationWindow>();
                ShipToDonateButton barbarian = donation.shipToDonateButtons[(int)Player.Troop.TroopType.BARBARIAN];
                // The ship's barbarians are shown ready to give (not greyed out) once the window has looked at the cooldown.
                Assert.True(JobsHost.StepUntil(() => donation.donationTab.activeSelf && barbarian.troopSpriteImage.spriteName == "TroopCircleButton_barbarian"));
                Assert.Contains(village.Server.Requests(), r => r.path == "/guild/camp/info");
                Assert.Equal("x" + barbarians, barbarian.troopCountLabelUi.text);
                barbarian.gameObject.SendMessage("Process");
                barbarian.gameObject.SendMessage("Process");
                donation.gameObject.SendMessage("OnClickDonationButton");

                Assert.True(JobsHost.StepUntil(() => troops.GetTroopObjectsByTroopType(Player.Troop.TroopType.BARBARIAN).Count == barbarians - 2));
                Dictionary<string, object> donated = (Dictionary<string, object>)((List<object>)village.Server.Requests().FindLast(r => r.path == "/guild/camp/donate").data["donated_troops"])[0];
                Assert.Equal("BARBARIAN", donated["kind"]);
                Assert.Equal(2L, Convert.ToInt64(donated["count"]));
                Assert.True(basic.guildTroopDonationTime > 0);
            }
        }
    }

    /// <summary>
    /// Guild war and guild attack: two guilds registered for the war see it readied; the guild war map entered
    /// from the build HUD, the enemy guild's map, its protector's slot reconnoitred (the guild attack mode, on the
    /// protector's village), back to the map and home.
    /// </summary>
    [Collection("Engine")]
    public class JobsGuildWarTests
    {
        [Fact]
        public void GuildWarReadiedBetweenTwoRegisteredGuildsAndTheEnemyProtectorIsAttacked()
        {
            using (var village = new StartTitleTests.Village())
            {
                JobsSocial.AddPopups();
                JobsHost.ModeScreens();
                GuildWarHud warHud = JobsHost.AddHud<GuildWarHud>("GuildWarHud");
                GuildWarProtectorButton slot = new GameObject("ProtectorA1").AddComponent<GuildWarProtectorButton>();
                slot.transform.SetParent(warHud.transform, false);
                slot.slot = ProtectorSlot.FORT_A_1;
                StartScene.FillReferences(slot);
                warHud.protectorButtonList = new[] { slot };
                GuildAttackHud attackHud = JobsHost.AddHud<GuildAttackHud>("GuildAttackHud");
                attackHud.battleDeployButtonPrefab = JobsHost.Prefab<AttackDeployButton>("BattleDeployButton", b => b.gameObject.AddComponent<UIImageButton>().target = b.deployButtonImage);
                // The controllers' resources as the Main prefab names them.
                Main.instance.guildWarController.audioResourcePath = "Audio/AudioController_Build_Prefab";
                Main.instance.guildAttackController.sceneryResourcePath = "System/Bg/Scenery/Scenery_Sky";
                Main.instance.guildAttackController.jEffectResourcePath = "Effect/JEffect_GuildAttack_Prefab";
                Resources.AddAsset("Effect/JEffect_GuildAttack_Prefab", JobsHost.Prefab<JEffect>("JEffect_GuildAttack", e => e.listEffects = new List<JEffect.Effect>()));

                // The player's guild and Mira's each register for the war with its master as protector (as the
                // masters' clients send it); the player's guild is read into the village as the login reads it.
                OtherPlayer me = new OtherPlayer(village.Server, JWWW.instance.uid, JWWW.instance.sid);
                long guildUid = Convert.ToInt64(me.Send("/guild/create", new Dictionary<string, object> { { "name", "Lanterns" }, { "symbol", "1" }, { "type", "PUBLIC" } })["cur_guild_uid"]);
                OtherPlayer mira = new OtherPlayer(village.Server, "mira");
                mira.Send("/game/change/nick", new Dictionary<string, object> { { "nickname", "Mira" } });
                long enemyUid = Convert.ToInt64(mira.Send("/guild/create", new Dictionary<string, object> { { "name", "Embers" }, { "symbol", "1" }, { "type", "PUBLIC" } })["cur_guild_uid"]);
                me.Send("/guild/war/register", new Dictionary<string, object> { { "protector_uid_list", new List<object> { me.uid } } });
                mira.Send("/guild/war/register", new Dictionary<string, object> { { "protector_uid_list", new List<object> { mira.uid } } });
                Main.instance.myPlayerDataManager.playerData.basicData.Deserialize((Dictionary<string, object>)village.Server.GetPlayer(JWWW.instance.uid).state["basicData"]);
                Assert.True(JobsHost.StepUntil(() => Main.instance.guildDataManager.guildWarStatus == GuildWarStatus.READY));
                Assert.True(Main.instance.guildDataManager.guildWarNextTimestamp > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());

                // The war map opens on the player's side, the player holding its first slot; the enemy tab reads Mira's side.
                NguiController.instance.buildHud.GetComponent<BuildHud>().OnClickGuildWarMap();
                Assert.True(JobsHost.StepUntil(() => Main.instance.gameMode == Main.GameModeType.GUILD_WAR
                    && Main.instance.gameModeLoadingState == Main.GameModeLoadingState.LOAD_COMPLETE && warHud.gameObject.activeSelf && slot.isMine, 3000));
                Assert.True(warHud.mapFrameGo.activeSelf);
                Assert.False(warHud.lobbyFrameGo.activeSelf);
                Assert.Equal("Embers", Main.instance.guildDataManager.enemyGuildData.guildName);
                warHud.gameObject.SendMessage("OnClickEnemyGuildMapTabButton");
                Assert.True(JobsHost.StepUntil(() => slot.userNameLabel.text == "Mira"));
                slot.gameObject.SendMessage("OnClickProtectorButton");
                Assert.True(warHud.reconButtonGo.activeSelf);
                warHud.gameObject.SendMessage("OnClickReconButton");

                Assert.True(JobsHost.StepUntil(() => Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK
                    && Main.instance.gameModeLoadingState == Main.GameModeLoadingState.LOAD_COMPLETE && attackHud.gameObject.activeSelf, 3000));
                Dictionary<string, object> visit = village.Server.Requests().FindLast(r => r.path == "/guild/war/protector/visit").data;
                Assert.Equal(enemyUid, Convert.ToInt64(visit["guild_uid"]));
                Assert.Equal((long)ProtectorSlot.FORT_A_1, Convert.ToInt64(visit["pos"]));
                Assert.Equal(mira.uid, Main.instance.myPlayerDataManager.playerData.enemyPlayerData.userId);
                // The attack itself waits for the war's battle phases, which the stand-in does not run.
                Assert.False(attackHud.attackBtnGo.activeSelf);

                attackHud.OnClickBackButton();
                Assert.True(JobsHost.StepUntil(() => Main.instance.gameMode == Main.GameModeType.GUILD_WAR
                    && Main.instance.gameModeLoadingState == Main.GameModeLoadingState.LOAD_COMPLETE && warHud.gameObject.activeSelf, 3000));
                Assert.False(attackHud.gameObject.activeSelf);

                warHud.gameObject.SendMessage("OnClickCloseButton");
                Assert.True(JobsHost.StepUntil(() => Main.instance.gameMode == Main.GameModeType.BUILD
                    && Main.instance.gameModeLoadingState == Main.GameModeLoadingState.ZOOM_COMPLETE && StartScene.TownHall != null, 3000));
                Assert.False(warHud.gameObject.activeSelf);
            }
        }
    }

    /// <summary>What the social job tests share beyond JobsHost.</summary>
    file static class JobsSocial
    {
        // The popups the social jobs show, registered as start/ registers its own, and NguiController's pool of
        // system messages; a popup the start put up meanwhile (the first visit's question on the graphics quality)
        // is answered.
        public static void AddPopups()
        {
            JobsHost.AddPopup<OneButtonPopup>("GUIPrefabs/Popup/OneButtonPopup");
            JobsHost.AddPopup<TwoButtonPopup>("GUIPrefabs/Popup/TwoButtonPopup");
            // The messages NguiController shows a few seconds over the screen, as its system message prefab holds them.
            for (int i = 0; i < 3; i++)
            {
                GameObject go = new GameObject("SystemMessage" + (i + 1));
                go.transform.SetParent(NguiController.instance.systemMessageParent, false);
                SystemMessage message = go.AddComponent<SystemMessage>();
                StartScene.FillReferences(message);
                message.alphaCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
                message.scaleCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
                NguiController.instance.DeactiveSystemMessage(message);
            }
            for (int i = 0; i < 5 && Popup() is OneButtonPopup; i++) Popup().gameObject.SendMessage("OnClickOkButton");
        }

        // The village's guild hall (the new player's village has none), repaired: kept in the player's village on the
        // server and standing in the village shown.
        public static void AddRepairedGuildHall(Server server)
        {
            Player.Bg.BgData bgData = Main.instance.myPlayerDataManager.playerData.bgData;
            Player.Bg.BgGuildHall hall = (Player.Bg.BgGuildHall)bgData.CreateNewBgTileObject(Player.Bg.BgTable.instance.bgProductTables[1301], new IntVector2(30, 14), true, false);
            hall.isRepaired = true;
            hall.CreateBgObjectGo();
            Dictionary<string, object> kept = (Dictionary<string, object>)server.GetPlayer(JWWW.instance.uid).state["bgData"];
            ((Dictionary<string, object>)kept["BGOBJECTS"])[hall.id] = new Dictionary<string, object>
            {
                { "UID", hall.id }, { "PID", 1301L }, { "TC", new List<object> { 30L, 14L } }, { "IS_REPAIRED", true },
            };
            kept["CREATED_BGOBJECT_COUNT"] = Convert.ToInt64(hall.id);
            // The guild's name and mark over the hall: NguiHud's prefab for it and the parent it goes under.
            NguiController ngui = NguiController.instance;
            ngui.uiGuildInfoRes = "GUIPrefabs/Hud/UIGuildInfo";
            Resources.AddAsset(ngui.uiGuildInfoRes, JobsHost.Prefab<UIGuildInfo>("UIGuildInfo"));
            if (ngui.guildHeroInfoUIParent == null) ngui.guildHeroInfoUIParent = new GameObject("GuildHeroInfoUi").transform;
        }

        // A window's buttons for each kind of troop a player trains (index: the troop type), in the window's grid.
        public static ShipToDonateButton[] TroopButtons(UIGrid grid)
        {
            ShipToDonateButton[] buttons = new ShipToDonateButton[(int)Player.Troop.TroopType.TROJANHORSE];
            for (int i = 0; i < buttons.Length; i++)
            {
                GameObject go = new GameObject(((Player.Troop.TroopType)i).ToString());
                go.transform.SetParent(grid.transform, false);
                buttons[i] = go.AddComponent<ShipToDonateButton>();
                buttons[i].troopType = (Player.Troop.TroopType)i;
                StartScene.FillReferences(buttons[i]);
            }
            return buttons;
        }

        // The popup shown, or null.
        public static BasePopup Popup()
        {
            return PopupManager.instance.IsPopupActive() ? PopupManager.instance.curPopup : null;
        }

        // A list row's prefab (JobsHost.Prefab), each button with the child its position is taken from.
        public static GameObject Row<T>() where T : MonoBehaviour
        {
            return JobsHost.Prefab<T>(fill: script =>
            {
                foreach (System.Reflection.FieldInfo f in typeof(T).GetFields())
                {
                    GameObject button = f.GetValue(script) as GameObject;
                    if (button != null && f.Name.EndsWith("Button")) new GameObject("Icon").transform.SetParent(button.transform, false);
                }
            });
        }

        // Puts each grid in a scroll view of its own, as the lists of a window's prefab lie.
        public static void InScrollView(params UIGrid[] grids)
        {
            foreach (UIGrid grid in grids)
            {
                GameObject view = new GameObject(grid.name + "View");
                view.transform.SetParent(grid.transform.parent, false);
                view.AddComponent<UIDraggablePanel>();
                grid.transform.SetParent(view.transform, false);
            }
        }
    }
}
