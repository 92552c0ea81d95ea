using System.Linq;
using Jalsato.Service.Susanoo;
using Jalsato.Service.Susanoo.Ui;
using LWF.Host;
using Xunit;

namespace Susanoo.Tests
{
    // Job 15 (multi) from job 19: the co-op battle of the abyss gate, from its public lobby to the result chat and home.
    [Collection("Play 45")]
    public class Jobs15MultiTests
    {
        static void Touch(Game game, float x, float y)
        {
            UnityEngine.Host.Player.SetTouch(x, y, UnityEngine.TouchPhase.Began);
            game.Frames(1);
            UnityEngine.Host.Player.SetTouch(x, y, UnityEngine.TouchPhase.Ended);
            game.Frames(2);
        }

        /// <summary>A touch on the screen point that the Interaction maps to the point (x, y) of that LWF.</summary>
        static void TouchLwf(Game game, string lwf, float x, float y)
        {
            LWFObject o = LWFObject.lwfObjects[LwfHost.Find(lwf)];
            UnityEngine.Camera camera = UnityEngine.GameObject.Find("LWFCamera").camera;
            System.Func<float, float, UnityEngine.Vector3> toLwf = (sx, sy) => o.transform.worldToLocalMatrix.MultiplyPoint(camera.ScreenToWorldPoint(new UnityEngine.Vector3(sx, sy, 0)));
            UnityEngine.Vector3 origin = toLwf(0, 0), unit = toLwf(1, 1) - origin;
            Touch(game, (x - origin.x) / unit.x, (-y - origin.y) / unit.y);
        }

        /// <summary>Touches the middle of the i-th unit's button of the unit selector (lords first).</summary>
        static void SelectUnit(Game game, int i)
        {
            LWF.Button b = LwfHost.Find("battleCharaSelector").Buttons().First(k => k.GetFullName().EndsWith(".btnChara" + i + ".btnMc.btn"));
            LWF.Point p = b.parent.LocalToGlobal(new LWF.Point(b.hitX + b.width / 2, b.hitY + b.height / 2));
            TouchLwf(game, "battleCharaSelector", p.x, p.y);
        }

        static long Soldiers(Game game, long masterId)
        {
            lock (game.Host.Server.State.Lock) {
                Jalsato.Ville.LitJson.JsonData units = game.Host.Server.State.Player["player"]["player_unit"];
                return Enumerable.Range(0, units.Count).Where(i => (long)units[i]["master_field_object_id"] == masterId).Sum(i => (long)units[i]["quantity"]);
            }
        }

        /// <summary>Waits as Game.Until does, playing the screen transition's timeline to its end meanwhile.</summary>
        static void Until(Game game, System.Func<bool> condition, int maxFrames)
        {
            game.Until(() => {
                foreach (string e in new[] { "blackFadeOut onFadeOut", "transitionStage onStartTransitionStage", "transitionStage onLoopTransitionStage", "transitionStage onEndTransitionStage" }) {
                    string[] lwfAndEvent = e.Split(' ');
                    if (LwfHost.Events(lwfAndEvent[0]).Contains(lwfAndEvent[1])) {
                        LwfHost.Fire(lwfAndEvent[0], lwfAndEvent[1]);
                    }
                }
                return condition();
            }, maxFrames);
        }

        /// <summary>The messages the result chat lists (its window class is internal).</summary>
        static string[] ResultChat()
        {
            object window = ViewEngine.GetInstance().GetUIController<object>("unionChatWindow");
            UnionChat chat = window == null ? null : (UnionChat)window.GetType().GetProperty("unionChat").GetValue(window, null);
            return chat == null || chat._dataList == null ? new string[0] : chat._dataList.Select(d => d.text).ToArray();
        }

        [Fact]
        public void CoopBattleOfTheAbyssGateIsPlayedFromItsLobbyToTheResultChatAndHome()
        {
            Game game = Game.AtHome();
            long fighters = Soldiers(game, 500000);
            game.Fire("ui", "SHOW_WINDOW_BATTLE");
            game.Press("battleMap", "_root.mapView.targetMap.map1.point2.btn");
            game.Fire("battleMap", "onHideAreaPoint");
            game.Fire("battleMap", "goArea_mapUnit");
            game.Until(() => LwfHost.Events("battleMap").Contains("GO_STAGE_StageViewBattleMap"), 3000);
            LwfHost.Find("battleMap").Movies().First(m => m.EventNames.Contains("GO_STAGE_StageViewBattleMap")).DispatchE("GO_STAGE_StageViewBattleMap", 2u);
            game.Frames(30);
            if (LwfHost.Shown("tutorial.GamePlay_Tips_4")) {
                game.Tap("tutorial.GamePlay_Tips_4", "btnOKTutorial");
            }
            game.Tap("lobbySelectDialog", "btnPublicLobbySelect");
            game.Until(() => LwfHost.Buttons("lobby").Contains("_root.target.lobby.stageInfo.btnReadyLobby.btn") && !ViewEngine.GetInstance().IsInteractionBlocked, 300);
            string lobbyId = game.Host.Server.State.Lobbies.Keys.Single().ToString();
            // Ready: the lobby's status comes back and its battle set-up follows (the lobby is then the battle's).
            int mark = game.LogMark();
            game.Tap("lobby", "btnReadyLobby");
            Until(game, () => game.LoggedSince(mark, "[StateMachine:Battle] StateWaitBattle") && LwfHost.Shown("battleCharaSelector"), 3000);
            Assert.Empty(game.Host.Server.State.Lobbies);
            // The game-play tips the home screen opened show over the battle too.
            foreach (string tip in LwfHost.Names().Where(n => n.StartsWith("tutorial.") && LwfHost.Shown(n)).ToList()) {
                game.Tap(tip, "btnCloseTutorial");
            }
            SelectUnit(game, 1);
            Touch(game, UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2);
            game.Until(() => Soldiers(game, 500000) == fighters - 1, 60);
            game.Tap("battleAfter", "btnSurrenderBattle");
            game.Fire("PopupWindow", "OkPress");
            game.Fire("PopupWindow", "Done");
            Until(game, () => LwfHost.Shown("battleResultMain"), 900);
            Assert.Contains("lose", LwfHost.Labels("battleResultMain").Select(l => l.Value));
            // The result chat: opened, a word typed and sent to the lobby's chat, listed from the server's records.
            game.Tap("unionChatWindow", "btnOpen");
            game.Press("unionChat", "_root.target.unionChat.btnTxtInput");
            UnityEngine.Host.Player.KeyboardText = "Well fought";
            game.Frames(2);
            game.Tap("unionChat", "btnSubmit");
            game.Until(() => ResultChat().Contains("Well fought"), 300);
            lock (game.Host.Server.State.Lock) {
                Assert.Equal(lobbyId, (string)game.Host.Server.State.LobbyChat.Single(r => (string)r["comment"] == "Well fought")["lobby_id"]);
            }
            game.Tap("battleResultMain", "btnBackHomeBattleResult");
            Until(game, () => game.LoggedSince(mark, "[StateMachine:Battle] StateDone") && LwfHost.Buttons("ui").Contains("_root.btnAttackUIMain.btn") && AnimalMain.Instance.UserData != null, 900);
        }
    }
}
