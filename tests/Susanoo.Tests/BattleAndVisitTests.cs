/*
 * Runs the game end to end through its LWF screens and the host's server state. Each test starts
 * at home and opens screens by firing UI events or touching buttons by their full LWF names. It
 * waits on shown LWFs, buttons, labels or state machine log lines, then checks the client's
 * UserData against the server's player JSON. The helpers chain: EnterFirstArea opens the map's
 * first area, EnterFirstStage enters its first stage, StartBattle confirms the start popup, and
 * DeployAFighter puts one fighter. All reads and writes of the server JSON happen under the server
 * state's lock.
 */
using System.Linq;
using Jalsato.Service.Susanoo;
using Jalsato.Service.Susanoo.UserData;
using Jalsato.Ville.LitJson;
using LWF.Host;
using Xunit;

namespace Susanoo.Tests
{
    // World map, battles, battle log, replay, visit.
    [Collection("Play 05")]
    public class BattleAndVisitTests
    {
        /// <summary>The home screen's HUD is back and the own village loaded.</summary>
        internal static bool AtHome()
        {
            // All four parts must hold: the attack button in "ui" shows the home HUD is up,
            // UserData must be loaded, and neither the battle map nor a visited field may still be
            // shown, so a wait on this cannot end while a screen is still closing.
            return LwfHost.Buttons("ui").Contains("_root.btnAttackUIMain.btn") && AnimalMain.Instance.UserData != null && !LwfHost.Shown("battleMap") && !LwfHost.Shown("anotherField");
        }

        /// <summary>Waits as Game.Until does, playing the screen transition's timeline to its end meanwhile.</summary>
        internal static void Until(Game game, System.Func<bool> condition, int maxFrames)
        {
            // Each polled frame fires the transition events that the listed LWFs offer right now,
            // so fades and stage transitions finish without their timelines running out; an entry
            // such as "blackFadeOut onFadeOut" splits at the space into the LWF and its event.
            game.Until(() => {
                foreach (string e in new[] { "blackFadeOut onFadeOut", "transitionStage onStartTransitionStage", "transitionStage onLoopTransitionStage", "transitionStage onEndTransitionStage" }) {
                    string[] lwfAndEvent = e.Split(' ');
                    if (LwfHost.Events(lwfAndEvent[0]).Contains(lwfAndEvent[1])) {
                        LwfHost.Fire(lwfAndEvent[0], lwfAndEvent[1]);
                    }
                }
                // The condition is tested after the events are fired, so a transition that ends in
                // this frame already counts.
                return condition();
            }, maxFrames);
        }

        /// <summary>A typed touch at a screen point.</summary>
        internal static void Touch(Game game, float x, float y)
        {
            game.Touch(x, y);
        }

        /// <summary>The battle log at that tab (1 defence, 2 offence); its first row's full name.</summary>
        static string OpenBattleLog(Game game, int tab)
        {
            // The wait for the Building state machine's StateBattleLog line makes sure the window
            // exists before the tab press. Any tab other than 1 maps to the attack list, so tab 2
            // gives "_root.target.battleLog_attack.scrollMaskSet.target.unit0", a prefix that
            // callers extend with a row button's path.
            game.Fire("ui", "SHOW_WINDOW_BATTLELOG");
            game.Until(() => game.Logged("[StateMachine:Building] StateBattleLog"), 300);
            if (tab == 2) {
                game.Press("windowBase", "_root.targetTab.tab.tabDown2.btn");
            }
            return "_root.target.battleLog_" + (tab == 1 ? "defense" : "attack") + ".scrollMaskSet.target.unit0";
        }

        /// <summary>The world map's first area: its stage cards.</summary>
        static void EnterFirstArea(Game game)
        {
            game.Fire("ui", "SHOW_WINDOW_BATTLE");
            // After pressing area point 1 of map 1, the two map events that end the area-enter
            // animation are fired by hand. The wait needs the area header's back button and no
            // interaction block, so the stage cards can be touched next.
            game.Press("battleMap", "_root.mapView.targetMap.map1.point1.btn");
            game.Fire("battleMap", "onHideAreaPoint");
            game.Fire("battleMap", "goArea_mapUnit");
            game.Until(() => LwfHost.Buttons("battleMap").Contains("_root.header.btnBackBattleMap.btn") && !ViewEngine.GetInstance().IsInteractionBlocked, 300);
        }

        /// <summary>
        /// Full name of the first stage card in the area's stage view; callers append
        /// ".infoMc.btnMcInfo.btn" for its info or ".btnMc.btn" to enter it.
        /// </summary>
        const string FirstStage = "_root.targetStage.stageView.target.xunit0";

        /// <summary>The first stage's info shows its detail; the rune got there (prize 1 of the starter player), touched in its scroll, shows its own.</summary>
        [Fact]
        public void WorldMapShowsTheRuneOfTheFirstStagesDetailAndCloses()
        {
            Game game = Game.AtHome();
            EnterFirstArea(game);
            // The info button opens battleMapDetail, and the rune in its scroll opens runeDetail.
            // Closing windowBase2 must leave the detail shown and drop runeDetail from the LWF
            // names. Closing windowBase then returns to the area header, and closing the map ends
            // the BattleMap state machine.
            game.Touch("battleMap", FirstStage + ".infoMc.btnMcInfo.btn");
            game.Touch("battleMapDetailRuneScroll", "_root.target.battleMapDetail.targetRuneScroll.battleMapDetailRuneScroll.scrollMaskSet.target.unit0.btnMc.btn");
            game.Until(() => LwfHost.Texts("runeDetail").Any(t => t.name == "txtRuneName" && t.text == "Rune of fire"), 300);
            game.Tap("windowBase2", "btnCloseWindowBase");
            game.Until(() => LwfHost.Shown("battleMapDetail") && !LwfHost.Names().Contains("runeDetail"), 300);
            game.Tap("windowBase", "btnCloseWindowBase");
            game.Until(() => LwfHost.Buttons("battleMap").Contains("_root.header.btnBackBattleMap.btn"), 300);
            game.Tap("battleMap", "btnCloseBattleMap");
            game.Until(() => game.Logged("[StateMachine:BattleMap] StateDone"), 300);
            game.Until(AtHome, 300);
        }

        [Fact]
        public void VisitShowsTheRivalsVillageAndComesBackToTheOwn()
        {
            Game game = Game.AtHome();
            // The own id is kept because visiting replaces UserData with the rival's; the final
            // wait compares ids, so it ends only once the own data is loaded back, not as soon as
            // the HUD shows.
            ulong own = AnimalMain.Instance.UserData.GetPlayerId();
            // The first defence row's player button opens that player's panel in battleLog, and
            // its visit button loads the rival's field.
            game.Touch("battleLog", OpenBattleLog(game, 1) + ".btnMcPlayer.btn");
            game.Tap("battleLog", "btnVisitBattleLog");
            Until(game, () => LwfHost.Shown("anotherField"), 600);
            Assert.Equal("Rival", AnimalMain.Instance.UserData.GetPlayerName());
            game.Tap("anotherField", "btnBackHomeAnotherField");
            Until(game, () => AtHome() && AnimalMain.Instance.UserData.GetPlayerId() == own, 900);
        }

        [Fact]
        public void NpcBattleOfTheFirstStageStartsAndSurrenderWithoutUnitsGoesHome()
        {
            Game game = Game.AtHome();
            EnterFirstStage(game);
            // The surrender comes with no unit deployed; the popup is confirmed by OkPress and
            // then Done, and the wait needs both the Battle state machine's StateDone and AtHome.
            StartBattle(game);
            game.Tap("battleAfter", "btnSurrenderBattle");
            game.Fire("PopupWindow", "OkPress");
            game.Fire("PopupWindow", "Done");
            Until(game, () => game.Logged("[StateMachine:Battle] StateDone") && AtHome(), 900);
        }

        /// <summary>Touches a button of the unit selector: the i-th unit (lords first).</summary>
        internal static void SelectUnit(Game game, int i)
        {
            // i counts from 0 and the lords come first, so button 0 is the first lord; the name is
            // built as, for example, "_root.target.btnChara2.btnMc.btn".
            game.Touch("battleCharaSelector", "_root.target.btnChara" + i + ".btnMc.btn");
        }

        /// <summary>Closes the game-play tips the home screen opened (they show over the next screen too, in its middle).</summary>
        internal static void CloseTips(Game game)
        {
            // ToList takes a snapshot before any tap, because closing a tip changes which LWFs are
            // shown while the list is walked.
            foreach (string tip in LwfHost.Names().Where(n => n.StartsWith("tutorial.") && LwfHost.Shown(n)).ToList()) {
                game.Tap(tip, "btnCloseTutorial");
            }
        }

        internal static void EnterFirstStage(Game game)
        {
            EnterFirstArea(game);
            // The mark is taken before the touch so that LoggedSince ignores
            // StateWaitBattleStarted lines from earlier battles; the tips are closed afterwards
            // because they cover the screen's middle, where StartBattle touches.
            int mark = game.LogMark();
            game.Touch("battleMap", FirstStage + ".btnMc.btn");
            Until(game, () => game.LoggedSince(mark, "[StateMachine:Battle] StateWaitBattleStarted") && !ViewEngine.GetInstance().IsInteractionBlocked, 1500);
            CloseTips(game);
        }

        internal static long Soldiers(Game game, long masterId)
        {
            lock (game.Host.Server.State.Lock) {
                JsonData units = game.Host.Server.State.Player["player"]["player_unit"];
                // The same master id can appear in several player_unit entries, so their
                // quantities are summed; the result is 0 when none match.
                return Enumerable.Range(0, units.Count).Where(i => (long)units[i]["master_field_object_id"] == masterId).Sum(i => (long)units[i]["quantity"]);
            }
        }

        /// <summary>The selector's button of the fighters: after the lords, among the soldiers the player has.</summary>
        internal static int FighterButton(Game game)
        {
            lock (game.Host.Server.State.Lock) {
                JsonData player = game.Host.Server.State.Player["player"], units = player["player_unit"];
                // The selector lists the lords, then the soldiers with a quantity above 0 in
                // player_unit order. With one lord and held soldiers [500000, …], the fighter's
                // index is 0, so its button is 1.
                var soldiers = Enumerable.Range(0, units.Count).Where(i => (long)units[i]["quantity"] > 0).Select(i => (long)units[i]["master_field_object_id"]).ToList();
                return player["lord"].Count + soldiers.IndexOf(500000);
            }
        }

        /// <summary>A touch on the field starts the battle once its popup is confirmed.</summary>
        internal static void StartBattle(Game game)
        {
            // The mark keeps a StateWaitBattle line from an earlier battle from ending this wait;
            // the touch at the screen centre lands on the field and raises the start popup.
            int mark = game.LogMark();
            game.Touch(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2);
            game.Fire("PopupWindow", "OkPress");
            game.Fire("PopupWindow", "Done");
            Until(game, () => game.LoggedSince(mark, "[StateMachine:Battle] StateWaitBattle"), 300);
        }

        static void DeployAFighterAndSurrender(Game game)
        {
            DeployAFighter(game, true);
        }

        /// <summary>As DeployAFighterAndSurrender; without the surrender the fighter knocks the buildings down until the result shows.</summary>
        static void DeployAFighter(Game game, bool surrender)
        {
            StartBattle(game);
            int button = FighterButton(game);
            SelectUnit(game, button);
            // The count on the fighter's button is read before the touch and checked again 30
            // frames later; one less proves that exactly one fighter was put.
            long count = Number("battleCharaSelector", "btnChara" + button + ".numChara");
            game.Touch(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2);
            game.Frames(30);
            Assert.Equal(count - 1, Number("battleCharaSelector", "btnChara" + button + ".numChara"));
            if (surrender) {
                game.Tap("battleAfter", "btnSurrenderBattle");
                game.Fire("PopupWindow", "OkPress");
                game.Fire("PopupWindow", "Done");
            }
            // Without the surrender, the fighter alone must end the battle, so this wait allows up
            // to 1800 frames.
            Until(game, () => LwfHost.Shown("battleResultMain"), 1800);
        }

        [Fact]
        public void NpcBattleDeploysASelectedUnitByTouchAndShowsItsResultThenGoesHome()
        {
            Game game = Game.AtHome();
            long fighters = Soldiers(game, 500000);
            // The old UserData is kept so that NotSame can show it is reloaded on the way home,
            // and the reloaded materia is then compared with the server's.
            Data before = AnimalMain.Instance.UserData;
            EnterFirstStage(game);
            DeployAFighterAndSurrender(game);
            // The server's fighter count drops by one even though the battle is lost, so a
            // deployed fighter is spent either way.
            Assert.Equal(fighters - 1, Soldiers(game, 500000));
            Assert.Contains("lose", LwfHost.Labels("battleResultMain").Select(l => l.Value));
            game.Tap("battleResultMain", "btnBackHomeBattleResult");
            Until(game, () => game.Logged("[StateMachine:Battle] StateDone") && AtHome(), 900);
            Assert.NotSame(before, AnimalMain.Instance.UserData);
            lock (game.Host.Server.State.Lock) {
                Assert.Equal((long)game.Host.Server.State.Player["player"]["materia"], AnimalMain.Instance.UserData.GetPlayerMateria());
            }
        }

        internal static bool MovieShown(string lwf, string instance)
        {
            // The instance name is searched across the whole LWF, and it counts only while
            // IsShown, not merely while it exists.
            return LwfHost.Find(lwf).Movies().Any(m => m.name == instance && m.IsShown);
        }

        /// <summary>The number a row of digit movies (num1, num10, ...: frame = digit + 1, leading zeros hidden) under that movie of the LWF shows.</summary>
        internal static long Number(string lwf, string movie)
        {
            // Only visible movies whose full name ends in ".<movie>.numN" count, each adding
            // (frame − 1) × N, with N parsed after "num". For example, num100 at frame 4 and num1
            // at frame 6 with num10 at frame 1 give 300 + 0 + 5 = 305.
            return LwfHost.Find(lwf).Movies().Where(m => m.visible && System.Text.RegularExpressions.Regex.IsMatch(m.GetFullName(), "\\." + movie + "\\.num\\d+$"))
                .Sum(m => (m.currentFrame - 1) * long.Parse(m.name.Substring(3)));
        }

        /// <summary>The server's record of the player's world area or field (list "area" or "field") of that id.</summary>
        static JsonData WorldStage(Game game, string list, long id)
        {
            // Walks every map's areas. k = -1 tests the area itself and k ≥ 0 its fields, and a
            // record matches only when its kind agrees with list, read from "master_world_area_id"
            // or "master_world_field_id". The first match is returned, or null if none. Callers
            // hold the lock.
            JsonData maps = game.Host.Server.State.Player["player"]["world"]["map"];
            for (int i = 0; i < maps.Count; i++) {
                for (int j = 0; j < maps[i]["area"].Count; j++) {
                    JsonData area = maps[i]["area"][j];
                    for (int k = -1; k < area["field"].Count; k++) {
                        JsonData stage = k < 0 ? area : area["field"][k];
                        if ((k < 0) == (list == "area") && (int)stage["master_world_" + list + "_id"] == id) {
                            return stage;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The lord and a fighter are put; the lord's charged skill shows its cut-in and is used up; the two knock the
        /// stage's buildings down: the battle ends at 100 % with three stars, the fighter is spent. The defender's materia
        /// and orb (the rival's storages: 300, 200) are the reward shown, on the server and in the player's data; the stage
        /// and its area are cleared, the stage's clear effect shows once on the world map.
        /// </summary>
        [Fact]
        public void NpcBattleWithTheLordsSkillIsWonWithThreeStars()
        {
            Game game = Game.AtHome();
            long fighters = Soldiers(game, 500000);
            long materia = AnimalMain.Instance.UserData.GetPlayerMateria(), orb = AnimalMain.Instance.UserData.GetPlayerOrb();
            EnterFirstStage(game);
            StartBattle(game);
            // Button 0 picks the lord, who is put first, and then the fighter; pressing button 0
            // again once btnSkill shows uses the charged skill, which raises the lord's cut-in.
            SelectUnit(game, 0);
            game.Touch(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2);
            SelectUnit(game, FighterButton(game));
            game.Touch(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2);
            game.Until(() => MovieShown("battleCharaSelector", "btnSkill"), 600);
            SelectUnit(game, 0);
            game.Until(() => LwfHost.Shown("battleCutIn.lord"), 300);
            // EndCutIn is fired by hand so the cut-in closes within two frames; skillEnd showing
            // afterwards marks the skill as used up.
            game.Fire("battleCutIn.lord", "EndCutIn");
            game.Frames(2);
            Assert.False(LwfHost.Shown("battleCutIn.lord"));
            game.Until(() => MovieShown("battleCharaSelector", "skillEnd"), 120);
            Until(game, () => LwfHost.Shown("battleResultMain"), 1500);
            Assert.Contains("win", LwfHost.Labels("battleResultMain").Select(l => l.Value));
            Assert.Equal(4, LwfHost.Find("battleResultMain").Movies().First(m => m.name == "damageImage").currentFrame);
            Assert.Equal(new long[] { 300, 200 }, new[] { Number("battleResultMain", "rewardView.numMateria"), Number("battleResultMain", "rewardView.numOrb") });
            game.Tap("battleResultMain", "btnBackHomeBattleResult");
            Until(game, () => game.Logged("[StateMachine:Battle] StateDone") && AtHome(), 900);
            Assert.Equal(fighters - 1, Soldiers(game, 500000));
            Data data = AnimalMain.Instance.UserData;
            // The reward is the defender's 300 materia and 200 orb, which must be added both in
            // the reloaded data and on the server.
            Assert.Equal(new[] { materia + 300, orb + 200 }, new[] { data.GetPlayerMateria(), data.GetPlayerOrb() });
            lock (game.Host.Server.State.Lock) {
                JsonData server = game.Host.Server.State.Player["player"];
                Assert.Equal(new[] { materia + 300, orb + 200 }, new[] { (long)server["materia"], (long)server["orb"] });
                // Field 1 and area 1 both have status 2 with a destruction rate of 100. When the
                // area is entered again the effect movie shows and field 1 moves to status 3, so
                // the clear effect is not shown a second time.
                Assert.Equal(new[] { 2, 100, 2 }, new[] { (int)WorldStage(game, "field", 1)["status"], (int)WorldStage(game, "field", 1)["destruction_rate"], (int)WorldStage(game, "area", 1)["status"] });
            }
            Assert.True(data.IsFieldCleared(1) && data.IsAreaCleared(1));
            EnterFirstArea(game);
            game.Until(() => LwfHost.Find("battleMap").Movies().Any(m => m.name == "effect"), 300);
            game.Until(() => { lock (game.Host.Server.State.Lock) { return (int)WorldStage(game, "field", 1)["status"] == 3; } }, 300);
            game.Until(() => LwfHost.Buttons("battleMap").Contains("_root.header.btnBackBattleMap.btn"), 300);
            game.Tap("battleMap", "btnCloseBattleMap");
            Until(game, AtHome, 600);
        }

        /// <summary>The offence row's replay (the rival's village), then the defence row's (the own one).</summary>
        [Fact]
        public void ReplaysOfTheOffenceAndDefenceLogsPlayAtFourfoldSpeedToTheirResults()
        {
            Game game = Game.AtHome();
            // The offence tab 2 comes first, then the defence tab 1. Each pass takes its own mark,
            // so the first pass's Replay StateDone cannot end the second pass's wait.
            foreach (int tab in new[] { 2, 1 }) {
                int mark = game.LogMark();
                game.Touch("battleLog", OpenBattleLog(game, tab) + ".btnReplayMc.btnMc.btn");
                Until(game, () => game.LoggedSince(mark, "[StateMachine:Replay] StateStartReplay") && LwfHost.Shown("battleReplay"), 900);
                // The player's treasure box (162000) is not put in a replay of his defence.
                Assert.DoesNotContain(UnityEngine.Host.Player.Objects(), o => o.name == "TREASURE_162000");
                // The two forward taps give the fourfold speed, so the result shows within the
                // 3000-frame wait.
                game.Tap("battleReplay", "btnForwardBattleReplay");
                game.Tap("battleReplay", "btnForwardBattleReplay");
                Until(game, () => LwfHost.Shown("battleReplayResult"), 3000);
                game.Tap("battleReplayResult", "btnBackHomeBattleReplayResult");
                Until(game, () => game.LoggedSince(mark, "[StateMachine:Replay] StateDone") && AtHome(), 900);
            }
        }

        /// <summary>
        /// The search charges 50 materia; the fighter knocks the rival's buildings down: a win, and with the player in
        /// the silver league its bonus (100, 100) shows beside the reward (his storages: 300, 200). The server moves
        /// them from the rival's emptied storages to the player, whose data has them once home.
        /// </summary>
        [Fact]
        public void PvpSearchFindsTheRivalForFiftyMateriaAndItsBattleIsWonWithTheLeagueBonus()
        {
            Game game = Game.AtHome();
            long materia = AnimalMain.Instance.UserData.GetPlayerMateria(), orb = AnimalMain.Instance.UserData.GetPlayerOrb();
            long fighters = Soldiers(game, 500000);
            // The rival's player record and map objects are saved as JSON text before anything
            // changes, because the battle empties its storages. The finally block parses them back
            // and resets the league to 1 even when an assertion fails.
            JsonData rival = game.Host.Server.State.FindPlayer(2002), server = game.Host.Server.State.Player["player"];
            string rivalPlayer = rival["player"].ToJson(), rivalObjects = rival["map"]["objects"].ToJson();
            try {
                lock (game.Host.Server.State.Lock) {
                    server["personal_league_id"] = 2;
                }
                game.Fire("ui", "SHOW_WINDOW_BATTLE");
                game.Press("battleMap", "_root.mapView.btnPvPBattleMap.btn");
                // The PvP press may leave onPressbtnPvPBattleMap pending on the map; it is fired
                // only when the map offers it.
                if (LwfHost.Events("battleMap").Contains("onPressbtnPvPBattleMap")) {
                    game.Fire("battleMap", "onPressbtnPvPBattleMap");
                }
                Until(game, () => LwfHost.Shown("battle") && !ViewEngine.GetInstance().IsInteractionBlocked, 1500);
                lock (game.Host.Server.State.Lock) {
                    Assert.Equal(materia - 50, (long)server["materia"]);
                }
                CloseTips(game);
                DeployAFighter(game, false);
                Assert.Equal(fighters - 1, Soldiers(game, 500000));
                Assert.Contains("win", LwfHost.Labels("battleResultMain").Select(l => l.Value));
                // The order is reward materia, reward orb, bonus materia, bonus orb.
                Assert.Equal(new long[] { 300, 200, 100, 100 }, new[] { "rewardView.numMateria", "rewardView.numOrb", "bonusView.numMateria", "bonusView.numOrb" }.Select(n => Number("battleResultMain", n)));
                lock (game.Host.Server.State.Lock) {
                    server["personal_league_id"] = 1;
                    // Materia is the start minus the 50-materia search plus 300 + 100, and orb is
                    // the start plus 200 + 100. The rival is left with 500 materia and 600 orb,
                    // and its map objects hold a sum of 0.
                    Assert.Equal(new[] { materia - 50 + 400, orb + 300 }, new[] { (long)server["materia"], (long)server["orb"] });
                    Assert.Equal(new long[] { 500, 600, 0 }, new[] { (long)rival["player"]["materia"], (long)rival["player"]["orb"], Enumerable.Range(0, rival["map"]["objects"].Count).Sum(i => (long)rival["map"]["objects"][i]["materia"] + (long)rival["map"]["objects"][i]["orb"]) });
                }
                game.Tap("battleResultMain", "btnBackHomeBattleResult");
                Until(game, () => game.Logged("[StateMachine:Battle] StateDone") && AtHome(), 900);
                Assert.Equal(new[] { materia - 50 + 400, orb + 300 }, new[] { AnimalMain.Instance.UserData.GetPlayerMateria(), AnimalMain.Instance.UserData.GetPlayerOrb() });
            } finally {
                lock (game.Host.Server.State.Lock) {
                    server["personal_league_id"] = 1;
                    rival["player"] = JsonMapper.ToObject(rivalPlayer);
                    rival["map"]["objects"] = JsonMapper.ToObject(rivalObjects);
                }
            }
        }

        [Fact]
        public void RevengeFromTheDefenceLogIsFree()
        {
            Game game = Game.AtHome();
            long materia = AnimalMain.Instance.UserData.GetPlayerMateria();
            // Only a shielded player is shown the popup that asks to lose the shield, so it is
            // confirmed only then.
            bool shielded = AnimalMain.Instance.UserData.IsShielded();
            game.Touch("battleLog", OpenBattleLog(game, 1) + ".btnRevenge.btnMc.btn");
            if (shielded) {
                // The player agrees to lose the shield.
                game.Fire("PopupWindow", "OkPress");
                game.Fire("PopupWindow", "Done");
            }
            Until(game, () => LwfHost.Shown("battle") && !ViewEngine.GetInstance().IsInteractionBlocked, 1500);
            lock (game.Host.Server.State.Lock) {
                // The server's materia must equal the amount held before the touch; any charge for
                // the revenge would lower it.
                Assert.Equal(materia, (long)game.Host.Server.State.Player["player"]["materia"]);
            }
            game.Tap("battle", "btnBackHomeBattleBefore");
            Until(game, () => AtHome() && !LwfHost.Shown("battle"), 900);
            // Backing out of the battle before it starts still leaves the shield off.
            Assert.False(AnimalMain.Instance.UserData.IsShielded());
        }

        /// <summary>The starter player (palace level 1: a search costs 50 materia) with other materia.</summary>
        static Data Player(Game game, int materia)
        {
            // The JSON round trip deep-copies the server's player, so these edits never touch the
            // server state. Both times are set to Now so the loaded data's clock matches the
            // game's.
            JsonData player = JsonMapper.ToObject(game.Host.Server.State.Player.ToJson());
            player["player"]["materia"] = materia;
            player["conf"]["last_login_time"] = GameServer.GameState.Now;
            player["conf"]["server_time"] = GameServer.GameState.Now;
            return Data.Load(player.ToJson());
        }

        [Fact]
        public void PvpSearchPaysMateriaThenCrystalForTheShortfallRevengeIsFree()
        {
            Game game = Game.AtHome();
            long mb, ma, ob, oa, cb, ca;
            // The outs are materia before and after, orb before and after, and crystal before and
            // after. With 80 held, 50 is paid and the crystal stays at 100.
            Player(game, 80).EnterPvpBattleMode(out mb, out ma, out ob, out oa, out cb, out ca);
            Assert.Equal(new long[] { 80, 30, 100, 100 }, new[] { mb, ma, cb, ca });
            Player(game, 30).EnterPvpBattleMode(out mb, out ma, out ob, out oa, out cb, out ca);
            // With 30 held, all 30 is paid, and the 20 short is charged in crystal through
            // Converter.MateriaToCrystal; orb never changes.
            Assert.Equal(new long[] { 30, 0, 100, 100 - Converter.MateriaToCrystal(20) }, new[] { mb, ma, cb, ca });
            Assert.Equal(ob, oa);
            Player(game, 30).EnterRevengeBattleMode(out mb, out ma, out ob, out oa, out cb, out ca);
            // A revenge charges nothing, so 30 materia and 100 crystal stay.
            Assert.Equal(new long[] { 30, 30, 100, 100 }, new[] { mb, ma, cb, ca });
        }

        [Fact]
        public void OnlyARandomPvpBattleGoesOnToTheNextField()
        {
            Battle.Info info = new Battle.Info();
            // Whatever GetBattleMode returns for an unknown name allows going on, while a PvP
            // revenge and "battle_npc" do not.
            info.SetModes(Battle.Info.GetBattleMode("no such mode"), Battle.Info.PlayMode.NORMAL, Battle.Info.AttackMode.OFFENSE, Battle.Info.RevengeMode.NOT_REVENGE);
            Assert.True(info.CanGoToNextField());
            info.SetModes(Battle.Info.BattleMode.PVP_BATTLE, Battle.Info.PlayMode.NORMAL, Battle.Info.AttackMode.OFFENSE, Battle.Info.RevengeMode.REVENGE);
            Assert.False(info.CanGoToNextField());
            info.SetModes(Battle.Info.GetBattleMode("battle_npc"), Battle.Info.PlayMode.NORMAL, Battle.Info.AttackMode.OFFENSE, Battle.Info.RevengeMode.NOT_REVENGE);
            Assert.False(info.CanGoToNextField());
        }
    }
}
