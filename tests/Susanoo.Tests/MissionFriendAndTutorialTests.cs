using System.Linq;
using Jalsato.Service.Susanoo;
using LitJson;
using LWF.Host;
using Xunit;

namespace Susanoo.Tests
{
    // Missions, friends and invitations, options and serial code, shared dialogs.
    [Collection("Play 30")]
    public class MissionFriendAndTutorialTests
    {
        readonly Game game = Game.AtHome();

        /// <summary>A button of the home screen's expansion menu, with the menu's open and close timelines.</summary>
        internal static void OpenMenu(Game game, string button)
        {
            game.Frames(20);
            game.Tap("ui", "btnArrowUIExpand");
            game.Fire("ui", "onOpen_ExpantionMenu");
            game.Frames(20);
            game.Tap("ui", button);
            game.Fire("ui", "onClose_ExpantionMenu");
        }

        JsonData Mission(uint id)
        {
            JsonData missions = game.Host.Server.State.Player["player"]["mission"]["status"];
            return Enumerable.Range(0, missions.Count).Select(i => missions[i]).First(m => (int)m["master_mission_id"] == id);
        }

        // Mission 1's reward (master_mission_reward: 10 materia) reaches the server's player; the list's row of mission 2 opens its detail.
        [Fact]
        public void ClearedMissionRewardIsCollectedFromTheCategoryWindow()
        {
            long materia = (long)game.Host.Server.State.Player["player"]["materia"];
            OpenMenu(game, "btnMissionUIExpand");
            game.Tap("missionCategory", "btnReward");
            game.Tap("rewardGetDialog", "btnOk");
            game.Until(() => { lock (game.Host.Server.State.Lock) { return (int)Mission(1)["status"] == 4; } }, 300);
            Assert.Equal(0, (int)game.Host.Server.State.Player["player"]["mission"]["mission_complete_total"]);
            Assert.Equal(materia + 10, (long)game.Host.Server.State.Player["player"]["materia"]);
            // The refreshed category unblocks the screen; a person's touch waits for it. It shows the next mission, not yet cleared.
            game.Until(() => !LwfHost.Shown("rewardGetDialog") && !ViewEngine.GetInstance().IsInteractionBlocked, 300);
            Assert.Equal(new[] { "_root.target.missionCategory.building.btnInfo.btn" }, LwfHost.Buttons("missionCategory").Where(b => b.Contains(".building.")));
            int mark = game.LogMark();
            game.Tap("missionCategory", "btnList");
            game.Until(() => !ViewEngine.GetInstance().IsInteractionBlocked && LwfHost.Buttons("missionList").Any(b => b.EndsWith(".unit0.btnInfo.btn")), 300);
            game.Touch("missionList", "_root.target.missionList.scrollMaskSet.target.unit0.btnInfo.btn");
            game.Until(() => game.LoggedSince(mark, "[StateMachine:Mission] StateWaitMissionDetail") && !ViewEngine.GetInstance().IsInteractionBlocked, 300);
            game.Tap("windowBase", "btnCloseWindowBase");
            game.Until(() => game.LoggedSince(mark, "[StateMachine:Mission] StateDone"), 100);
        }

        [Fact]
        public void UnknownInvitationCodeIsRefusedTheRivalsIsAcceptedAndTheFriendListReturns()
        {
            OpenMenu(game, "btnFriendUIExpand");
            // Without Facebook sign-in the list comes with its error popup.
            game.Fire("PopupWindow", "OkPress");
            game.Fire("PopupWindow", "Done");
            game.Tap("friendList", "btnInviteFriendList");
            foreach (string code in new[] { "zz99yy88", "rv2002ab" })
            {
                string result = code == "rv2002ab" ? "SerialCodeComplete" : "SerialCodeFailed";
                game.Press("inviteCampaign", "_root.inputInviteCampaign.btnTxtInput");
                game.Line("type " + code);
                game.Tap("inviteCampaign", "btnInputInviteCampaign");
                game.Tap("s" + result.Substring(1), "btnOk" + result);
            }
            Assert.Equal("rv2002ab", (string)game.Host.Server.State.Player["player"]["campaign"]["invite"]["accepted_invite_code"]);
            game.Tap("inviteCampaign", "btnCloseInviteCampaign");
            game.Tap("windowBase", "btnCloseWindowBase");
            game.Until(() => !LwfHost.Shown("friendList"), 100);
        }

        // An unknown code is refused, the campaign's code accepted once (its reward a present), then refused as used.
        [Fact]
        public void SerialCodeIsSentFromTheOptionsAndARefusalReturnsToThem()
        {
            OpenMenu(game, "btnOptionUIExpand");
            foreach (string code in new[] { "ABC123", "GIFT2014", "gift2014" })
            {
                int presents = game.Host.Server.State.Player["presents"].Count;
                string result = code == "GIFT2014" ? "SerialCodeComplete" : "SerialCodeFailed";
                game.Tap("optionMain", "btnSerialCodeOption");
                game.Press("serialCodeInput", "_root.btnInput2SerialCodeInput");
                game.Line("type " + code);
                game.Tap("serialCodeInput", "btnSendSerialCodeInput");
                game.Tap("s" + result.Substring(1), "btnOk" + result);
                game.Until(() => !LwfHost.Shown("serialCodeInput"), 100);
                Assert.Equal(presents + (code == "GIFT2014" ? 1 : 0), game.Host.Server.State.Player["presents"].Count);
            }
            game.Tap("optionMain", "btnCloseOption");
            game.Until(() => !LwfHost.Shown("optionMain"), 100);
        }

        [Fact]
        public void OnlyOnePopupAtATimeUntilItIsHidden()
        {
            int failures = 0;
            var view = ViewEngine.GetInstance();
            view.ShowPopup(message: "first", onFailure: () => failures++);
            view.ShowPopup(message: "second", onFailure: () => failures++);
            Assert.Equal(1, failures);
            game.Until(() => LwfHost.Shown("PopupWindow"), 100);
            view.HidePopup();
            game.Frames(30);
            view.ShowPopup(message: "third", onFailure: () => failures++);
            Assert.Equal(1, failures);
            view.HidePopup();
            game.Frames(30);
        }

        /// <summary>The server's player gets the given tutorial scene (7: cleared), typed in the player, and the game starts again to the title and past it.</summary>
        void RestartWithTutorial(int scene, System.Func<bool> started)
        {
            // A second first: a scene's progress command sent just after the last one seen would set the scene back.
            game.Frames(30);
            game.Line("server tutorial " + scene);
            AnimalMain.Instance.Restart();
            game.Frames(5);
            game.Until(() => LwfHost.Buttons("title").Contains("_root.btn"), 3000);
            game.Press("title", "_root.btn");
            game.Fire("title", "gameStartTitle");
            game.Until(started, 3000);
        }

        /// <summary>The starter player, tutorial cleared, at home again, its black fade-in ended.</summary>
        void RestartAtHome()
        {
            RestartWithTutorial(7, () => LwfHost.Shown("ui") && !Jalsato.Service.Susanoo.TutorialEngine.Instance.IsBusy);
            game.Fire("blackFadeOut", "onFadeOut");
            game.Frames(30);
        }

        [Fact]
        public void NewPlayerTutorialPlaysTheOpeningAndStartsTheFirstScriptedBattle()
        {
            RestartWithTutorial(0, () => LwfHost.Events("opening_1").Contains("onCompleteOpening_1"));
            try
            {
                game.Fire("opening_1", "onCompleteOpening_1");
                game.Until(() => (int)game.Host.Server.State.Player["player"]["tutorial"]["scene_id"] >= 1, 300);
                // The first battle opens with a conversation, then a tip, then an arrow where to deploy.
                game.Until(() => LwfHost.Shown("tutorialConversation"), 600);
                game.Until(() =>
                {
                    LwfHost.Press("tutorialConversation", "_root.btn");
                    return LwfHost.Shown("tutorial.Battle_Tips_1");
                }, 600);
                Assert.True(Jalsato.Service.Susanoo.TutorialEngine.Instance.IsBusy);
                game.Tap("tutorial.Battle_Tips_1", "btnOKTutorial");
                game.Until(() => LwfHost.Shown("arrow"), 300);
                Assert.True(game.Logged("[StateMachine:Battle] StateWaitBattle"));
            }
            finally
            {
                RestartAtHome();
            }
        }

        /// <summary>Two timed steps in a row, then one waiting for the mission entry.</summary>
        class TwoTimedSteps : Jalsato.Service.Susanoo.Tutorial.TutorialBase
        {
            public TwoTimedSteps()
            {
                steps = new System.Collections.Generic.List<Jalsato.Service.Susanoo.Tutorial.Step>
                {
                    new Jalsato.Service.Susanoo.Tutorial.Step.Builder().AddActionAsTrigger(new Jalsato.Service.Susanoo.Tutorial.ActionTimer(0.5f)).Build(),
                    new Jalsato.Service.Susanoo.Tutorial.Step.Builder().AddActionAsTrigger(new Jalsato.Service.Susanoo.Tutorial.ActionTimer(0.5f)).Build(),
                    new Jalsato.Service.Susanoo.Tutorial.Step.Builder().AddActionAsTrigger(new Jalsato.Service.Susanoo.Tutorial.ActionWaitEvent(Jalsato.Service.Susanoo.Tutorial.Event.Mission)).Build(),
                };
            }

            public int Left { get { return steps.Count; } }

            public override Jalsato.Service.Susanoo.UserData.Tutorial.Scene Scene
            {
                get { return Jalsato.Service.Susanoo.UserData.Tutorial.Scene.Building3; }
            }
        }

        // The second step's timer is armed by its Init while the first step's Timer event runs, and fires too.
        [Fact]
        public void TimedStepAfterATimedStepFiresToo()
        {
            var field = typeof(TutorialEngine).GetField("tutorial", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            var tutorial = new TwoTimedSteps();
            field.SetValue(TutorialEngine.Instance, tutorial);
            try
            {
                tutorial.Start();
                game.Until(() => tutorial.Left == 1, 90);
            }
            finally
            {
                field.SetValue(TutorialEngine.Instance, null);
            }
        }

        static bool Waits(Jalsato.Service.Susanoo.Tutorial.Event e, object o = null)
        {
            return !Jalsato.Service.Susanoo.TutorialEngine.Instance.ShouldSkip(e, o);
        }

        /// <summary>The conversation is read on (a tap a row) until the tutorial waits for the given event.</summary>
        void TalkUntil(System.Func<bool> next)
        {
            game.Until(() =>
            {
                LwfHost.Press("tutorialConversation", "_root.btn");
                return next();
            }, 900);
        }

        /// <summary>A category of the shop's main screen, as its timeline plays.</summary>
        void ShopCategory(string category)
        {
            game.Fire("shop", "ON_SHOW_SHOPMAIN");
            game.Fire("shop", "ON_SHOWbtn" + category);
            game.Press("shop", "_root.windowShop.btn" + category + ".btn");
            game.Fire("shop", "ON_HIDEbtn" + category);
            game.Fire("shop", "COMPLETE_SHOPMAIN");
        }

        /// <summary>OK on the building bought, once the shop has closed and it floats.</summary>
        void PlaceBought()
        {
            game.Until(() => !LwfHost.Shown("shop"), 300);
            game.Fire("fieldOkCancel", "OkPress");
        }

        /// <summary>A tap on the field object the tutorial points at.</summary>
        void TapTutorialObject()
        {
            Jalsato.Service.Susanoo.UserData.Map.MapObject o = AnimalMain.Instance.UserData.FindFieldObject(Jalsato.Service.Susanoo.TutorialEngine.Instance.CurrentFieldObjectId);
            float half = MasterFieldObject.GetSizeById(o.master_field_object_id) / 2f;
            VillageTests.TapMap(game, o.x + 1 - half, o.y + 1 - half);
        }

        /// <summary>The building menu's finish-now, then YES in the crystal dialog once the input block has passed.</summary>
        void FinishNow()
        {
            game.Tap("buildingMenu", "btnBuildingMenuUseGem");
            game.Until(() => LwfHost.Shown("crystalConsumptionDialog") && !ViewEngine.GetInstance().IsInteractionBlocked, 300);
            game.Fire("crystalConsumptionDialog", "onButtonYes");
        }

        // Building1: the mine tapped, a second one bought, placed and finished now, the palace upgraded and finished now
        // (Save11); the iced magic battery (306006, Defense slot 1) bought, placed and finished now, six castle wall pieces
        // (9650, Defense slot 0, six allowed so the chain ends) in a row (Save12); ten fighters made at the barrack and
        // finished now (Save13), and "let's go" ends the scene (scene 3, Save14).
        [Fact]
        public void FirstBuildingTutorialBuildsTheVillageAndTrainsFightersToTheNextBattle()
        {
            JsonData server = game.Host.Server.State.Player, player = server["player"];
            JsonData palace = Enumerable.Range(0, server["map"]["objects"].Count).Select(i => server["map"]["objects"][i]).First(o => (long)o["field_layout_id"] == 1);
            JsonData objects = server["map"]["objects"], units = player["player_unit"], queue = player["produce_queue"], village = new JsonData();
            long materia = GameServer.Json.Long(player, "materia"), crystal = GameServer.Json.Long(player, "crystal");
            int level = (int)palace["field_object_level"];
            try
            {
                // A new player's palace (level 1) allows a second mine; the mine costs 100 materia, the palace's level 2 200.
                lock (game.Host.Server.State.Lock)
                {
                    player["materia"] = 1000;
                    player["crystal"] = 100;
                    palace["field_object_level"] = 1;
                    // Without a frost tower (one allowed); the map, units and queue are restored after.
                    village.SetJsonType(JsonType.Array);
                    foreach (JsonData o in objects)
                    {
                        if ((long)o["master_field_object_id"] != 306006)
                        {
                            village.Add(o);
                        }
                    }
                    server["map"]["objects"] = village;
                    // A new player's gates are empty (the scene's ten fighters fit) and the barrack idle.
                    player["player_unit"] = JsonMapper.ToObject("[]");
                    player["produce_queue"] = JsonMapper.ToObject("[]");
                }
                RestartWithTutorial(2, () => LwfHost.Shown("tutorialConversation"));
                TalkUntil(() => LwfHost.Shown("tutorial.Construction_Tips_1"));
                game.Tap("tutorial.Construction_Tips_1", "btnOKTutorial");
                game.Until(() => Waits(Jalsato.Service.Susanoo.Tutorial.Event.MapTap, null), 300);
                TapTutorialObject();
                game.Until(() => Waits(Jalsato.Service.Susanoo.Tutorial.Event.StartShop), 300);
                game.Tap("ui", "btnShopUIMain");
                ShopCategory("Resource");
                ShopRuneAndCrystalTests.TouchCard(game, 2, "btnBuy");
                PlaceBought();
                game.Until(() => Waits(Jalsato.Service.Susanoo.Tutorial.Event.MapTap, null), 300);
                TapTutorialObject();
                FinishNow();
                TalkUntil(() => Waits(Jalsato.Service.Susanoo.Tutorial.Event.CancelMapTap));
                VillageTests.TapMap(game, 2, 2);
                game.Tap("tutorial.Construction_Tips_2", "btnOKTutorial");
                game.Until(() => Waits(Jalsato.Service.Susanoo.Tutorial.Event.MapTap, null), 300);
                VillageTests.TapObject(game, 1);
                game.Tap("buildingMenu", "btnBuildingMenuUpdate");
                game.Tap("buildingDetail", "btnPriceBuildingDetail");
                game.Until(() => Waits(Jalsato.Service.Susanoo.Tutorial.Event.FieldObjectMenu, "ON_PRESS_USE_GEM_BUILDINGMENU"), 300);
                FinishNow();
                TalkUntil(() => Waits(Jalsato.Service.Susanoo.Tutorial.Event.CancelMapTap));
                Assert.Equal(11, (int)player["tutorial"]["progress"]);
                Jalsato.Service.Susanoo.UserData.Data data = AnimalMain.Instance.UserData;
                Assert.Equal(2, (int)data.Palace.field_object_level);
                Assert.Equal(2, Enumerable.Range(0, 256).Select(i => data.FindById(i)).Count(o => o != null && o.master_field_object_id == 103000 && o.state == 0));
                VillageTests.TapMap(game, 2, 2);
                game.Tap("tutorial.Construction_Tips_3", "btnOKTutorial");
                game.Until(() => Waits(Jalsato.Service.Susanoo.Tutorial.Event.StartShop), 300);
                game.Tap("ui", "btnShopUIMain");
                ShopCategory("Defense");
                ShopRuneAndCrystalTests.TouchCard(game, 1, "btnBuy");
                PlaceBought();
                game.Until(() => Waits(Jalsato.Service.Susanoo.Tutorial.Event.MapTap, null), 300);
                TapTutorialObject();
                FinishNow();
                game.Until(() => Waits(Jalsato.Service.Susanoo.Tutorial.Event.CancelMapTap), 300);
                VillageTests.TapMap(game, 2, 2);
                game.Until(() => Waits(Jalsato.Service.Susanoo.Tutorial.Event.StartShop), 300);
                game.Tap("ui", "btnShopUIMain");
                ShopCategory("Defense");
                ShopRuneAndCrystalTests.TouchCard(game, 0, "btnBuy");
                System.Func<int> walls = () => Enumerable.Range(0, 256).Select(i => AnimalMain.Instance.UserData.FindById(i)).Count(o => o != null && o.master_field_object_id == 9650);
                for (int i = 0; i < 6; i++)
                {
                    // Each OK places a piece, and the next piece floats at the next cell once that has gone through.
                    game.Until(() => Waits(Jalsato.Service.Susanoo.Tutorial.Event.PressOk) && LwfHost.Shown("fieldOkCancel"), 300);
                    game.Frames(30);
                    game.Fire("fieldOkCancel", "OkPress");
                    game.Until(() => walls() == i + 1, 300);
                }
                TalkUntil(() => LwfHost.Shown("tutorial.Construction_Tips_4"));
                Assert.Equal(12, (int)player["tutorial"]["progress"]);
                game.Tap("tutorial.Construction_Tips_4", "btnOKTutorial");
                Assert.Equal(new uint[] { 306006, 9650, 9650, 9650, 9650, 9650, 9650 }, Enumerable.Range(0, 256).Select(i => data.FindById(i)).Where(o => o != null && (o.master_field_object_id == 306006 || o.master_field_object_id == 9650) && o.state == 0).Select(o => o.master_field_object_id).ToArray());
                // The barrack: ten fighters made (250 materia), all finished now with crystals, then "let's go".
                long left = AnimalMain.Instance.UserData.GetPlayerMateria();
                game.Until(() => Waits(Jalsato.Service.Susanoo.Tutorial.Event.MapTap, null), 300);
                TapTutorialObject();
                game.Tap("buildingMenu", "btnBuildingMenuSoldierMake");
                game.Until(() => LwfHost.Buttons("barrackMenu").Any(b => b.EndsWith(".selectBtnSwipe")), 300);
                game.Frames(30);
                for (int i = 0; i < 10; i++)
                {
                    VillageTests.MakeFirstTile(game);
                }
                Assert.Equal(left - 250, AnimalMain.Instance.UserData.GetPlayerMateria());
                game.Until(() => Waits(Jalsato.Service.Susanoo.Tutorial.Event.TapShorten), 300);
                game.Tap("barrackMenu", "btnMake");
                game.Until(() => LwfHost.Shown("crystalConsumptionDialog") && !ViewEngine.GetInstance().IsInteractionBlocked, 300);
                game.Fire("crystalConsumptionDialog", "onButtonYes");
                game.Tap("windowBase", "btnCloseWindowBase");
                TalkUntil(() => LwfHost.Shown("PopupWindow"));
                Assert.Equal(13, (int)player["tutorial"]["progress"]);
                game.Fire("PopupWindow", "OkPress");
                game.Fire("PopupWindow", "Done");
                TalkUntil(() => (int)player["tutorial"]["scene_id"] == 3);
                Assert.Equal(14, (int)player["tutorial"]["progress"]);
                // The client keeps them; the server takes only the tutorial's own commands meanwhile.
                Assert.Equal(10, data.GetGateUnitsInfo().Single(u => u.getMasterFieldObjectId() == 500000).getNum());
                lock (game.Host.Server.State.Lock)
                {
                    Assert.Equal(0, player["player_unit"].Count + player["produce_queue"].Count);
                }
                Assert.False((bool)player["tutorial"]["cleared"]);
            }
            finally
            {
                lock (game.Host.Server.State.Lock)
                {
                    server["map"]["objects"] = objects;
                    player["player_unit"] = units;
                    player["produce_queue"] = queue;
                    player["materia"] = materia;
                    player["crystal"] = crystal;
                    palace["field_object_level"] = level;
                }
                RestartAtHome();
            }
        }

        // Building2: a lord square built from the shop and finished now with crystals, the lord Susanoo (kyzer) bought
        // and put on it. The client keeps what the scene does (the server takes only the tutorial's own commands then).
        [Fact]
        public void SecondBuildingTutorialBuildsTheLordSquareAndSetsSusanooOnIt()
        {
            JsonData server = game.Host.Server.State.Player;
            JsonData objects = server["map"]["objects"], village = new JsonData(), player = server["player"];
            long orb = GameServer.Json.Long(player, "orb"), crystal = GameServer.Json.Long(player, "crystal");
            try
            {
                // A new player has no lord square yet; the lord costs 100 orb, the finishing 1 crystal.
                lock (game.Host.Server.State.Lock)
                {
                    village.SetJsonType(JsonType.Array);
                    foreach (JsonData o in objects)
                    {
                        if ((long)o["master_field_object_id"] != 107000)
                        {
                            village.Add(o);
                        }
                    }
                    server["map"]["objects"] = village;
                    player["orb"] = 500;
                    player["crystal"] = 100;
                }
                RestartWithTutorial(4, () => LwfHost.Shown("tutorialConversation"));
                TalkUntil(() => LwfHost.Shown("tutorial.Construction_Tips_5"));
                game.Tap("tutorial.Construction_Tips_5", "btnOKTutorial");
                TalkUntil(() => Waits(Jalsato.Service.Susanoo.Tutorial.Event.StartShop));
                game.Tap("ui", "btnShopUIMain");
                ShopCategory("Army");
                ShopRuneAndCrystalTests.TouchCard(game, 2, "btnBuy");
                PlaceBought();
                game.Until(() => Waits(Jalsato.Service.Susanoo.Tutorial.Event.MapTap, null), 300);
                TapTutorialObject();
                FinishNow();
                game.Until(() => Waits(Jalsato.Service.Susanoo.Tutorial.Event.StartShop), 300);
                game.Tap("ui", "btnShopUIMain");
                ShopCategory("Lord");
                ShopRuneAndCrystalTests.TouchCard(game, 2, "btnBuy");
                game.Fire("PopupWindow", "OkPress");
                game.Fire("PopupWindow", "Done");
                game.Tap("lordReleaseDialog", "btnCloseLordReleaseDialog");
                game.Tap("buildingMenu", "btnBuildingMenuLordChange");
                game.Until(() => LwfHost.Buttons("lordSelectScroll").Any(b => b.EndsWith(".btnBase")), 300);
                game.Frames(30);
                // The card that shows Susanoo's name.
                string name = MasterText.GetText(MasterFieldObject.Get(605000).Name);
                game.Touch("lordSelectScroll", LwfHost.Texts("lordSelectScroll").First(t => t.name == "txtName" && t.text == name).movie + ".btnMc.btn");
                TalkUntil(() => (int)player["tutorial"]["scene_id"] == 5);
                Jalsato.Service.Susanoo.UserData.Map.MapObject square = AnimalMain.Instance.UserData.FindFieldObject(Jalsato.Service.Susanoo.TutorialEngine.Instance.CurrentFieldObjectId);
                Assert.Equal(new uint[] { 107000, 605000 }, new[] { square.master_field_object_id, square.lord_master_field_object_id });
                Assert.Equal(0, (int)square.state);
                Assert.False((bool)player["tutorial"]["cleared"]);
            }
            finally
            {
                lock (game.Host.Server.State.Lock)
                {
                    server["map"]["objects"] = objects;
                    player["orb"] = orb;
                    player["crystal"] = crystal;
                }
                RestartAtHome();
            }
        }

        /// <summary>The unit button the tutorial's arrow points at (none: already selected), then touches on the marker, each putting one.</summary>
        void PlaceUnits(int unit, float x, float y, int count)
        {
            if (unit >= 0)
            {
                game.Until(() => Waits(Jalsato.Service.Susanoo.Tutorial.Event.SelectUnit, unit), 600);
                BattleAndVisitTests.SelectUnit(game, unit);
            }
            game.Until(() => Waits(Jalsato.Service.Susanoo.Tutorial.Event.PlaceUnit, new UnityEngine.Vector3(x, y, 0)), 300);
            int committed = TutorialEngine.Instance.BattleEngine.NumOffenseUnitsCommitted;
            for (int i = 0; i < count; i++)
            {
                VillageTests.TapMap(game, x, y);
            }
            Assert.Equal(committed + count, TutorialEngine.Instance.BattleEngine.NumOffenseUnitsCommitted);
        }

        // Battle1 after the opening: fighters, elves and the lord each where the marker shows; a touch more than 3 cells
        // off the marker puts nothing. The battle lasts until the lord's skill, the chat and the closing talk are through
        // and ends the scene (server scene 2, progress Save9); each step's progress reaches the server (Save3-Save8).
        [Fact]
        public void FirstScriptedBattlePutsTheUnitsOnlyWhereTheMarkerShows()
        {
            RestartWithTutorial(1, () => LwfHost.Shown("tutorialConversation"));
            try
            {
                TalkUntil(() => LwfHost.Shown("tutorial.Battle_Tips_1"));
                game.Tap("tutorial.Battle_Tips_1", "btnOKTutorial");
                game.Until(() => Waits(Jalsato.Service.Susanoo.Tutorial.Event.SelectUnit, 3), 600);
                BattleAndVisitTests.SelectUnit(game, 3);
                game.Until(() => Waits(Jalsato.Service.Susanoo.Tutorial.Event.PlaceUnit, new UnityEngine.Vector3(30, 39, 0)), 300);
                VillageTests.TapMap(game, 30, 34);
                Assert.Equal(0, TutorialEngine.Instance.BattleEngine.NumOffenseUnitsCommitted);
                PlaceUnits(-1, 30, 39, 10);
                game.Tap("tutorial.Battle_Tips_2", "btnOKTutorial");
                PlaceUnits(4, 30, 39, 10);
                game.Tap("tutorial.Battle_Tips_3", "btnOKTutorial");
                PlaceUnits(0, 34, 39, 1);
                JsonData tutorial = game.Host.Server.State.Player["player"]["tutorial"];
                game.Until(() => (int)tutorial["progress"] == 5, 300);
                Assert.Equal(1, (int)tutorial["scene_id"]);
                Assert.True(TutorialEngine.Instance.IsBusy);
                // The battle runs on: the lord's skill once charged, a word in the chat, the closing talk (Save6-Save8), the scene's end.
                game.Until(() => LwfHost.Shown("tutorial.Battle_Tips_4"), 900);
                game.Tap("tutorial.Battle_Tips_4", "btnOKTutorial");
                game.Until(() => Waits(Jalsato.Service.Susanoo.Tutorial.Event.SelectUnit, 0), 600);
                BattleAndVisitTests.SelectUnit(game, 0);
                game.Until(() =>
                {
                    if (LwfHost.Shown("battleCutIn.lord")) LwfHost.Fire("battleCutIn.lord", "EndCutIn");
                    return LwfHost.Shown("tutorial.Battle_Tips_5");
                }, 1500);
                Assert.Equal(6, (int)tutorial["progress"]);
                game.Tap("tutorial.Battle_Tips_5", "btnOKTutorial");
                game.Until(() => Waits(Jalsato.Service.Susanoo.Tutorial.Event.OpenChat), 300);
                game.Tap("battleChat", "btnArrowBattleChat");
                game.Until(() => Waits(Jalsato.Service.Susanoo.Tutorial.Event.SendChat, 1), 300);
                game.Tap("battleChat", "btn2BattleChat");
                game.Until(() => LwfHost.Shown("tutorial.Battle_Tips_6"), 600);
                Assert.Equal(7, (int)tutorial["progress"]);
                game.Tap("tutorial.Battle_Tips_6", "btnOKTutorial");
                BattleAndVisitTests.Until(game, () =>
                {
                    LwfHost.Press("tutorialConversation", "_root.btn");
                    return (int)tutorial["scene_id"] == 2;
                }, 3000);
                Assert.Equal(9, (int)tutorial["progress"]);
            }
            finally
            {
                RestartAtHome();
            }
        }

        // Battle2 after the first building scene: the battle started with a touch, the units put where the player likes;
        // the battle won ends the scene (server scene 4, progress Save15) and the next building scene starts at home.
        [Fact]
        public void SecondScriptedBattleEndsTheSceneAndTheNextStartsAtHome()
        {
            RestartWithTutorial(3, () => LwfHost.Shown("tutorialConversation"));
            try
            {
                TalkUntil(() => Waits(Jalsato.Service.Susanoo.Tutorial.Event.StartBattle));
                game.Touch(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2);
                game.Fire("PopupWindow", "OkPress");
                game.Fire("PopupWindow", "Done");
                PlaceUnits(1, 21, 38, 10);
                JsonData tutorial = game.Host.Server.State.Player["player"]["tutorial"];
                BattleAndVisitTests.Until(game, () => (int)tutorial["scene_id"] == 4 && LwfHost.Shown("tutorialConversation") && LwfHost.Shown("ui"), 3000);
                Assert.Equal(15, (int)tutorial["progress"]);
                Assert.Equal("scene=Battle2(4)", AnimalMain.Instance.UserData.Tutorial.ToString());
            }
            finally
            {
                RestartAtHome();
            }
        }

        [Fact]
        public void LoginBonusOfTheDayIsStampedAtTheHomeStartAndOkLeadsHome()
        {
            JsonData player = game.Host.Server.State.Player["player"];
            long crystal = GameServer.Json.Long(player, "crystal");
            game.Line("server loginbonus 3");
            try
            {
                RestartWithTutorial(7, () => LwfHost.Shown("loginBonusSeven"));
                int mark = game.LogMark();
                // Today's stamp, then the navi's note of the reward; OK comes with the note.
                game.Fire("loginBonusSeven", "onShowNaviView");
                game.Tap("loginBonusSeven", "btnOKLoginBonusSeven");
                game.Until(() => game.LoggedSince(mark, "[StateMachine:Building] StateWait") && !LwfHost.Shown("loginBonusSeven"), 300);
                Assert.Equal(crystal + 30, AnimalMain.Instance.UserData.Crystal.Value);
                Assert.False(AnimalMain.Instance.UserData.IsLoginBonusTarget());
            }
            finally
            {
                game.Line("server loginbonus off");
                lock (game.Host.Server.State.Lock)
                {
                    player["crystal"] = crystal;
                }
                RestartAtHome();
            }
        }

        // Direction and Building3: the ending movie, then the name asked and sent, twenty fighters for the first battle,
        // the mission window from the expansion menu, and the first stage chosen from the battle map clears the tutorial.
        [Fact]
        public void LastTutorialScenesAskTheNameAndLeadToTheFirstStage()
        {
            RestartWithTutorial(5, () => LwfHost.Events("tutorialEnd").Contains("onCompleteTutorialEnd"));
            try
            {
                game.Fire("tutorialEnd", "onCompleteTutorialEnd");
                game.Until(() => LwfHost.Shown("tutorial.Construction_Tips_6"), 600);
                Assert.Equal(6, (int)game.Host.Server.State.Player["player"]["tutorial"]["scene_id"]);
                game.Tap("tutorial.Construction_Tips_6", "btnOKTutorial");
                TalkUntil(() => LwfHost.Shown("messageInputDialog"));
                game.Press("messageInputDialog", "_root.btnBase");
                game.Line("type Kaito");
                game.Tap("messageInputDialog", "btnOKMessageInputDialog");
                game.Fire("PopupWindow", "OkPress");
                game.Fire("PopupWindow", "Done");
                game.Until(() => LwfHost.Shown("tutorialConversation"), 300);
                Assert.Equal("Kaito", (string)game.Host.Server.State.Player["player"]["player_name"]);
                Assert.Equal("Kaito", AnimalMain.Instance.UserData.GetPlayerName());
                TalkUntil(() => Waits(Jalsato.Service.Susanoo.Tutorial.Event.SubMenu));
                OpenMenu(game, "btnMissionUIExpand");
                game.Until(() => LwfHost.Shown("tutorial.Construction_Tips_7"), 300);
                game.Tap("tutorial.Construction_Tips_7", "btnOKTutorial");
                // The category's data unblocks the screen; a person's touch waits for it.
                game.Until(() => !ViewEngine.GetInstance().IsInteractionBlocked, 300);
                game.Tap("windowBase", "btnCloseWindowBase");
                game.Until(() => Waits(Jalsato.Service.Susanoo.Tutorial.Event.GoBattle), 300);
                game.Tap("ui", "btnAttackUIMain");
                game.Press("battleMap", "_root.mapView.targetMap.map1.point1.btn");
                game.Fire("battleMap", "onHideAreaPoint");
                game.Fire("battleMap", "goArea_mapUnit");
                game.Until(() => Waits(Jalsato.Service.Susanoo.Tutorial.Event.NpcStage), 300);
                game.Frames(30);
                // A touch on the first stage card, off its info button.
                game.Until(() => !ViewEngine.GetInstance().IsInteractionBlocked, 300);
                int mark = game.LogMark();
                game.Touch("battleMap", "_root.targetStage.stageView.target.xunit0.btnMc.btn");
                BattleAndVisitTests.Until(game, () => !Jalsato.Service.Susanoo.TutorialEngine.Instance.IsBusy && game.LoggedSince(mark, "[StateMachine:Battle] StateWaitBattleStarted"), 1500);
                Assert.True((bool)game.Host.Server.State.Player["player"]["tutorial"]["cleared"]);
                Assert.Equal(19, (int)game.Host.Server.State.Player["player"]["tutorial"]["progress"]);
            }
            finally
            {
                lock (game.Host.Server.State.Lock)
                {
                    game.Host.Server.State.Player["player"]["player_name"] = "Player";
                }
                RestartAtHome();
            }
        }
    }
}
