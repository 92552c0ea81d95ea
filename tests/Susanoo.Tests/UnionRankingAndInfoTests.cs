using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Jalsato.Service.Susanoo;
using Jalsato.Service.Susanoo.UserData;
using Jalsato.Ville;
using Player = UnityEngine.Host.Player;
using LWF.Host;
using Xunit;
using UserDataData = Jalsato.Service.Susanoo.UserData.Data;
using UnionApi = Jalsato.Service.Susanoo.ServerAPI.Union;

namespace Susanoo.Tests
{
    // Multiplayer lobby, union, union chat and reinforcements, ranking, info window.
    [Collection("Play 40")]
    public class UnionRankingAndInfoTests
    {
        static UserDataData Data { get { return AnimalMain.Instance.UserData; } }

        /// <summary>A press once the screen takes input again (a person cannot press while it loads).</summary>
        static void PressWhenReady(Game game, string lwf, string button)
        {
            game.Until(() => LwfHost.Buttons(lwf).Contains(button) && !ViewEngine.GetInstance().IsInteractionBlocked, 300);
            game.Press(lwf, button);
        }

        /// <summary>The row (movie full name) of a list whose text field shows that text, e.g. a player's name; null while none does.</summary>
        internal static string Row(string lwf, string field, string text)
        {
            return LwfHost.Texts(lwf).Where(t => t.name == field && t.text == text).Select(t => t.movie).FirstOrDefault();
        }

        /// <summary>A typed touch on a part (e.g. ".btnMc.btn") of the row that shows that text, once the screen shows it and takes input.</summary>
        internal static void TouchRow(Game game, string lwf, string field, string text, string part)
        {
            game.Until(() => Row(lwf, field, text) != null, 300);
            TouchAtRest(game, lwf, Row(lwf, field, text) + part);
        }

        /// <summary>The screen point of a button or movie (full name) once it has come to rest (dialogs grow in, cards slide in) and the screen takes input.</summary>
        internal static UnityEngine.Vector2 AtRest(Game game, string lwf, string name)
        {
            UnityEngine.Vector2? last = null;
            int still = 0;
            game.Until(() => {
                UnityEngine.Vector2? at = LwfHost.ScreenPoint(lwf, name);
                still = at != null && at.Equals(last) ? still + 1 : 0;
                last = at;
                return still > 2 && !ViewEngine.GetInstance().IsInteractionBlocked;
            }, 300);
            return last.Value;
        }

        /// <summary>A typed touch on a button or movie (full name) once it has come to rest, and the frame its release is read in (an ended touch still counts in its own frame).</summary>
        internal static void TouchAtRest(Game game, string lwf, string name)
        {
            AtRest(game, lwf, name);
            game.Touch(lwf, name);
            game.Frames(1);
        }

        /// <summary>The ranking, the rival's row touched, then that button of its menu (e.g. his union's).</summary>
        internal static void RivalFromRanking(Game game, string button)
        {
            OpenRanking(game);
            TouchRow(game, "ranking", "txtPlayerName", "Rival", ".btnMc.btn");
            game.Tap("ranking", button);
        }

        /// <summary>The game at home with any game-play tip it opened read and closed.</summary>
        static Game AtHome()
        {
            Game game = Game.AtHome();
            // The tips load while the home screen starts.
            game.Frames(30);
            foreach (string tip in LwfHost.Names().Where(n => n.StartsWith("tutorial.GamePlay_Tips_") && LwfHost.Shown(n)).ToList())
            {
                game.Tap(tip, "btnOKTutorial");
            }
            return game;
        }

        static void OpenRanking(Game game)
        {
            game.Fire("ui", "SHOW_WINDOW_RANKING");
            // Input is held until the league and the list have come.
            game.Until(() => ViewEngine.GetInstance().IsInteractionBlockedBy("Ranking"), 30);
            game.Until(() => !ViewEngine.GetInstance().IsInteractionBlocked, 300);
        }

        static void CloseWindow(Game game)
        {
            game.Fire("windowBase", "CLOSE_WINDOWBASE");
            game.Until(() => !LwfHost.Shown("windowBase"), 300);
        }

        const long UnionFlag = 20;

        // The union flag's menu: on the search tab the rival's union found by its id, its row opening its detail; the create tab: a name typed, a flag bought, the join condition touched, the price pressed (orb); soldiers asked for
        // from the flag's menu; on the detail tab a member made an elder and excluded; then the union left.
        [Fact]
        public void UnionIsFoundedUnderABoughtFlagAsksForSoldiersAndIsLeft()
        {
            Game game = AtHome();
            var player = game.Host.Server.State.Player["player"];
            long orb = Data.GetPlayerOrb();
            OpenFlagMenu(game);
            game.Tap("buildingMenu", "btnBuildingMenuUnionSearch");
            game.Press("unionJoin", "_root.target.unionJoin.btnTxtInput");
            game.Line("type 3001");
            game.Tap("unionJoin", "btnSearch");
            TouchRow(game, "unionJoin", "txtUnionName", "Union 3001", ".btnMc.btn");
            game.Until(() => Row("unionJoinDetail", "txtUnionId", "3001") != null && Row("unionJoinDetail", "txtPlayerName", "Rival") != null && !ViewEngine.GetInstance().IsInteractionBlocked, 300);
            game.Tap("windowBase", "btnBackWindowBase");
            PressWhenReady(game, "windowBase", "_root.targetTab.tab.tabDown2.btn");
            game.Press("unionCreate", "_root.target.unionCreate.btnUnionName");
            Player.KeyboardText = "Rivals";
            game.Frames(2);
            // The red flag costs 10 crystals (master_union_flag 20): bought from the flag list, then flown.
            long crystal = Data.GetPlayerCrystal();
            game.Tap("unionCreate", "btnFlagSelect");
            TouchAtRest(game, "unionCreateFlagSelect", "_root.target.unionCreateFlagSelect.scrollMaskSet.targetFlagUnit.flagUnit1.targetFlag");
            game.Until(() => LwfHost.Names().Contains("crystalConsumptionDialog") && !ViewEngine.GetInstance().IsInteractionBlocked, 300);
            game.Fire("crystalConsumptionDialog", "onButtonYes");
            game.Until(() => player["union_flags_purchased"].Count == 1 && !LwfHost.Shown("windowBase2"), 300);
            Assert.Equal(20, (long)player["union_flags_purchased"][0]);
            Assert.Equal(crystal - 10, Data.GetPlayerCrystal());
            Assert.Equal(crystal - 10, (long)player["crystal"]);
            // The join condition is picked by a touch on its pull-down's entry.
            TouchAtRest(game, "unionCreate", "_root.target.unionCreate.btnPullDown_join.btn");
            game.Fire("unionCreate", "onShowUnionCreatePullDown_join");
            TouchRow(game, "unionCreate", "txt", "Invite only", ".btnMc.btn");
            game.Fire("unionCreate", "onHideUnionCreatePullDown_join");
            game.Tap("unionCreate", "btnPriceUnionCreate");
            game.Until(() => (long)player["union_id"] != 0 && Data.PlayerHasJoinedUnion(), 300);
            // The union costs 10 orb (master_field_object_level_upgrade 950001).
            Assert.Equal(orb - 10, Data.GetPlayerOrb());
            Assert.Equal(orb - 10, (long)player["orb"]);
            var union = game.Host.Server.State.Unions[(ulong)(long)player["union_id"]];
            Assert.Equal(new object[] { "Rivals", 20L, 1L }, new object[] { (string)union["union_name"], (long)union["master_field_object_id"], (long)union["qualify"] });
            // The flag's menu comes back, now with the union's detail and the soldier request.
            game.Tap("buildingMenu", "btnBuildingMenuSoldierRequest");
            game.Press("messageInputDialog", "_root.btnBase");
            Player.KeyboardText = "Send knights";
            game.Frames(2);
            game.Tap("messageInputDialog", "btnYesMessageInputDialog");
            game.Until(() => !LwfHost.Shown("messageInputDialog"), 300);
            var request = game.Host.Server.State.UnionChat.Last();
            Assert.Equal(new object[] { "Send knights", 2L, player["union_id"].ToString(), 20L }, new object[] { (string)request["comment"], (long)request["type"], request["union_id"].ToString(), (long)request["reinforcement"]["require_count"] });
            // The next request waits for the cool-down.
            Assert.False(Data.CanRequestReinforcements());
            // The rival asked to join the new union, twice: one request declined, the other let in from the info window's union notices.
            var rival = game.Host.Server.State.Others[0]["player"];
            lock (game.Host.Server.State.Lock) { GameServer.Notices.JoinRequest(game.Host.Server.State, rival); }
            VillageTests.TapMap(game, 2, 2);
            // He, in another union, is invited from the ranking's row: the server's answer is toasted.
            Toast.SharedInstance().ClearMessages();
            OpenRanking(game);
            // The player's row flies his union's red flag (the newest one attached).
            game.Until(() => Row("ranking", "txtPlayerName", "Player") + ".targetFlag" == LwfHost.Find("flag_s.flagRed")?.parent.GetFullName(), 300);
            TouchRow(game, "ranking", "txtPlayerName", "Rival", ".btnMc.btn");
            TouchAtRest(game, "ranking", "_root.target.rankingPlayer.playerMenu.scrollMaskSet.btnUnionInviteBattleLog.btn");
            game.Fire("ranking", "onPressbtnUnionInviteBattleLog");
            game.Until(() => AlertToastTests.Toasts().Contains("Invitation sent") && !ViewEngine.GetInstance().IsInteractionBlocked, 300);
            CloseWindow(game);
            int mark = game.LogMark();
            game.Fire("ui", "SHOW_WINDOW_INFO");
            PressWhenReady(game, "windowBase", "_root.targetTab.tab.tabDown3.btn");
            game.Until(() => game.LoggedSince(mark, "[StateMachine:Building] StateUnionNews"), 300);
            TouchRow(game, "unionNotice", "txtTitle", "Join request", ".btnMcNo.btn");
            game.Until(() => Data.GetUnionNoticeListFromCache().Length == 1 && !ViewEngine.GetInstance().IsInteractionBlocked, 300);
            Assert.NotEqual((long)player["union_id"], (long)rival["union_id"]);
            TouchRow(game, "unionNotice", "txtTitle", "Join request", ".btnMcYes.btn");
            game.Until(() => (long)rival["union_id"] == (long)player["union_id"] && Data.GetUnionNoticeListFromCache().Length == 0, 300);
            CloseWindow(game);
            // He is made an elder from the member list, then excluded.
            OpenFlagMenu(game);
            game.Tap("buildingMenu", "btnBuildingMenuUnionDetail");
            // The leader's edit of the union's message is kept in its state.
            game.Tap("myUnion", "btnEdit");
            game.Press("unionCreate", "_root.target.unionCreate.btnDescription");
            Player.KeyboardText = "We fight";
            game.Frames(2);
            game.Tap("unionCreate", "btnComplete");
            game.Until(() => (string)union["message"] == "We fight", 300);
            TouchRow(game, "myUnion", "txtPlayerName", "Rival", ".btnMc.scroll_pane_btn");
            game.Tap("myUnion", "btnPromotionToElder");
            game.Until(() => union.Keys.Contains("roles") && (long)union["roles"]["2002"] == 1 && !ViewEngine.GetInstance().IsInteractionBlocked, 300);
            // A menu action pressed while the menu, touched away, fades out is not taken.
            TouchRow(game, "myUnion", "txtPlayerName", "Rival", ".btnMc.scroll_pane_btn");
            game.Press("myUnion", "_root.target.myUnion.btnMc.scroll_pane_btn");
            game.Tap("myUnion", "btnExclude");
            TouchRow(game, "myUnion", "txtPlayerName", "Rival", ".btnMc.scroll_pane_btn");
            game.Tap("myUnion", "btnExclude");
            game.Tap("messageInputDialog", "btnYesMessageInputDialog");
            game.Until(() => (long)rival["union_id"] == 0 && Row("myUnion", "txtPlayerName", "Rival") == null && !ViewEngine.GetInstance().IsInteractionBlocked, 300);
            rival["union_id"] = 3001;
            game.Tap("myUnion", "btnExit");
            game.Fire("PopupWindow", "OkPress");
            game.Fire("PopupWindow", "Done");
            game.Until(() => (long)player["union_id"] == 0 && !Data.PlayerHasJoinedUnion() && !LwfHost.Shown("windowBase"), 300);
            // Away from the flag's menu.
            VillageTests.TapMap(game, 2, 2);
            Assert.False(LwfHost.Shown("buildingMenu"));
        }

        static void OpenFlagMenu(Game game)
        {
            VillageTests.TapObject(game, UnionFlag);
            // The first tap on the flag explains the unions.
            if (LwfHost.Shown("tutorial.GamePlay_Tips_7"))
            {
                game.Tap("tutorial.GamePlay_Tips_7", "btnOKTutorial");
            }
        }

        // Union 3001 invites the player (server invite): the info window's union tab lists it, Yes takes him in; a second
        // invitation's Yes is refused while he is in a union, its No removes it.
        [Fact]
        public void UnionsInvitationIsAcceptedFromTheInfoWindow()
        {
            Game game = AtHome();
            var player = game.Host.Server.State.Player["player"];
            Toast.SharedInstance().ClearMessages();
            foreach (string answer in new[] { "Invitation accepted", "You are already in a union." })
            {
                game.Line("server invite");
                int mark = game.LogMark();
                game.Fire("ui", "SHOW_WINDOW_INFO");
                PressWhenReady(game, "windowBase", "_root.targetTab.tab.tabDown3.btn");
                game.Until(() => game.LoggedSince(mark, "[StateMachine:Building] StateUnionNews") && Row("unionNotice", "txtComment", "Union 3001 invites you to join.") != null, 300);
                TouchRow(game, "unionNotice", "txtTitle", "Union invitation", ".btnMcYes.btn");
                game.Until(() => AlertToastTests.Toasts().Contains(answer) && (long)player["union_id"] == 3001 && Data.PlayerHasJoinedUnion(), 300);
                if (answer == "Invitation accepted")
                {
                    CloseWindow(game);
                }
            }
            TouchRow(game, "unionNotice", "txtTitle", "Union invitation", ".btnMcNo.btn");
            game.Until(() => AlertToastTests.Toasts().Contains("Invitation declined") && Data.GetUnionNoticeListFromCache().Length == 0, 300);
            CloseWindow(game);
            LeaveRivalsUnion(game);
        }

        // The crystal present's row, then all the others.
        [Fact]
        public void PresentBoxReceivesOnePresentThenAll()
        {
            Game game = AtHome();
            long orb = Data.GetPlayerOrb(), crystal = Data.GetPlayerCrystal();
            int mark = game.LogMark();
            game.Fire("ui", "SHOW_WINDOW_INFO");
            PressWhenReady(game, "windowBase", "_root.targetTab.tab.tabDown2.btn");
            game.Until(() => game.LoggedSince(mark, "[StateMachine:Building] StatePresentBox"), 300);
            TouchRow(game, "presentBox", "txtItemName", "Crystal", ".btnMc.btn");
            game.Until(() => Data.GetPlayerCrystal() == crystal + 10 && Data.GetPresentListFromCache().All(p => p.PresentId != 2), 300);
            Assert.Equal(orb, Data.GetPlayerOrb());
            game.Tap("presentBox", "btnAllGetPresentBox");
            game.Fire("PopupWindow", "OkPress");
            game.Fire("PopupWindow", "Done");
            game.Until(() => game.Host.Server.State.Player["presents"].Count == 0, 300);
            Assert.Equal(orb + 100, Data.GetPlayerOrb());
            Assert.Equal(orb + 100, (long)game.Host.Server.State.Player["player"]["orb"]);
            CloseWindow(game);
        }

        [Fact]
        public void RankingShowsTheOwnPlaceAndTheUnionLeagues()
        {
            Game game = AtHome();
            int mark = game.LogMark();
            game.Fire("ui", "SHOW_WINDOW_RANKING");
            game.Until(() => game.LoggedSince(mark, "[StateMachine:Building] StateRanking"), 300);
            // The rival of the server's players has more trophies: the player's row is the second.
            game.Until(() => Row("ranking", "txtPlayerName", "Player") != null, 300);
            Assert.EndsWith(".rankUnitTop31", Row("ranking", "txtPlayerName", "Player"));
            PressWhenReady(game, "windowBase", "_root.targetTab.tab.tabDown2.btn");
            game.Until(() => game.LoggedSince(mark, "[StateMachine:Building] StateUnionRanking"), 300);
            // The unions held are listed; the rival's row opens its detail: its menu, closed once by a touch beside it, opened again takes its first touch.
            TouchRow(game, "ranking", "txtUnionName", "Union 3001", ".btnMc.btn");
            game.Touch(20, 20);
            game.Until(() => !LwfHost.Buttons("ranking").Any(b => b.Contains(".playerMenu.")), 30);
            TouchRow(game, "ranking", "txtUnionName", "Union 3001", ".btnMc.btn");
            TouchAtRest(game, "ranking", "_root.target.rankingUnion.playerMenu.scrollMaskSet.btnUnionBattleLog.btn");
            game.Fire("ranking", "onPressbtnUnionBattleLog");
            game.Until(() => Row("unionJoinDetail", "txtUnionId", "3001") != null, 300);
            game.Fire("windowBase2", "CLOSE_WindowBase2Event");
            // Closed, the detail goes back to the union tab: its info button opens the union league page.
            game.Tap("ranking", "btnInfoRanking");
            game.Until(() => LwfHost.Shown("unionLeagueDetail"), 300);
            game.Fire("windowBase2", "CLOSE_WindowBase2Event");
            CloseWindow(game);
        }
    
        [Fact]
        public void PublicLobbyOfTheAbyssGateIsJoinedAndLeft()
        {
            Game game = AtHome();
            game.Fire("ui", "SHOW_WINDOW_BATTLE");
            game.Press("battleMap", "_root.mapView.targetMap.map1.point2.btn");
            game.Fire("battleMap", "onHideAreaPoint");
            game.Fire("battleMap", "goArea_mapUnit");
            TouchAtRest(game, "battleMap", "_root.targetStage.stageView.target.xunit0.btnMc.btn");
            // The first visit to the gate explains the co-op battle.
            game.Tap("tutorial.GamePlay_Tips_4", "btnOKTutorial");
            game.Tap("lobbySelectDialog", "btnPublicLobbySelect");
            game.Until(() => LwfHost.Buttons("lobby").Contains("_root.target.lobby.stageInfo.btnReadyLobby.btn"), 300);
            // The player's lobby (the rival's invitation keeps his own open once the notices were read).
            Func<LitJson.JsonData> mine = () => game.Host.Server.State.Lobbies.Values.FirstOrDefault(l => (long)l["players"][0]["id"] == (long)Data.GetPlayerId());
            game.Until(() => mine() != null, 300);
            var lobby = mine();
            Assert.Equal(1, (int)lobby["type"]);
            Assert.Equal(2, (int)lobby["field_id"]);
            // A chat line: the text field opens the keyboard, the line typed is sent and listed.
            game.Touch("lobby", "_root.target.lobby.chatInput.btn");
            game.Line("type Hello all");
            game.Tap("lobby", "btnSendLobby");
            game.Until(() => LwfHost.Texts("lobby").Any(t => t.text == "Hello all"), 300);
            Assert.Contains(game.Host.Server.State.LobbyChat, r => (string)r["comment"] == "Hello all");
            game.Tap("windowBase", "btnBackWindowBase");
            game.Until(() => mine() == null, 300);
            game.Tap("lobbySelectDialog", "btnCloseLobbySelect");
            game.Tap("battleMap", "btnCloseBattleMap");
            // The black fade's timeline ends with onFadeOut.
            game.Until(() => {
                if (LwfHost.Events("blackFadeOut").Contains("onFadeOut")) {
                    LwfHost.Fire("blackFadeOut", "onFadeOut");
                }
                return !LwfHost.Shown("battleMap") && LwfHost.Buttons("ui").Contains("_root.btnAttackUIMain.btn");
            }, 600);
            // The lobby chat's first page came without an error.
            Assert.False(ErrorEngine.IsBusy);
        }
    
        // Back from the rival's village with the league dropped since: the ranking first shows the league change.
        [Fact]
        public void LeagueDropIsShownBeforeTheRanking()
        {
            Game game = AtHome();
            var player = game.Host.Server.State.Player["player"];
            RivalFromRanking(game, "btnVisitBattleLog");
            BattleAndVisitTests.Until(game, () => LwfHost.Shown("anotherField"), 600);
            player["last_personal_league_id"] = 2;
            game.Tap("anotherField", "btnBackHomeAnotherField");
            BattleAndVisitTests.Until(game, () => LwfHost.Buttons("ui").Contains("_root.btnAttackUIMain.btn") && Data.GetPlayerName() == "Player" && !ViewEngine.GetInstance().IsInteractionBlocked, 900);
            player["last_personal_league_id"] = 1;
            int mark = game.LogMark();
            game.Fire("ui", "SHOW_WINDOW_RANKING");
            game.Tap("leagueUpDown", "btnOkLeagueUpDown");
            game.Until(() => game.LoggedSince(mark, "[StateMachine:Building] StateRanking") && !ViewEngine.GetInstance().IsInteractionBlocked, 300);
            CloseWindow(game);
        }

        // From the rival's row of the ranking: its union's detail, join; a word in the union chat; then leave.
        [Fact]
        public void RivalsUnionIsJoinedChattedInAndLeft()
        {
            Game game = AtHome();
            JoinRivalsUnion(game);
            game.Tap("unionChatWindow", "btnOpen");
            TouchAtRest(game, "unionChat", "_root.target.unionChat.btnTxtInput");
            game.Line("type Hello");
            game.Tap("unionChat", "btnSubmit");
            game.Until(() => game.Host.Server.State.UnionChat.Any(r => (string)r["comment"] == "Hello" && (long)r["union_id"] == 3001), 300);
            // The window reads the union's chat: the comment comes back as the newest record, above the rival's request.
            game.Until(() => Row("unionChat", "txtNormal", "Hello") != null, 300);
            Assert.True(LwfHost.ScreenPoint("unionChat", Row("unionChat", "txtNormal", "Hello")).Value.y > LwfHost.ScreenPoint("unionChat", Row("unionChat", "txtGreen", "Help")).Value.y);
            game.Tap("unionChatWindow", "btnClose");
            LeaveRivalsUnion(game);
        }

        // The rival has asked its union for soldiers; in the union chat the player gives a fighter from the gate through the dialog.
        [Fact]
        public void MembersSoldierRequestIsAnsweredWithAFighterFromTheGate()
        {
            Game game = AtHome();
            var state = game.Host.Server.State;
            JoinRivalsUnion(game);
            // Union 3001's chat holds the rival's request (server data).
            var request = state.UnionChat.First(r => (long)r["union_id"] == 3001 && r.Keys.Contains("reinforcement"));
            long fighters = Fighters();
            game.Tap("unionChatWindow", "btnOpen");
            TouchRow(game, "unionChat", "txtGreen", "Help", ".unitBtn.btnMcSubmit.btn");
            TouchAtRest(game, "unionChatDialog", "_root.scrollMaskSet.target.soldier_unit0.unit.btnMc.btn");
            game.Tap("unionChatDialog", "btnSubmit");
            game.Until(() => Data.donations.ContainsKey(2002) && Fighters() == fighters - 1, 300);
            // The fighter left the gate; the server has it with the rival, off the player's soldiers, counted in the request.
            Assert.Equal(1u, Data.donations[2002]);
            Assert.Equal(fighters - 1, BattleAndVisitTests.Soldiers(game, 500000));
            var given = state.Others[0]["player"]["union_unit"];
            Assert.Equal(new long[] { 1, 500000, 1 }, new long[] { given.Count, (long)given[0]["master_field_object_id"], (long)given[0]["quantity"] });
            Assert.Equal(1, (long)request["reinforcement"]["received_count"]);
            game.Tap("unionChatDialog", "btnOk");
            game.Until(() => !LwfHost.Shown("unionChatDialog"), 300);
            game.Tap("unionChatWindow", "btnClose");
            given.Clear();
            LeaveRivalsUnion(game);
        }

        static long Fighters()
        {
            return Data.GetGateUnitsInfo().Where(u => u.getMasterFieldObjectId() == 500000).Sum(u => (long)u.getNum());
        }

        static void JoinRivalsUnion(Game game)
        {
            var player = game.Host.Server.State.Player["player"];
            RivalFromRanking(game, "btnUnionBattleLog");
            game.Tap("unionJoinDetail", "btnJoin");
            game.Until(() => (long)player["union_id"] == 3001 && Data.PlayerHasJoinedUnion(), 300);
            if (LwfHost.Shown("windowBase2")) {
                game.Fire("windowBase2", "CLOSE_WindowBase2Event");
            }
            CloseWindow(game);
            // The chat window shows the union (it looks every 1.5 s).
            game.Until(() => Row("unionChat", "txtUnionName", "Union 3001") != null, 300);
        }

        static void LeaveRivalsUnion(Game game)
        {
            var player = game.Host.Server.State.Player["player"];
            RivalFromRanking(game, "btnUnionBattleLog");
            game.Tap("myUnion", "btnExit");
            game.Fire("PopupWindow", "OkPress");
            game.Fire("PopupWindow", "Done");
            game.Until(() => (long)player["union_id"] == 0 && !Data.PlayerHasJoinedUnion(), 300);
            if (LwfHost.Shown("windowBase")) {
                CloseWindow(game);
            }
        }
    }

    // A union is paid with orb, the shortage with crystal; a refusal refunds what was taken.
    [Collection("Rules")]
    public class UnionPaymentTests : EditedMasters
    {
        // A union costs 500 orb (master_field_object_level_upgrade 950001).
        public UnionPaymentTests() : base("master_field_object_level_upgrade", 950001, "resource_quantity", 500)
        {
        }

        static UserDataData WithResources(long orb, long crystal)
        {
            return GameFixture.NewField(j => { j["player"]["orb"] = orb; j["player"]["crystal"] = crystal; });
        }

        static List<string> Create(UserDataData data)
        {
            var results = new List<string>();
            data.CreateUnion("Rivals", 1, "", default(UnionApi.QualifyType), default(UnionApi.StyleType), default(UnionApi.TalkType), default(UnionApi.RequiredTrophy), (ok, message) => results.Add(ok + " " + message));
            return results;
        }

        static long[] Resources(UserDataData data)
        {
            return new[] { data.GetPlayerOrb(), data.GetPlayerCrystal() };
        }

        [Fact]
        public void OrbIsSpentFirstTheRestInCrystalAndARefusalRefundsBoth()
        {
            int required, shortage;
            var rich = WithResources(600, 100);
            Assert.Equal(UserDataData.Error.NoError, rich.CanCreateUnion(out required, out shortage));
            Create(rich);
            Assert.Equal(new long[] { 100, 100 }, Resources(rich));

            var poor = WithResources(300, 100);
            Assert.Equal(UserDataData.Error.NotEnoughOrb, poor.CanCreateUnion(out required, out shortage));
            Assert.Equal(new[] { 500, 200 }, new[] { required, shortage });
            List<string> results = Create(poor);
            Assert.Equal(new long[] { 0, 100 - Converter.OrbToCrystal(200) }, Resources(poor));
            var queue = (IEnumerable<object>)typeof(SusanooCommunicationEngine).GetField("commandQueue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(SusanooCommunicationEngine.GetInstance());
            var add = queue.OfType<Jalsato.Service.Susanoo.ServerAPI.RtsUnionAdd>().Last();
            add.onReceiveUnionAdd(new RtsClient.UnionCreateResponse { code = 5 });
            Assert.Equal(new long[] { 300, 100 }, Resources(poor));
            Assert.Equal(new[] { "False " + MasterText.GetText(100000005u) }, results);
            Assert.False(poor.PlayerHasJoinedUnion());

            var broke = WithResources(300, 0);
            Assert.Throws<ArgumentException>(() => Create(broke));
            Assert.Equal(new long[] { 300, 0 }, Resources(broke));
        }
    }
}
