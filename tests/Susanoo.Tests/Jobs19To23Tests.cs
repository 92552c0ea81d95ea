using System.Linq;
using System.Reflection;
using Jalsato.Service.Susanoo;
using Jalsato.Ville;
using LWF.Host;
using Xunit;
using UserDataData = Jalsato.Service.Susanoo.UserData.Data;

namespace Susanoo.Tests
{
    // Jobs 19-23: multiplayer lobby, union, union chat and reinforcements, ranking, info window.
    [Collection("Play 40")]
    public class Jobs19To23Tests
    {
        static UserDataData Data { get { return AnimalMain.Instance.UserData; } }

        /// <summary>A property of the view shown in the window (the screen classes are internal).</summary>
        static object ViewProperty(string name)
        {
            object window = ViewEngine.GetInstance().GetUIController<object>("windowBase");
            object view = window.GetType().GetField("view", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
            return view.GetType().GetProperty(name).GetValue(view, null);
        }

        /// <summary>A press once the screen takes input again (a person cannot press while it loads).</summary>
        static void PressWhenReady(Game game, string lwf, string button)
        {
            game.Until(() => LwfHost.Buttons(lwf).Contains(button) && !ViewEngine.GetInstance().IsInteractionBlocked, 300);
            game.Press(lwf, button);
        }

        /// <summary>What a list cell or card sends: the event with its data, on the movie that listens for it.</summary>
        static void Send(Game game, string lwf, params object[] eventWithData)
        {
            game.Until(() => LwfHost.Events(lwf).Contains((string)eventWithData[0]), 3000);
            LwfHost.Find(lwf).Movies().First(m => m.EventNames.Contains((string)eventWithData[0])).DispatchE(eventWithData);
            game.Frames(1);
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

        [Fact]
        public void PresentBoxReceivesAllPresents()
        {
            Game game = AtHome();
            long orb = Data.GetPlayerOrb();
            game.Fire("ui", "SHOW_WINDOW_INFO");
            PressWhenReady(game, "windowBase", "_root.targetTab.tab.tabDown2.btn");
            game.Until(() => game.Logged("[StateMachine:Building] StatePresentBox"), 300);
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
            game.Fire("ui", "SHOW_WINDOW_RANKING");
            game.Until(() => game.Logged("[StateMachine:Building] StateRanking"), 300);
            // The rival of the server's players has more trophies.
            Assert.Equal(2, ViewProperty("SelfRankNum"));
            PressWhenReady(game, "windowBase", "_root.targetTab.tab.tabDown2.btn");
            game.Until(() => game.Logged("[StateMachine:Building] StateUnionRanking"), 300);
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
            Send(game, "battleMap", "GO_STAGE_StageViewBattleMap", 2u);
            // The first visit to the gate explains the co-op battle.
            game.Tap("tutorial.GamePlay_Tips_4", "btnOKTutorial");
            game.Tap("lobbySelectDialog", "btnPublicLobbySelect");
            game.Until(() => LwfHost.Buttons("lobby").Contains("_root.target.lobby.stageInfo.btnReadyLobby.btn"), 300);
            game.Until(() => game.Host.Server.State.Lobbies.Count == 1, 300);
            var lobby = game.Host.Server.State.Lobbies.Values.First();
            Assert.Equal(1, (int)lobby["type"]);
            Assert.Equal(2, (int)lobby["field_id"]);
            Assert.Equal((long)Data.GetPlayerId(), (long)lobby["players"][0]["id"]);
            game.Tap("windowBase", "btnBackWindowBase");
            game.Until(() => game.Host.Server.State.Lobbies.Count == 0, 300);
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
    
        // From the rival's row of the ranking: its union's detail, join; a word in the union chat; then leave.
        [Fact]
        public void RivalsUnionIsJoinedChattedInAndLeft()
        {
            Game game = AtHome();
            var player = game.Host.Server.State.Player["player"];
            OpenRanking(game);
            Send(game, "ranking", "SHOW_UNION_RankingEvent", 3001UL);
            game.Tap("unionJoinDetail", "btnJoin");
            game.Until(() => (long)player["union_id"] == 3001 && Data.PlayerHasJoinedUnion(), 300);
            if (LwfHost.Shown("windowBase2")) {
                game.Fire("windowBase2", "CLOSE_WindowBase2Event");
            }
            CloseWindow(game);
            Send(game, "unionChatWindow", "SUBMIT_TXT_UnionChatEvent", "Hello");
            game.Until(() => game.Host.Server.State.UnionChat.Any(r => (string)r["comment"] == "Hello" && (long)r["union_id"] == 3001), 300);
            OpenRanking(game);
            Send(game, "ranking", "SHOW_UNION_RankingEvent", 3001UL);
            game.Tap("myUnion", "btnExit");
            game.Fire("PopupWindow", "OkPress");
            game.Fire("PopupWindow", "Done");
            game.Until(() => (long)player["union_id"] == 0 && !Data.PlayerHasJoinedUnion(), 300);
            if (LwfHost.Shown("windowBase")) {
                CloseWindow(game);
            }
        }
    }
}
