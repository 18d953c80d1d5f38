using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using GameServer;
using Player.Guild;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Controller.MainController;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.BaseSystem.GuildDonation;
using RenriVo.GUI.Components;
using RenriVo.GUI.Components.GuildWar;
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
    /// hall), a chat message sent and listed, the guild's town visited and left, troops donated to the
    /// guild's camp from the hall's menu and taken from the camp on the take tab, the take's cooldown finished now, a
    /// donation past the camp's room refused.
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
                JobsSocial.AddGuildWindows(true);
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
                    w.transferredTroopButton = JobsHost.Prefab<TransferredTroopButton>();
                    JobsSocial.InScrollView(w.transferredTroopListGrid);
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
                // Nothing chosen yet: the donate button says what is missing and sends nothing.
                donation.gameObject.SendMessage("OnClickDonationButton");
                Assert.Contains(NguiController.instance.systemMessageParent.GetComponentsInChildren<SystemMessage>(), m => m.label.text == "Choose troops to send first.");
                Assert.DoesNotContain(village.Server.Requests(), r => r.path == "/guild/camp/donate");
                // A guild mate gives ten barbarians to the camp: with this player's two, more than the hall's room of 10.
                OtherPlayer mate = new OtherPlayer(village.Server, "mate");
                mate.Send("/guild/join", new Dictionary<string, object> { { "guild_uid", basic.guildUid } });
                mate.Send("/guild/camp/donate", new Dictionary<string, object> { { "donated_troops", new List<object> { new Dictionary<string, object> { { "kind", "BARBARIAN" }, { "lv", 1 }, { "count", 10 } } } } });
                barbarian.gameObject.SendMessage("Process");
                barbarian.gameObject.SendMessage("Process");
                donation.gameObject.SendMessage("OnClickDonationButton");

                Assert.True(JobsHost.StepUntil(() => troops.GetTroopObjectsByTroopType(Player.Troop.TroopType.BARBARIAN).Count == barbarians - 2));
                Dictionary<string, object> donated = (Dictionary<string, object>)((List<object>)village.Server.Requests().FindLast(r => r.path == "/guild/camp/donate").data["donated_troops"])[0];
                Assert.Equal("BARBARIAN", donated["kind"]);
                Assert.Equal(2L, Convert.ToInt64(donated["count"]));
                Assert.True(basic.guildTroopDonationTime > 0);

                // The take tab: the camp's twelve; the take fills the hall to its room and the rest stays in the camp.
                donation.gameObject.SendMessage("OnClickTransferTabButton");
                Assert.True(JobsHost.StepUntil(() => donation.progressLabel.text == "Waiting 12/30" && donation.transferButtonGo.activeSelf));
                Assert.Equal("Support troops 0/10", donation.guildHallCapacityLabel.text);
                donation.gameObject.SendMessage("OnClickTransferButton");
                Assert.True(JobsHost.StepUntil(() => donation.guildHallCapacityLabel.text == "Support troops 10/10"));
                Assert.Contains(village.Server.Requests(), r => r.path == "/guild/camp/take");
                Assert.Equal("Waiting 2/30", donation.progressLabel.text);
                // The server keeps the troops as the program reads them again: the army less the two given, the hall's ten.
                Dictionary<string, object> keptTroops = (Dictionary<string, object>)state["troopData"], keptBasic = (Dictionary<string, object>)state["basicData"];
                Assert.Equal(barbarians - 2L, Convert.ToInt64(((Dictionary<string, object>)keptTroops["TROOPOBJECTS"])["BARBARIAN"]));
                Assert.Equal(10L, Convert.ToInt64(((Dictionary<string, object>)((Dictionary<string, object>)keptTroops["TROOPOBJECTS_IN_GUILDHALL"])["BARBARIAN"])["1"]));

                // The take's finish-now: the gems it shows are spent, the role stays, the take's cooldown is over (as kept too).
                Assert.True(JobsHost.StepUntil(() => donation.finishNowButtonGo.activeSelf && donation.finishNowGemLabel.text != ""));
                int gems = basic.gem, price = int.Parse(donation.finishNowGemLabel.text);
                Assert.True(price > 0);
                donation.gameObject.SendMessage("OnClickFinishNowButton");
                Assert.True(JobsHost.StepUntil(() => basic.gem == gems - price && !donation.finishNowButtonGo.activeSelf));
                Assert.Equal("master", basic.guildRole);
                Assert.Equal((long)basic.gem, Convert.ToInt64(keptBasic["GEM"]));
                Assert.True(Convert.ToInt64(keptBasic["GUILD_TROOP_TAKE_TIME"]) <= JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() - ConfigDataTable.instance.guildDonationCoolTime1);

                // The mate's 27 fill the camp to 29/30: after the donation's finish-now, the player's two are refused, nothing moves.
                mate.Send("/guild/camp/donate", new Dictionary<string, object> { { "donated_troops", new List<object> { new Dictionary<string, object> { { "kind", "BARBARIAN" }, { "lv", 1 }, { "count", 27 } } } } });
                donation.gameObject.SendMessage("OnClickDonationTabButton");
                Assert.True(JobsHost.StepUntil(() => donation.donationTab.activeSelf && donation.donationFinishNowButtonGo.activeSelf));
                donation.gameObject.SendMessage("OnClickDonationFinishNowButton");
                Assert.True(JobsHost.StepUntil(() => barbarian.troopSpriteImage.spriteName == "TroopCircleButton_barbarian"));
                barbarian.gameObject.SendMessage("Process");
                barbarian.gameObject.SendMessage("Process");
                donation.gameObject.SendMessage("OnClickDonationButton");
                Assert.True(JobsHost.StepUntil(() => NguiController.instance.systemMessageParent.GetComponentsInChildren<SystemMessage>().Any(m => m.label.text == "The guild troop camp is full.")));
                Assert.Equal(29L, Convert.ToInt64(((Dictionary<string, object>)mate.Send("/guild/camp/info", new Dictionary<string, object>())["guildcamp"])["troop_space"]));
                Assert.Equal(barbarians - 2, troops.GetTroopObjectsByTroopType(Player.Troop.TroopType.BARBARIAN).Count);
                Assert.Equal(barbarians - 2L, Convert.ToInt64(((Dictionary<string, object>)keptTroops["TROOPOBJECTS"])["BARBARIAN"]));
            }
        }

        // A guild made without a mark is listed in the guild window like any other.
        [Fact]
        public void GuildWithoutAMarkIsListed()
        {
            using (var village = new StartTitleTests.Village())
            {
                JobsSocial.AddPopups();
                JobsSocial.AddRepairedGuildHall(village.Server);
                JobsSocial.AddGuildWindows(false);
                new OtherPlayer(village.Server, "founder").Send("/guild/create", new Dictionary<string, object> { { "name", "Plain" }, { "type", "PUBLIC" } });
                NguiController.instance.buildHud.GetComponent<BuildHud>().OnClickGuildButton();
                GuildGuestWindow guest = WindowManager.instance.GetWindow<GuildGuestWindow>();
                Assert.True(JobsHost.StepUntil(() => guest.guildRecommendListGrid.GetComponentsInChildren<GuildListComponent>().Any(r => r.guildnameLabel.text == "Plain" && r.guildStatusLabel.text == "1/50")));
            }
        }

        // A guild chat message with braces in it is shown as typed.
        [Fact]
        public void GuildChatMessageWithBracesIsShownAsTyped()
        {
            using (var village = new StartTitleTests.Village())
            {
                JobsSocial.AddPopups();
                JobsSocial.AddRepairedGuildHall(village.Server);
                JobsSocial.AddGuildWindows(true);
                NguiController.instance.buildHud.GetComponent<BuildHud>().OnClickGuildButton();
                GuildGuestWindow guest = WindowManager.instance.GetWindow<GuildGuestWindow>();
                Assert.True(JobsHost.StepUntil(() => village.Server.Requests().Exists(r => r.path == "/guild/recommend")));
                guest.OnClickCreateGuildTabButton();
                guest.DidOnClickSelectGuildImageButton("1");
                guest.createInputNameLabel.text = "Lanterns";
                guest.OnClickCreateGuildButton();
                GuildJoinUserWindow guild = WindowManager.instance.GetWindow<GuildJoinUserWindow>();
                Assert.True(JobsHost.StepUntil(() => guild != null && guild.gameObject.activeSelf && guild.guildChatListTable.GetComponentInChildren<ChatListComponent>() != null));

                guild.InputMessageLabel.text = "Raid at {9} or }10{";
                guild.gameObject.SendMessage("OnClickMsgSendButton");
                Assert.True(JobsHost.StepUntil(() => Array.Exists(guild.guildChatListTable.GetComponentsInChildren<ChatListComponent>(), c => c.messageLabel.text == "Raid at {9} or }10{")));
            }
        }

        // The take's finish-now tapped twice before the server replies: one paid request is sent.
        [Fact]
        public void TakeFinishNowTappedTwiceSendsOneRequest()
        {
            using (var village = new StartTitleTests.Village())
            {
                JobsSocial.AddPopups();
                JobsSocial.AddRepairedGuildHall(village.Server);
                JobsHost.AddWindow<DonationWindow>("GUIPrefabs/Windows/DonationWindow", w =>
                {
                    w.shipToDonateButtons = JobsSocial.TroopButtons(w.donationShipGrid);
                    w.cancelDonataionButtons = JobsSocial.TroopButtons(w.donationTroopStationGrid);
                    w.transferredTroopButton = JobsHost.Prefab<TransferredTroopButton>();
                    JobsSocial.InScrollView(w.transferredTroopListGrid);
                });
                // The player's guild, and a take just made: its cooldown runs, on the server and in the program.
                OtherPlayer me = new OtherPlayer(village.Server, JWWW.instance.uid, JWWW.instance.sid);
                Player.Basic.BasicData basic = Main.instance.myPlayerDataManager.playerData.basicData;
                basic.guildUid = Convert.ToInt64(me.Send("/guild/create", new Dictionary<string, object> { { "name", "Lanterns" }, { "symbol", "1" }, { "type", "PUBLIC" } })["cur_guild_uid"]);
                basic.guildRole = "master";
                basic.guildSymbol = "1";
                basic.guildTroopTakeTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
                ((Dictionary<string, object>)village.Server.GetPlayer(JWWW.instance.uid).state["basicData"])["GUILD_TROOP_TAKE_TIME"] = basic.guildTroopTakeTime;

                JobsHost.MenuHud().gameObject.SendMessage("OnClickDonationButton");
                DonationWindow donation = WindowManager.instance.GetWindow<DonationWindow>();
                donation.gameObject.SendMessage("OnClickTransferTabButton");
                Assert.True(JobsHost.StepUntil(() => donation.finishNowButtonGo.activeSelf && donation.finishNowGemLabel.text != ""));
                int gems = basic.gem;
                donation.gameObject.SendMessage("OnClickFinishNowButton");
                donation.gameObject.SendMessage("OnClickFinishNowButton");
                Assert.True(JobsHost.StepUntil(() => basic.gem < gems && !donation.finishNowButtonGo.activeSelf));
                JobsHost.StepUntil(() => false, 60);
                Assert.Single(village.Server.Requests(), r => r.path == "/guild/camp/complete/cooltime");
            }
        }

        // The guild-war leaderboard is kept over a visit to the guild tab: back on its tab, its guilds are drawn again
        // without a second fetch, and the guild tab draws its own guilds.
        [Fact]
        public void GuildWarLeaderBoardIsKeptOverAVisitToTheGuildTab()
        {
            using (var village = new StartTitleTests.Village())
            {
                JobsSocial.AddPopups();
                // One guild in each ranking (the stand-in server's rankings are empty).
                village.Server.testAnswer = (r, p) => r.path != "/guild/war/ranking/guild" && r.path != "/ranking/guild" ? null
                    : new KeyValuePair<int, Dictionary<string, object>>(0, new Dictionary<string, object> { { "top", new List<object> { new Dictionary<string, object>
                        { { "name", r.path == "/ranking/guild" ? "Lanterns" : "Warband" }, { "num", 1L }, { "uid", 7L }, { "score", 30L }, { "totalTrophy", 30L }, { "symbol", "1" } } } } });
                JobsHost.AddWindow<GuildLeaderBoardWindow>("GUIPrefabs/Windows/GuildLeaderBoardWindow", w =>
                {
                    JobsHost.Fill(w.myRankingListComponent.AddComponent<UserRankingListComponent>());
                    w.guildRankingListComponent = JobsSocial.Row<GuildRankingListComponent>();
                    w.guildWarRankingListComponent = JobsSocial.Row<GuildRankingListComponent>();
                });
                NguiController.instance.buildHud.gameObject.SendMessage("OnClickLeaderBoardButton");
                GuildLeaderBoardWindow board = WindowManager.instance.GetWindow<GuildLeaderBoardWindow>();
                Func<UICircularGrid, string, bool> shows = (grid, name) => grid.GetComponentsInChildren<GuildRankingListComponent>().Select(c => c.guildnameLabel.text).SequenceEqual(new[] { name });

                board.OnClickGuildWarRankingTabButton();
                Assert.True(JobsHost.StepUntil(() => shows(board.guildWarRankingListGridWithoutMyGuild, "Warband")));
                board.OnClickGuildRankingTabButton();
                Assert.True(JobsHost.StepUntil(() => shows(board.guildRankingListGridWithoutMyGuild, "Lanterns")));
                board.OnClickGuildWarRankingTabButton();
                Assert.True(JobsHost.StepUntil(() => shows(board.guildWarRankingListGridWithoutMyGuild, "Warband")));
                JobsHost.StepUntil(() => false, 30);
                Assert.Single(village.Server.Requests(), r => r.path == "/guild/war/ranking/guild");
            }
        }
    }

    /// <summary>
    /// Guild war and guild attack: the war map entered from the build HUD during the registration, the master's
    /// apply refused while the guild is short of the member window's ten, then choosing the protectors from its apply panel; with Mira's guild registered the war is readied, then its
    /// first battle phase comes (a short phase on this server); the enemy protector's battle button on the war
    /// map, the battle window's heroes and tickets, the guild attack on the protector's village, the hero and
    /// troops deployed and the battle ended: the result goes to the server and the result window shows; back
    /// through the war map to the village.
    /// </summary>
    [Collection("Engine")]
    public class JobsGuildWarTests
    {
        // troopReadFails: the troop read on the way back to the war map is refused, so the error is shown and the village
        // is read again instead.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void GuildWarReadiedBetweenTwoRegisteredGuildsAndTheEnemyProtectorIsAttacked(bool troopReadFails)
        {
            using (var village = new StartTitleTests.Village())
            {
                village.Server.warPhase = 4;
                JobsHost.ModeScreens();
                GuildWarHud warHud = JobsHost.AddHud<GuildWarHud>("GuildWarHud");
                GuildWarProtectorButton slot = new GameObject("ProtectorA1").AddComponent<GuildWarProtectorButton>();
                slot.transform.SetParent(warHud.transform, false);
                slot.slot = ProtectorSlot.FORT_A_1;
                StartScene.FillReferences(slot);
                warHud.protectorButtonList = new[] { slot };
                GuildAttackHud attackHud = JobsHost.AddHud<GuildAttackHud>("GuildAttackHud");
                attackHud.battleDeployButtonPrefab = JobsHost.Prefab<AttackDeployButton>("BattleDeployButton", b => b.gameObject.AddComponent<UIImageButton>().target = b.deployButtonImage);
                JobsHost.Fill(attackHud.myInfo.AddComponent<GuildWarHudMyInfoUI>());
                // Three hero buttons, each two levels under the hero grid, and their skill buttons with a selection ring.
                foreach (GameObject heroSlot in JobsHost.Objects(attackHud.heroGrid.gameObject, "HeroSlot", 3))
                {
                    AttackDeployButton heroButton = JobsHost.Many<AttackDeployButton>(JobsHost.Objects(heroSlot, "Holder", 1)[0], "HeroDeployButton", 1)[0];
                    heroButton.gameObject.AddComponent<UIImageButton>().target = heroButton.deployButtonImage;
                    attackHud.heroDeployButtons.Add(heroButton);
                    UIImageButton skill = JobsHost.Many<UIImageButton>(attackHud.heroList, "SkillButton", 1)[0];
                    skill.target = JobsHost.Many<UISprite>(skill.gameObject, "Sprite", 1)[0];
                    new GameObject("SelectedRing").transform.SetParent(skill.transform, false);
                    attackHud.heroSkillButtons.Add(skill);
                }
                attackHud.skillIconSprite.AddRange(JobsHost.Many<UITexture>(attackHud.heroList, "SkillIcon", 3));
                attackHud.heroDeadImages = JobsHost.Objects(attackHud.heroList, "HeroDead", 3);
                // The controllers' resources as the Main prefab names them.
                Main.instance.guildWarController.audioResourcePath = "Audio/AudioController_Build_Prefab";
                Main.instance.guildAttackController.sceneryResourcePath = "System/Bg/Scenery/Scenery_Sky";
                Main.instance.guildAttackController.jEffectResourcePath = "Effect/JEffect_GuildAttack_Prefab";
                Main.instance.guildAttackController.heroSelectionPrefabRes = "Effect/HeroSelection";
                Resources.AddAsset("Effect/JEffect_GuildAttack_Prefab", JobsHost.Prefab<JEffect>("JEffect_GuildAttack", e => e.listEffects = new List<JEffect.Effect>()));
                // The level and skill shown over a hero in battle (NguiHud's prefab for it), and the pools of the shots.
                NguiController.instance.uiHeroSkillInfoRes = "GUIPrefabs/Hud/UIHeroSkillInfo";
                Resources.AddAsset(NguiController.instance.uiHeroSkillInfoRes, JobsHost.Prefab<UIHeroSkillInfo>("UIHeroSkillInfo"));
                if (JPool.instance == null) new GameObject("JPool").AddComponent<JPool>();
                JobsHost.AddWindow<GuildWarSelectUserWindow>("GUIPrefabs/Windows/GuildWarSelectUserWindow", w =>
                {
                    w.guildWarSelectUserGrid.AddComponent<UIGrid>();
                    w.guildWarSelectUserComponent = JobsHost.Prefab<GuildWarSelectedUserComponent>("MemberRow");
                });
                JobsHost.AddWindow<GuildWarBattleWindow>("GUIPrefabs/Windows/GuildWarBattleWindow", w =>
                {
                    JobsSocial.InScrollView(w.troopGrid, w.heroGrid);
                    w.troopGridContentPrefab = JobsHost.Prefab<TroopComponent>("TroopRow");
                    w.heroGridContentPrefab = JobsHeroTests.HeroListPrefab();
                    w.guildWarBattleWindowComponents = JobsHost.Many<GuildWarBattleWindowHeroComponent>(w.gameObject, "HeroSlot", 3);
                    foreach (GuildWarBattleWindowHeroComponent heroSlot in w.guildWarBattleWindowComponents)
                    {
                        heroSlot.equipList = JobsHost.Objects(heroSlot.gameObject, "Equip", 4);
                        heroSlot.equipUITextureList = JobsHost.Many<UITexture>(heroSlot.gameObject, "EquipTexture", 4);
                        heroSlot.equipBackgroundList = JobsHost.Many<UISprite>(heroSlot.gameObject, "EquipBackground", 4);
                        heroSlot.equipItemLevelList = JobsHost.Many<UILabel>(heroSlot.gameObject, "EquipLevel", 4);
                    }
                });
                JobsHost.AddWindow<GuildAttackResultWindow>("GUIPrefabs/Windows/GuildAttackResultWindow", w =>
                {
                    w.resultGo = JobsHost.Objects(w.gameObject, "Result", 2);
                    w.heroComponents = JobsHost.Many<AttackResultHeroComponent>(w.gameObject, "Hero", 3);
                });
                JobsHost.AddWindow<GuildAttackNextBattleWindow>("GUIPrefabs/Windows/GuildAttackNextBattleWindow",
                    w => w.troopComponentPrefab = JobsHost.Prefab<RenriVo.GUI.Components.ListComponent.TroopListComponent>("DeadTroop"));

                // The player's guild of nine (eight other members join it; a ninth later), and Mira's.
                OtherPlayer me = new OtherPlayer(village.Server, JWWW.instance.uid, JWWW.instance.sid);
                long guildUid = Convert.ToInt64(me.Send("/guild/create", new Dictionary<string, object> { { "name", "Lanterns" }, { "symbol", "1" }, { "type", "PUBLIC" } })["cur_guild_uid"]);
                List<long> members = new List<long> { me.uid };
                Action<int> join = i =>
                {
                    OtherPlayer member = new OtherPlayer(village.Server, "member" + i);
                    member.Send("/guild/join", new Dictionary<string, object> { { "guild_uid", guildUid } });
                    members.Add(member.uid);
                };
                for (int i = 1; i < 9; i++) join(i);
                new OtherPlayer(village.Server, "member1").Send("/game/change/nick", new Dictionary<string, object> { { "nickname", "Lamplighter" } });
                OtherPlayer mira = new OtherPlayer(village.Server, "mira");
                mira.Send("/game/change/nick", new Dictionary<string, object> { { "nickname", "Mira" } });
                long enemyUid = Convert.ToInt64(mira.Send("/guild/create", new Dictionary<string, object> { { "name", "Embers" }, { "symbol", "1" }, { "type", "PUBLIC" } })["cur_guild_uid"]);
                // The village read again as the server keeps it: the guild's, with a hero temple holding a knight.
                HeroInTemple(village.Server);
                JobsSocial.AddPopups();
                Assert.Equal(guildUid, Main.instance.myPlayerDataManager.playerData.basicData.guildUid);

                // The war's registration: the build HUD shows the war's button, which opens the war map on the apply panel.
                BuildHud buildHud = NguiController.instance.buildHud.GetComponent<BuildHud>();
                Assert.True(InTime(() => Main.instance.guildDataManager.guildWarStatus == GuildWarStatus.REGISTER && buildHud.guildWarIconButtonGo.activeSelf, 10));
                Assert.Equal(GuildWarGuildStatus.UNREGISTERED, Main.instance.guildDataManager.guildWarGuildStatus);
                buildHud.OnClickGuildWarMap();
                Assert.True(InTime(() => Main.instance.gameMode == Main.GameModeType.GUILD_WAR
                    && Main.instance.gameModeLoadingState == Main.GameModeLoadingState.LOAD_COMPLETE && warHud.gameObject.activeSelf && !warHud.mapFrameGo.activeSelf, 20));
                Assert.True(warHud.lobbyFrameGo.activeSelf);
                Assert.True(warHud.guildWarGo.activeSelf);
                Assert.True(warHud.warJoinMasterGo.activeSelf);

                // With nine members the apply is refused (the shipped count is the member window's ten): a message, no
                // window, no member list asked for. The ninth member joins; the lobby reads the guild again at its phase's end.
                Assert.Equal(9, Main.instance.guildDataManager.myGuildData.memberCount);
                int guildInfos = village.Server.Requests().Count(r => r.path == "/guild/info");
                warHud.gameObject.SendMessage("OnClickGuildWarApplyButton");
                Assert.Contains(NguiController.instance.systemMessageParent.GetComponentsInChildren<SystemMessage>(),
                    m => m.label.text == "Your guild needs at least 10 members to apply.");
                Assert.False(InTime(() => WindowManager.instance.curWindow != null || village.Server.Requests().Count(r => r.path == "/guild/info") > guildInfos, 1));
                join(9);
                Assert.True(InTime(() => Main.instance.guildDataManager.myGuildData.memberCount == 10, 10));

                // The master applies: the members who joined before this registration are listed and chosen, all ten.
                warHud.gameObject.SendMessage("OnClickGuildWarApplyButton");
                GuildWarSelectUserWindow choose = WindowManager.instance.GetWindow<GuildWarSelectUserWindow>();
                Assert.True(InTime(() => choose.selectedUserCountLabel.text == "10/10", 10));
                Assert.True(choose.confirmButton.isEnabled);
                Assert.Equal(10, choose.guildWarSelectUserGrid.GetComponentsInChildren<GuildWarSelectedUserComponent>().Count(row => row.isChecked));
                // A long nickname is cut on its row only; the guild's member keeps the full one.
                Assert.Contains(choose.guildWarSelectUserGrid.GetComponentsInChildren<GuildWarSelectedUserComponent>(), row => row.nameLabel.text == "Lampligh...");
                Assert.Contains(Main.instance.guildDataManager.myGuildData.memberList, m => m.nickName == "Lamplighter");
                choose.gameObject.SendMessage("OnClickConfirmButton");
                Assert.True(InTime(() => warHud.guildWarAppliedGo.activeSelf && !choose.gameObject.activeSelf, 10));
                List<object> protectors = (List<object>)village.Server.Requests().FindLast(r => r.path == "/guild/war/register").data["protector_uid_list"];
                Assert.Equal(members, protectors.Select(uid => Convert.ToInt64(uid)).OrderBy(uid => uid));

                // Half a phase before the program asks again, Mira's guild registers too, as her client sends it: the war
                // is readied, the player holding the first fort slot (a popup tells so), and a phase later its first battle
                // phase comes.
                Assert.True(InTime(() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() >= Main.instance.guildDataManager.guildWarNextTimestamp - village.Server.warPhase * 500L, 10));
                mira.Send("/guild/war/register", new Dictionary<string, object> { { "protector_uid_list", new List<object> { mira.uid } } });
                Assert.True(InTime(() => Main.instance.guildDataManager.guildWarStatus == GuildWarStatus.READY, 20));
                Assert.True(InTime(() => warHud.mapFrameGo.activeSelf && slot.isPlaced && slot.isMine, 10));
                Assert.Equal("Embers", Main.instance.guildDataManager.enemyGuildData.guildName);
                Assert.IsType<OneButtonPopup>(JobsSocial.Popup()).gameObject.SendMessage("OnClickOkButton");
                Assert.True(InTime(() => Main.instance.guildDataManager.guildWarStatus == GuildWarStatus.WAR1, 20));
                Assert.True(Main.instance.guildDataManager.guildWarNextTimestamp > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());

                // The enemy map: Mira's slot offers the battle, whose window shows the war's tickets and the knight chosen.
                warHud.gameObject.SendMessage("OnClickEnemyGuildMapTabButton");
                Assert.True(InTime(() => slot.isPlaced && slot.userNameLabel.text == "Mira", 10));
                slot.gameObject.SendMessage("OnClickProtectorButton");
                Assert.True(warHud.battleButtonGo.activeSelf);
                Assert.False(warHud.reconButtonGo.activeSelf);
                warHud.gameObject.SendMessage("OnClickBattleButton");
                GuildWarBattleWindow battle = null;
                Assert.True(InTime(() => (battle = WindowManager.instance.GetWindow<GuildWarBattleWindow>()) != null && battle.gameObject.activeSelf, 10));
                Assert.Equal("(3/3)", battle.guildWarTicketCount.text);
                Assert.Equal("1", battle.guildWarBattleWindowComponents[0].heroObject.id);
                battle.gameObject.SendMessage("OnClickAttackButton");

                // The guild attack on Mira's village with the knight: its attack button in the battle phase, the attack
                // started, the knight and the barbarians deployed, the battle ended.
                GuildAttackController attack = Main.instance.guildAttackController;
                Assert.True(JobsHost.StepUntil(() => Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK
                    && Main.instance.gameModeLoadingState == Main.GameModeLoadingState.LOAD_COMPLETE && attackHud.gameObject.activeSelf, 3000));
                Assert.Equal(new List<object> { "1" }, village.Server.Requests().FindLast(r => r.path == "/guild/war/battlefield/save_selected_heroes").data["selected_heroes"]);
                Dictionary<string, object> visit = village.Server.Requests().FindLast(r => r.path == "/guild/war/protector/visit").data;
                Assert.Equal(enemyUid, Convert.ToInt64(visit["guild_uid"]));
                Assert.Equal((long)ProtectorSlot.FORT_A_1, Convert.ToInt64(visit["pos"]));
                Player.PlayerData mine = Main.instance.myPlayerDataManager.playerData;
                Assert.Equal(mira.uid, mine.enemyPlayerData.userId);
                Assert.True(attackHud.attackBtnGo.activeSelf);
                attackHud.OnClickBattleButton();
                Assert.IsType<TwoButtonPopup>(JobsSocial.Popup()).gameObject.SendMessage("OnClickFirstButton");
                Assert.True(JobsHost.StepUntil(() => attack.state == BattleController.StateType.BATTLE));
                Dictionary<string, object> started = village.Server.Requests().FindLast(r => r.path == "/guild/war/attack/start").data;
                Assert.Equal(enemyUid, Convert.ToInt64(started["guild_uid"]));
                // The knight's button is pressed first: a tap on the map puts him down, then the barbarians.
                Assert.Equal("1", Assert.Single(attack.heroObjectsInHeroTemple).id);
                Vector3 east = new Vector3(40.5f, 0f, -21.5f);
                JobsHost.TapMap(east);
                Assert.Equal(1, mine.heroData.deployedHeroObjectCount);
                attackHud.troopDeploybuttonsUiGrid.GetComponentsInChildren<AttackDeployButton>(true).Single(b => b.deployTroopType == Player.Troop.TroopType.BARBARIAN).gameObject.SendMessage("Process");
                for (int i = 0; i < 5; i++) JobsHost.TapMap(east);
                Assert.True(mine.troopData.isAllTroopObjectsDeployed);
                attackHud.OnClickEndBattleButton();
                Assert.IsType<TwoButtonPopup>(JobsSocial.Popup()).gameObject.SendMessage("OnClickFirstButton");

                // The result: the battle as deployed goes to the server, and the window shows what it answers.
                GuildAttackResultWindow result = null;
                Assert.True(JobsHost.StepUntil(() => (result = WindowManager.instance.GetWindow<GuildAttackResultWindow>()) != null && result.gameObject.activeSelf
                    && attack.attackResult != null, 600));
                Dictionary<string, object> ended = village.Server.Requests().FindLast(r => r.path == "/guild/war/attack/end").data;
                Assert.Equal(enemyUid, Convert.ToInt64(ended["guild_uid"]));
                Assert.Equal((long)ProtectorSlot.FORT_A_1, Convert.ToInt64(ended["pos"]));
                Assert.Equal(5L, Convert.ToInt64(Assert.Single((Dictionary<string, object>)ended["deployedTroop"]).Value));
                Assert.Equal(new List<object> { "1" }, ended["deployedHero"]);
                Assert.True(JobsHost.StepUntil(() => result.destroyedRateLabel.text == "0%"));
                Assert.Equal("0", result.obtainedScore.text);
                Assert.True(result.heroComponents[0].gameObject.activeSelf);
                Assert.Equal(BattleController.StateType.LOSE, attack.state);

                // Home: the result's return button offers the next battle, which is declined; back on the war map, its close
                // button leads to the village.
                result.gameObject.SendMessage("OnClickReturnHomeButton");
                if (troopReadFails)
                {
                    JobsSocial.AddPopups();
                    village.Server.testAnswer = (r, p) => r.path == "/game/partialread"
                        ? new KeyValuePair<int, Dictionary<string, object>>(1, null) : (KeyValuePair<int, Dictionary<string, object>>?)null;
                    WindowManager.instance.GetWindow<GuildAttackNextBattleWindow>().gameObject.SendMessage("OnClickSecondButton");
                    Assert.True(JobsHost.StepUntil(() => Main.instance.gameMode == Main.GameModeType.BUILD
                        && Main.instance.gameModeLoadingState == Main.GameModeLoadingState.LOAD_COMPLETE && StartScene.TownHall != null, 3000));
                    Assert.Contains(NguiController.instance.systemMessageParent.GetComponentsInChildren<SystemMessage>(),
                        m => m.label.text == NetworkManager.instance.GetErrorMessage(JWWW.ServerErrorType.Unknown));
                    return;
                }
                WindowManager.instance.GetWindow<GuildAttackNextBattleWindow>().gameObject.SendMessage("OnClickSecondButton");
                Assert.True(JobsHost.StepUntil(() => Main.instance.gameMode == Main.GameModeType.GUILD_WAR
                    && Main.instance.gameModeLoadingState == Main.GameModeLoadingState.LOAD_COMPLETE && warHud.gameObject.activeSelf, 3000));
                Assert.False(attackHud.gameObject.activeSelf);
                warHud.gameObject.SendMessage("OnClickCloseButton");
                Assert.True(JobsHost.StepUntil(() => Main.instance.gameMode == Main.GameModeType.BUILD
                    && Main.instance.gameModeLoadingState == Main.GameModeLoadingState.ZOOM_COMPLETE && StartScene.TownHall != null, 3000));
                Assert.False(warHud.gameObject.activeSelf);
            }
        }

        // The troop read on the way to guild war refused, from either way there: the error is shown and the village is
        // rebuilt, the loading screen down.
        [Fact]
        public void GuildWar_TroopReadFails_ErrorShownAndVillageComesBack()
        {
            using (var village = new StartTitleTests.Village())
            {
                JobsHost.ModeScreens();
                JobsSocial.AddPopups();
                village.Server.testAnswer = (r, p) => r.path == "/game/partialread"
                    ? new KeyValuePair<int, Dictionary<string, object>>(1, null) : (KeyValuePair<int, Dictionary<string, object>>?)null;
                System.Reflection.FieldInfo loading = typeof(NguiController).GetField("_loadingType", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                // From the village's guild war button, then from the join request popup's enter button.
                JobsHost.AddPopup<GuildWarJoinRequestPopup>("GUIPrefabs/Popup/GuildWarJoinRequestPopup");
                foreach (Action move in new Action[] { () => NguiController.instance.buildHud.GetComponent<BuildHud>().OnClickGuildWarMap(),
                    () =>
                    {
                        // The rebuilt village's notices closed first, as the player closes them.
                        for (int i = 0; i < 5 && JobsSocial.Popup() is OneButtonPopup; i++) JobsSocial.Popup().gameObject.SendMessage("OnClickOkButton");
                        PopupManager.instance.Enqueue<GuildWarJoinRequestPopup>(1, BasePopup.PopupType.NORMAL);
                        JobsSocial.Popup().gameObject.SendMessage("OnClickEnterGuildWarHudButton");
                    } })
                {
                    int reads = village.Server.Requests().FindAll(r => r.path == "/game/partialread").Count;
                    move();
                    Assert.True(JobsHost.StepUntil(() => village.Server.Requests().FindAll(r => r.path == "/game/partialread").Count > reads, 600));
                    Assert.True(JobsHost.StepUntil(() => Main.instance.gameMode == Main.GameModeType.BUILD
                        && Main.instance.gameModeLoadingState == Main.GameModeLoadingState.ZOOM_COMPLETE
                        && (NguiController.LoadingType)loading.GetValue(NguiController.instance) == NguiController.LoadingType.NONE, 600));
                    Assert.Contains(NguiController.instance.systemMessageParent.GetComponentsInChildren<SystemMessage>(),
                        m => m.label.text == NetworkManager.instance.GetErrorMessage(JWWW.ServerErrorType.Unknown));
                }
            }
        }

        // The player's village as the server keeps it later: a hero temple holding the knight; read again and rebuilt as
        // the program does on coming back from a battle.
        static void HeroInTemple(Server server)
        {
            Dictionary<string, object> state = server.GetPlayer(JWWW.instance.uid).state;
            Dictionary<string, object> bgData = (Dictionary<string, object>)state["bgData"];
            ((Dictionary<string, object>)bgData["BGOBJECTS"])["10"] = new Dictionary<string, object> { { "UID", "10" }, { "PID", 1101 }, { "TC", new List<object> { 30, 14 } } };
            bgData["CREATED_BGOBJECT_COUNT"] = 10;
            state["heroData"] = new Dictionary<string, object>
            {
                { "CREATED_HERO_COUNT", 1 },
                { "HERO_INFO_LIST", new Dictionary<string, object> { { "1", new Dictionary<string, object> {
                    { "HERO_ID", "1" }, { "HERO_PRODUCTTABLE_ID", "knight_man_1" }, { "MY_BGHEROTEMPLE_ID", "10" } } } } },
            };
            NetworkManager.instance.RequestReadAll((error, data) => Main.instance.buildController.Exit(Main.GameModeType.BUILD,
                new Dictionary<string, object> { { "PLAYER_DATA", data }, { "IS_ZOOM", false } }));
            Assert.True(InTime(() => StartScene.VillageUp && Main.instance.myPlayerDataManager.playerData.bgData.cachedBgHeroTemple.Count == 1, 60));
        }

        // Steps the frames in real time, as start/ steps them: the program's clock of the server, which runs with the
        // frames, is kept from running ahead of the server's. Until done holds or the seconds pass; gives done's last value.
        static bool InTime(Func<bool> done, double seconds)
        {
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            while (!done() && watch.Elapsed.TotalSeconds < seconds)
            {
                EngineLoop.Step();
                long ahead = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                if (ahead > 0) System.Threading.Thread.Sleep((int)Math.Min(ahead, 1000));
            }
            return done();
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

        // The guild windows as their prefabs hold them: the guest window on its recommend tab and, with withJoinUserWindow,
        // the member's window with its chat row.
        public static void AddGuildWindows(bool withJoinUserWindow)
        {
            JobsHost.AddWindow<GuildGuestWindow>("GUIPrefabs/Windows/GuildGuestWindow", w =>
            {
                w.recommendTabButton.isChecked = true;
                w.guildRecommendListComponent = Row<GuildListComponent>();
                InScrollView(w.guildRecommendListGrid, w.invitationListGrid, w.guildSearchListGrid);
            });
            if (withJoinUserWindow)
                JobsHost.AddWindow<GuildJoinUserWindow>("GUIPrefabs/Windows/GuildJoinUserWindow", w =>
                {
                    w.guildChatListComponent = Row<ChatListComponent>();
                });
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
