using System.Linq;
using Jalsato.Service.Susanoo;
using LWF.Host;
using Xunit;
using Battles = Susanoo.Tests.BattleAndVisitTests;

namespace Susanoo.Tests
{
    // The abyss gate's lobbies (public; private with an invited union member) and their co-op battles, chats and results, to home.
    [Collection("Play 45")]
    public class CoopLobbyBattleTests
    {
        /// <summary>The rival's union (3001) joined or left from his row of the ranking.</summary>
        static void RivalsUnion(Game game, bool join)
        {
            UnionRankingAndInfoTests.RivalFromRanking(game, "btnUnionBattleLog");
            if (join) {
                game.Tap("unionJoinDetail", "btnJoin");
            } else {
                game.Tap("myUnion", "btnExit");
                game.Fire("PopupWindow", "OkPress");
                game.Fire("PopupWindow", "Done");
            }
            game.Until(() => AnimalMain.Instance.UserData.PlayerHasJoinedUnion() == join, 300);
            foreach (string window in new[] { "windowBase2", "windowBase" }) {
                if (LwfHost.Shown(window)) {
                    game.Fire(window, window == "windowBase" ? "CLOSE_WINDOWBASE" : "CLOSE_WindowBase2Event");
                    game.Until(() => !LwfHost.Shown(window), 300);
                }
            }
        }

        /// <summary>A text field of the screen that shows the value.</summary>
        static bool Shows(string lwf, string text, string value)
        {
            return UnionRankingAndInfoTests.Row(lwf, text, value) != null;
        }

        /// <summary>The multi stage of the first area, from the home screen.</summary>
        internal static void OpenAbyssGate(Game game)
        {
            game.Fire("ui", "SHOW_WINDOW_BATTLE");
            game.Press("battleMap", "_root.mapView.targetMap.map1.point2.btn");
            game.Fire("battleMap", "onHideAreaPoint");
            game.Fire("battleMap", "goArea_mapUnit");
            UnionRankingAndInfoTests.TouchAtRest(game, "battleMap", "_root.targetStage.stageView.target.xunit0.btnMc.btn");
            game.Frames(30);
            if (LwfHost.Shown("tutorial.GamePlay_Tips_4")) {
                game.Tap("tutorial.GamePlay_Tips_4", "btnOKTutorial");
            }
        }

        // The player's private lobby: his union invited, the rival comes in, greets and then is ready; the player's ready starts their battle.
        [Fact]
        public void PrivateLobbyHoldsTheInvitedUnionMemberAndBothGoToBattle()
        {
            Game game = Game.AtHome();
            RivalsUnion(game, true);
            OpenAbyssGate(game);
            game.Tap("lobbySelectDialog", "btnPrivateLobbySelect");
            game.Until(() => LwfHost.Buttons("lobby").Contains("_root.target.lobby.stageInfo.btnReadyLobby.btn") && !ViewEngine.GetInstance().IsInteractionBlocked, 300);
            Assert.Equal(2, (int)game.Host.Server.State.Lobbies.Values.Single()["type"]);
            game.Tap("lobby", "btnInviteUnionLobby");
            string name;
            bool mine;
            game.Until(() => AnimalMain.Instance.UserData.TryGetPlayerNameAndCheckMyself(2002, out name, out mine) && name == "Rival", 300);
            game.Until(() => Shows("lobby", "txtName", "Rival") && Shows("lobby", "txtMessage", "Hi, ready when you are"), 600);
            // He gets ready after he came in: the lobby's line names him.
            game.Until(() => Shows("lobby", "txtMessage", "Rival is ready."), 300);
            int mark = game.LogMark();
            game.Tap("lobby", "btnReadyLobby");
            Battles.Until(game, () => game.LoggedSince(mark, "[StateMachine:Battle] StateWaitBattle") && LwfHost.Shown("battleCharaSelector"), 3000);
            Assert.Empty(game.Host.Server.State.Lobbies);
            foreach (string tip in LwfHost.Names().Where(n => n.StartsWith("tutorial.") && LwfHost.Shown(n)).ToList()) {
                game.Tap(tip, "btnCloseTutorial");
            }
            // The battle chat, opened, lists the fellow attacker.
            game.Tap("battleChat", "btnArrowBattleChat");
            Assert.True(Shows("battleChat", "txtName", "Rival"));
            game.Tap("battleChat", "btnArrowBattleChat");
            // With no unit put, the surrender ends the battle without a result.
            game.Tap("battleAfter", "btnSurrenderBattle");
            game.Fire("PopupWindow", "OkPress");
            game.Fire("PopupWindow", "Done");
            Battles.Until(game, () => game.LoggedSince(mark, "[StateMachine:Battle] StateDone") && Battles.AtHome(), 900);
            RivalsUnion(game, false);
        }

        // The fighter knocks the stage's buildings down: at 100 % the win pays their full materia and orb (300, 200), on the server too.
        [Fact]
        public void CoopBattleOfTheAbyssGateIsPlayedFromItsLobbyToTheResultChatAndHome()
        {
            Game game = Game.AtHome();
            long materia = AnimalMain.Instance.UserData.GetPlayerMateria(), orb = AnimalMain.Instance.UserData.GetPlayerOrb();
            long fighters = Battles.Soldiers(game, 500000);
            OpenAbyssGate(game);
            game.Tap("lobbySelectDialog", "btnPublicLobbySelect");
            game.Until(() => LwfHost.Buttons("lobby").Contains("_root.target.lobby.stageInfo.btnReadyLobby.btn") && !ViewEngine.GetInstance().IsInteractionBlocked, 300);
            string lobbyId = game.Host.Server.State.Lobbies.Keys.Single().ToString();
            // Ready: the lobby's status comes back, then its battle set-up (the lobby is then the battle's).
            int mark = game.LogMark();
            game.Tap("lobby", "btnReadyLobby");
            Battles.Until(game, () => game.LoggedSince(mark, "[StateMachine:Battle] StateWaitBattle") && LwfHost.Shown("battleCharaSelector"), 3000);
            Assert.Empty(game.Host.Server.State.Lobbies);
            // The ready reply, queued before the set-up but taken after it, reached the left lobby's view and threw.
            string errors = System.IO.Path.Combine(UnityEngine.Host.Player.PersistentDataPath, "HockeyApp", "log.txt");
            Assert.False(System.IO.File.Exists(errors) && System.IO.File.ReadAllText(errors).Contains("LobbyInfo"));
            foreach (string tip in LwfHost.Names().Where(n => n.StartsWith("tutorial.") && LwfHost.Shown(n)).ToList()) {
                game.Tap(tip, "btnCloseTutorial");
            }
            // The battle chat: opened, a phrase sent, closed.
            game.Tap("battleChat", "btnArrowBattleChat");
            Assert.Contains("_root.targetMain.main.btn1BattleChat.btn", LwfHost.Buttons("battleChat"));
            game.Tap("battleChat", "btn1BattleChat");
            game.Tap("battleChat", "btnArrowBattleChat");
            game.Until(() => !LwfHost.Buttons("battleChat").Contains("_root.targetMain.main.btn1BattleChat.btn"), 60);
            Battles.SelectUnit(game, Battles.FighterButton(game));
            Battles.Touch(game, UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2);
            game.Until(() => Battles.Soldiers(game, 500000) == fighters - 1, 60);
            Battles.Until(game, () => LwfHost.Shown("battleResultMain"), 1800);
            Assert.Contains("win", LwfHost.Labels("battleResultMain").Select(l => l.Value));
            Assert.Equal(new long[] { 300, 200 }, new[] { Battles.Number("battleResultMain", "rewardView.numMateria"), Battles.Number("battleResultMain", "rewardView.numOrb") });
            lock (game.Host.Server.State.Lock) {
                Assert.Equal(new[] { materia + 300, orb + 200 }, new[] { (long)game.Host.Server.State.Player["player"]["materia"], (long)game.Host.Server.State.Player["player"]["orb"] });
            }
            // The result chat: opened, a word typed and sent to the lobby's chat, listed from the server's records.
            game.Tap("unionChatWindow", "btnOpen");
            game.Press("unionChat", "_root.target.unionChat.btnTxtInput");
            UnityEngine.Host.Player.KeyboardText = "Well fought";
            game.Frames(2);
            game.Tap("unionChat", "btnSubmit");
            game.Until(() => LwfHost.Texts("unionChat").Any(t => t.text == "Well fought"), 300);
            lock (game.Host.Server.State.Lock) {
                Assert.Equal(lobbyId, (string)game.Host.Server.State.LobbyChat.Single(r => (string)r["comment"] == "Well fought")["lobby_id"]);
            }
            game.Tap("battleResultMain", "btnBackHomeBattleResult");
            Battles.Until(game, () => game.LoggedSince(mark, "[StateMachine:Battle] StateDone") && Battles.AtHome(), 900);
            Assert.Equal(new[] { materia + 300, orb + 200 }, new[] { AnimalMain.Instance.UserData.GetPlayerMateria(), AnimalMain.Instance.UserData.GetPlayerOrb() });
        }
    }
}
