using System.Linq;
using Jalsato.Service.Eden;
using Jalsato.Service.Susanoo;
using Jalsato.Service.Susanoo.UserData;
using Jalsato.Ville.LitJson;
using LWF.Host;
using UnityEngine;
using Player = UnityEngine.Host.Player;
using Xunit;

namespace Susanoo.Tests
{
    // Build from the shop, the building menu, moving/removing/collecting on the map, soldiers.
    [Collection("Play 20")]
    public class VillageTests
    {
        const uint TrainingCentre = 106000;

        [Fact]
        public void ShopPurchasePlacedWithOkConstructsTheBuildingAndPaysForIt()
        {
            Game game = Game.AtHome();
            Data data = AnimalMain.Instance.UserData;
            int objects = Objects(game).Count;
            long materia = data.GetPlayerMateria();
            BuildTrainingCentre(game);
            JsonData added = Objects(game)[objects];
            Assert.Equal(TrainingCentre, (uint)(long)added["master_field_object_id"]);
            Assert.Equal(1, (int)added["field_object_level"]);
            // Level 1 costs 100 materia (master_field_object_level_upgrade 106001).
            Assert.Equal(materia - 100, data.GetPlayerMateria());
            Assert.Equal(materia - 100, (long)game.Host.Server.State.Player["player"]["materia"]);
            Assert.DoesNotContain(Player.Objects(), o => o.name == "LWFFieldOkCancel" && o.activeSelf);
        }

        [Fact]
        public void PalaceUpgradeFromTheBuildingMenuThenFinishedNowWithCrystals()
        {
            Game game = Game.AtHome();
            Data data = AnimalMain.Instance.UserData;
            long materia = data.GetPlayerMateria(), crystal = data.GetPlayerCrystal();
            TapObject(game, 1);
            game.Tap("buildingMenu", "btnBuildingMenuUpdate");
            game.Tap("buildingDetail", "btnPriceBuildingDetail");
            JsonData palace = Object(game, 1);
            game.Until(() => (int)palace["state"] == 2, 100);
            game.Frames(30);
            // Level 2 costs 200 materia and takes 120 s (master_field_object_level_upgrade 100002).
            Assert.Equal(materia - 200, data.GetPlayerMateria());
            game.Tap("buildingMenu", "btnBuildingMenuUseGem");
            game.Until(() => LwfHost.Names().Contains("crystalConsumptionDialog") && !ViewEngine.GetInstance().IsInteractionBlocked, 300);
            game.Fire("crystalConsumptionDialog", "onButtonYes");
            game.Until(() => (int)Object(game, 1)["field_object_level"] == 2, 100);
            // 120 s left cost TimeToCrystal(120) = 1 crystal (rows 60 s -> 1, 3600 s -> 20).
            Assert.Equal(crystal - 1, data.GetPlayerCrystal());
            Assert.Equal(crystal - 1, (long)game.Host.Server.State.Player["player"]["crystal"]);
            TapMap(game, 2, 2);
            Assert.False(LwfHost.Shown("buildingMenu"));
        }

        [Fact]
        public void UpgradeCancelledFromTheBuildingMenuRefundsItAndFreesTheAlchemist()
        {
            Game game = Game.AtHome();
            Data data = AnimalMain.Instance.UserData;
            JsonData server = game.Host.Server.State.Player["player"];
            long materia = data.GetPlayerMateria();
            int level = (int)Object(game, 1)["field_object_level"];
            uint crystals;
            Map.MapObject busy;
            TapObject(game, 1);
            game.Tap("buildingMenu", "btnBuildingMenuUpdate");
            game.Tap("buildingDetail", "btnPriceBuildingDetail");
            game.Until(() => (int)Object(game, 1)["state"] == 2, 100);
            game.Frames(30);
            // Level 2 or 3 of the palace: 200 or 300 materia (master_field_object_level_upgrade 100002, 100003).
            long price = materia - data.GetPlayerMateria();
            Assert.Equal(100 + 100 * level, price);
            Assert.Equal(Data.Error.NoAlchemistAvailable, data.HasFreeAlchemist(out crystals, out busy));
            game.Tap("buildingMenu", "btnBuildingMenuCancelUpdate");
            game.Fire("PopupWindow", "OkPress");
            game.Fire("PopupWindow", "Done");
            game.Until(() => (int)Object(game, 1)["state"] == 0, 100);
            // The whole price comes back (master_exchange 20, upgrade cancel 1 -> 1).
            Assert.Equal(materia, data.GetPlayerMateria());
            game.Until(() => (long)server["materia"] == materia, 100);
            Assert.Equal(level, (int)Object(game, 1)["field_object_level"]);
            Assert.Equal(Data.Error.NoError, data.HasFreeAlchemist(out crystals, out busy));
            TapMap(game, 2, 2);
            Assert.False(LwfHost.Shown("buildingMenu"));
        }

        // The tree (layout 9) costs 100 materia and takes 5 s to remove (master_field_object_level_upgrade 800001).
        [Fact]
        public void TreeRemovedFromItsMenuIsPaidForAndGoneWhenItsTimeIsUp()
        {
            Game game = Game.AtHome();
            Data data = AnimalMain.Instance.UserData;
            long materia = data.GetPlayerMateria();
            TapObject(game, 9);
            game.Tap("buildingMenu", "btnBuildingMenuRemove");
            game.Until(() => (int)Object(game, 9)["state"] == 3, 100);
            Assert.Equal(materia - 100, data.GetPlayerMateria());
            Assert.Equal(materia - 100, (long)game.Host.Server.State.Player["player"]["materia"]);
            game.Until(() => Object(game, 9) == null, 600);
            Assert.DoesNotContain(Enumerable.Range(0, 64).Select(i => data.FindById(i)), o => o != null && o.field_layout_id == 9);
            TapMap(game, 2, 2);
            Game.AtHome();
        }

        // The orb storage (layout 3), once selected, dragged from (26, 20) to the free spot (32, 20), both on the screen.
        [Fact]
        public void SelectedStorageDraggedToAFreeSpotMovesThere()
        {
            Game game = Game.AtHome();
            TapObject(game, 3);
            JsonData storage = Object(game, 3);
            float half = MasterFieldObject.GetSizeById(102000) / 2f;
            Vector3 from = Screen(storage["x"], storage["y"], half), to = Screen(32, 20, half);
            game.Line(string.Format(System.Globalization.CultureInfo.InvariantCulture, "drag {0} {1} {2} {3}", from.x, from.y, to.x, to.y));
            game.Frames(10);
            game.Until(() => (int)storage["x"] == 32, 100);
            Assert.Equal(20, (int)storage["y"]);
            Map.MapObject moved = Enumerable.Range(0, 64).Select(i => AnimalMain.Instance.UserData.FindById(i)).First(o => o != null && o.field_layout_id == 3);
            Assert.Equal(new[] { 32, 20 }, new[] { (int)moved.x, (int)moved.y });
            TapMap(game, 2, 2);
            Assert.False(LwfHost.Shown("buildingMenu"));
        }

        static Vector3 Screen(JsonData x, JsonData y, float half)
        {
            return MapCamera.Instance.camera.WorldToScreenPoint(GridPosition.GridCordinateToPosition((int)x + 1 - half, (int)y + 1 - half));
        }

        // The statue (layout 10) removed from its menu, then one bought again from the shop's Others (the
        // fifth card, after the alchemist house, the two shields and the rune case) for 100 materia (900001) and placed.
        [Fact]
        public void StatueRemovedThenBoughtAgainFromTheShopAndPlaced()
        {
            Game game = Game.AtHome();
            Data data = AnimalMain.Instance.UserData;
            TapObject(game, 10);
            game.Tap("buildingMenu", "btnBuildingMenuRemoveNoMoney");
            game.Fire("PopupWindow", "OkPress");
            game.Fire("PopupWindow", "Done");
            game.Until(() => Object(game, 10) == null, 100);
            Game.AtHome();
            long materia = data.GetPlayerMateria();
            int objects = Objects(game).Count;
            OpenShowcase(game, "Others");
            Buy(game, 4);
            game.Fire("fieldOkCancel", "OkPress");
            game.Until(() => Objects(game).Count == objects + 1, 300);
            game.Frames(30);
            Assert.Equal(900000, (long)Objects(game)[objects]["master_field_object_id"]);
            Assert.Equal(materia - 100, data.GetPlayerMateria());
            Assert.Equal(materia - 100, (long)game.Host.Server.State.Player["player"]["materia"]);
        }

        // The Fennel statue (900006, the sixth card of Others) costs 3000 materia, more than held and within the
        // 4000 limit: the shortage is offered in crystals, and declining it buys and places nothing.
        [Fact]
        public void ShortageOfferedInCrystalsAndDeclinedBuysNothing()
        {
            Game game = Game.AtHome();
            Data data = AnimalMain.Instance.UserData;
            long materia = data.GetPlayerMateria(), crystal = data.GetPlayerCrystal();
            int objects = Objects(game).Count;
            OpenShowcase(game, "Others");
            Buy(game, 5);
            game.Fire("fieldOkCancel", "OkPress");
            game.Until(() => LwfHost.Names().Contains("crystalConsumptionDialog") && !ViewEngine.GetInstance().IsInteractionBlocked, 300);
            game.Fire("crystalConsumptionDialog", "onButtonNo");
            Game.AtHome();
            Assert.Equal(new[] { materia, crystal }, new[] { data.GetPlayerMateria(), data.GetPlayerCrystal() });
            Assert.Equal(objects, Objects(game).Count);
            Assert.DoesNotContain(Enumerable.Range(0, 64).Select(i => data.FindById(i)), o => o != null && o.master_field_object_id == 900006);
        }

        // With the only alchemist removing the rock (layout 106, 100 materia, 600 s), the palace upgrade first
        // offers to free him; nature work is cancelled rather than finished, then the upgrade starts. Cancelled after.
        [Fact]
        public void BusyAlchemistIsFreedByCancellingTheRockRemovalForThePalaceUpgrade()
        {
            Game game = Game.AtHome();
            Data data = AnimalMain.Instance.UserData;
            long materia = data.GetPlayerMateria();
            TapObject(game, 106);
            game.Tap("buildingMenu", "btnBuildingMenuRemove");
            game.Until(() => (int)Object(game, 106)["state"] == 3, 100);
            Assert.Equal(materia - 100, data.GetPlayerMateria());
            TapMap(game, 2, 2);
            TapObject(game, 1);
            game.Tap("buildingMenu", "btnBuildingMenuUpdate");
            game.Tap("buildingDetail", "btnPriceBuildingDetail");
            game.Fire("PopupWindow", "OkPress");
            game.Fire("PopupWindow", "Done");
            game.Until(() => (int)Object(game, 1)["state"] == 2 && (int)Object(game, 106)["state"] == 0, 100);
            game.Frames(30);
            game.Tap("buildingMenu", "btnBuildingMenuCancelUpdate");
            game.Fire("PopupWindow", "OkPress");
            game.Fire("PopupWindow", "Done");
            game.Until(() => (int)Object(game, 1)["state"] == 0, 100);
            Assert.Equal(materia, data.GetPlayerMateria());
            TapMap(game, 2, 2);
            Assert.False(LwfHost.Shown("buildingMenu"));
        }

        // The bomb trap (400006), the fourth card of Defense, costs 10 materia (400026) and needs no alchemist.
        [Fact]
        public void TrapBoughtFromTheShopIsPlacedWithOk()
        {
            Game game = Game.AtHome();
            Data data = AnimalMain.Instance.UserData;
            long materia = data.GetPlayerMateria();
            int objects = Objects(game).Count;
            OpenShowcase(game, "Defense");
            Buy(game, 3);
            game.Fire("fieldOkCancel", "OkPress");
            game.Until(() => Objects(game).Count == objects + 1, 300);
            game.Frames(30);
            JsonData trap = Objects(game)[objects];
            Assert.Equal(400006, (long)trap["master_field_object_id"]);
            Assert.Equal(1, (int)trap["field_object_level"]);
            Assert.Equal(materia - 10, data.GetPlayerMateria());
            Assert.Equal(materia - 10, (long)game.Host.Server.State.Player["player"]["materia"]);
            // The rival attacks: the next start reports it; the trap is re-armed (10 materia) and the destroyed union flag
            // (layout 20) rebuilt (100 materia, master_field_object_level_upgrade 110001), both kept by the server.
            game.Line("server attack");
            int mark = game.LogMark();
            game.Line("server maintenance Back soon");
            game.Fire("ui", "SHOW_WINDOW_RANKING");
            game.Fire("PopupWindow", "ShowEnd");
            game.Line("server maintenance off");
            game.Fire("PopupWindow", "Done");
            game.Until(() => game.LoggedSince(mark, "[StateMachine:Initialize] StateDone"), 900);
            game.Press("title", "_root.btn");
            game.Fire("title", "gameStartTitle");
            game.Until(() => UnionRankingAndInfoTests.Row("alertBattleResult", "txtName", "Rival") != null, 900);
            game.Tap("alertBattleResult", "btnOKAlertBattleResult");
            TapObject(game, (long)trap["field_layout_id"]);
            BattleAndVisitTests.CloseTips(game);
            game.Tap("buildingMenu", "btnBuildingMenuTrapAllSelect");
            game.Fire("PopupWindow", "OkPress");
            game.Fire("PopupWindow", "Done");
            game.Until(() => !(bool)trap["devastation"], 300);
            TapMap(game, 2, 2);
            TapObject(game, 20);
            BattleAndVisitTests.CloseTips(game);
            game.Tap("buildingMenu", "btnBuildingMenuRepair");
            game.Tap("buildingDetail", "btnPriceBuildingDetail");
            game.Until(() => LwfHost.Texts("PopupWindow").Any(t => t.text == "Repair the union flag for 100?"), 300);
            game.Fire("PopupWindow", "OkPress");
            game.Fire("PopupWindow", "Done");
            game.Until(() => (long)Object(game, 20)["master_field_object_id"] == 110000 && (long)game.Host.Server.State.Player["player"]["materia"] == materia - 120, 300);
            Assert.Equal(materia - 120, AnimalMain.Instance.UserData.GetPlayerMateria());
            TapMap(game, 2, 2);
        }

        // With the only alchemist building a frost tower (306006, second card of Defense, 20 materia, 600 s), the
        // rock's removal first offers to finish the tower now for crystals (TimeToCrystal of the time left). Cancelled after.
        [Fact]
        public void BusyAlchemistIsFreedByFinishingTheTowerNowForTheRockRemoval()
        {
            Game game = Game.AtHome();
            Data data = AnimalMain.Instance.UserData;
            int objects = Objects(game).Count;
            OpenShowcase(game, "Defense");
            Buy(game, 1);
            game.Fire("fieldOkCancel", "OkPress");
            game.Until(() => Objects(game).Count == objects + 1, 300);
            Game.AtHome();
            JsonData tower = Objects(game)[objects];
            Assert.Equal(1, (int)tower["state"]);
            long materia = data.GetPlayerMateria(), crystal = data.GetPlayerCrystal();
            uint price;
            Map.MapObject target;
            data.HasFreeAlchemist(out price, out target);
            TapObject(game, 106);
            game.Tap("buildingMenu", "btnBuildingMenuRemove");
            game.Until(() => LwfHost.Names().Contains("crystalConsumptionDialog") && !ViewEngine.GetInstance().IsInteractionBlocked, 300);
            game.Fire("crystalConsumptionDialog", "onButtonYes");
            game.Until(() => (int)tower["state"] == 0 && (int)Object(game, 106)["state"] == 3, 100);
            Assert.Equal(new long[] { 1, crystal - price, materia - 100 }, new long[] { (int)tower["field_object_level"], data.GetPlayerCrystal(), data.GetPlayerMateria() });
            game.Frames(30);
            game.Tap("buildingMenu", "btnBuildingMenuCancelUpdate");
            game.Fire("PopupWindow", "OkPress");
            game.Fire("PopupWindow", "Done");
            game.Until(() => (int)Object(game, 106)["state"] == 0, 100);
            Assert.Equal(materia, data.GetPlayerMateria());
            TapMap(game, 2, 2);
            Assert.False(LwfHost.Shown("buildingMenu"));
        }

        [Fact]
        public void TappingTheMineCollectsItsMateria()
        {
            Game game = Game.AtHome();
            Data data = AnimalMain.Instance.UserData;
            long materia = data.GetPlayerMateria();
            TapObject(game, 4);
            game.Until(() => data.GetPlayerMateria() != materia, 100);
            // The mine is full (stored since long ago): capacity 500 (master_field_resource_level 11).
            Assert.Equal(materia + 500, data.GetPlayerMateria());
            Assert.Equal(materia + 500, (long)game.Host.Server.State.Player["player"]["materia"]);
            Assert.Equal(0, (int)Object(game, 4)["materia"]);
            Assert.False(LwfHost.Shown("buildingMenu"));
        }

        [Fact]
        public void BarrackMenuTrainsAFighterAndTheServerKeepsTheQueue()
        {
            Game game = Game.AtHome();
            Data data = AnimalMain.Instance.UserData;
            long materia = data.GetPlayerMateria();
            TapObject(game, 5);
            game.Tap("buildingMenu", "btnBuildingMenuSoldierMake");
            game.Until(() => LwfHost.Buttons("barrackMenu").Any(b => b.EndsWith(".selectBtnSwipe")), 300);
            MakeFirstTile(game);
            // Fighter: 25 materia (master_field_soldier_construction_level 500001).
            Assert.Equal(materia - 25, data.GetPlayerMateria());
            game.Tap("windowBase", "btnCloseWindowBase");
            JsonData player = game.Host.Server.State.Player["player"];
            game.Until(() => (long)player["materia"] == materia - 25 && player["produce_queue"].Count > 0, 100);
            JsonData queue = player["produce_queue"][0];
            Assert.Equal(5, (long)queue["barrack_id"]);
            Assert.Equal(500000, (long)queue["soldier"][0]["master_field_object_id"]);
            Assert.Equal(1, (int)queue["soldier"][0]["quantity"]);
            TapMap(game, 2, 2);
            Assert.False(LwfHost.Shown("buildingMenu"));
        }

        // The box on the map (server data: layout 26, its queue entry 26 holding prize 26, rune 2, then prize 1, rune 1;
        // one orb draw again, used up by any draw again).
        [Fact]
        public void TappingTheTreasureBoxOpensItAndTakingTheRuneAddsIt()
        {
            const string Orb = "_root.target.result.btnLotteryOrb.btn";
            Game game = Game.AtHome();
            Data data = AnimalMain.Instance.UserData;
            JsonData server = game.Host.Server.State.Player["player"];
            int newRunes = data.GetNumberOfNewRune();
            TapObject(game, 26);
            OpenTreasureBox(game);
            game.Until(() => (int)server["treasure_queue"][0]["status"] == 1, 100);
            Assert.Null(Object(game, 26));
            Assert.Contains(Orb, LwfHost.Buttons("treasureLottery"));
            // A draw again for crystals: one prize opened prices it at level 1, 10 crystals (master_field_object_level_upgrade 162001).
            long crystal = data.GetPlayerCrystal();
            game.Tap("treasureLottery", "btnLotteryCrystal");
            game.Fire("PopupWindow", "OkPress");
            game.Fire("PopupWindow", "Done");
            game.Until(() => LwfHost.Names().Contains("crystalConsumptionDialog") && !ViewEngine.GetInstance().IsInteractionBlocked, 300);
            game.Fire("crystalConsumptionDialog", "onButtonYes");
            game.Until(() => (long)server["crystal"] == crystal - 10, 300);
            Assert.Equal(crystal - 10, data.GetPlayerCrystal());
            game.Press("treasureLottery", "_root.target.treasureBox.btn");
            game.Fire("treasureLottery", "ON_OPEN_TREASUREBOX");
            game.Until(() => LwfHost.Buttons("treasureLottery").Contains("_root.target.result.btnGetTreasure.btn"), 300);
            Assert.DoesNotContain(Orb, LwfHost.Buttons("treasureLottery"));
            game.Tap("treasureLottery", "btnGetTreasure");
            game.Tap("tutorial.GamePlay_Tips_2", "btnOKTutorial");
            game.Until(() => !LwfHost.Names().Contains("treasureLottery"), 300);
            Assert.Equal(0, data.GetRemainTreasureBox());
            Assert.Equal(newRunes + 1, data.GetNumberOfNewRune());
            game.Until(() => server["treasure_queue"].Count == 0, 100);
            JsonData rune = server["rune"][server["rune"].Count - 1];
            Assert.Equal(1, (int)rune["master_rune_id"]);
            game.Until(() => data.GetRuneData().Last().getRune().player_rune_id == (ulong)(long)rune["player_rune_id"], 100);
            Game.AtHome();
        }

        // The lottery screen after a box tap: the box shows, is tapped and opens onto the result.
        static void OpenTreasureBox(Game game)
        {
            game.Fire("treasureLottery", "ON_SHOW_TREASUREBOX");
            game.Press("treasureLottery", "_root.target.treasureBox.btn");
            game.Fire("treasureLottery", "ON_OPEN_TREASUREBOX");
            game.Until(() => LwfHost.Buttons("treasureLottery").Contains("_root.target.result.btnGetTreasure.btn"), 300);
        }

        const string Barrack = "_root.target.barrackMenu.";

        /// <summary>A touch on the first soldier tile's make button, once the window takes touches.</summary>
        internal static void MakeFirstTile(Game game)
        {
            game.Until(() => !ViewEngine.GetInstance().IsInteractionBlocked, 300);
            game.Touch("barrackMenu", Barrack + "selectScrollMaskSet.targetUnit.unit0.btnMake.btn");
        }

        static JsonData Object(Game game, long layoutId)
        {
            foreach (JsonData o in Objects(game))
            {
                if ((long)o["field_layout_id"] == layoutId)
                {
                    return o;
                }
            }
            return null;
        }

        // A touch on the middle of a village object, at the screen point the map camera shows it.
        internal static void TapObject(Game game, long layoutId)
        {
            JsonData o = Object(game, layoutId);
            float half = MasterFieldObject.GetSizeById((uint)(long)o["master_field_object_id"]) / 2f;
            TapMap(game, (int)o["x"] + 1 - half, (int)o["y"] + 1 - half);
        }

        internal static void TapMap(Game game, float x, float y)
        {
            game.Until(() => !ViewEngine.GetInstance().IsInteractionBlocked, 300);
            // A typed line comes later than the frame the windows let go: the map takes the tap a frame after.
            game.Frames(2);
            Vector3 p = MapCamera.Instance.camera.WorldToScreenPoint(GridPosition.GridCordinateToPosition(x, y));
            game.Touch(p.x, p.y);
            game.Frames(10);
        }

        static JsonData Objects(Game game)
        {
            return game.Host.Server.State.Player["map"]["objects"];
        }

        // Shop, Army, the second card (training centre), its detail's BUY, then OK on the floating confirmation.
        static void BuildTrainingCentre(Game game)
        {
            int objects = Objects(game).Count;
            OpenShowcase(game, "Army");
            Buy(game, 1);
            game.Fire("fieldOkCancel", "OkPress");
            game.Until(() => Objects(game).Count == objects + 1, 300);
            game.Frames(30);
        }

        // HUD shop button, then a category button of the shop's main screen, as its timeline plays.
        static void OpenShowcase(Game game, string category)
        {
            game.Tap("ui", "btnShopUIMain");
            game.Fire("shop", "ON_SHOW_SHOPMAIN");
            game.Fire("shop", "ON_SHOWbtn" + category);
            game.Press("shop", "_root.windowShop.btn" + category + ".btn");
            game.Fire("shop", "ON_HIDEbtn" + category);
            game.Fire("shop", "COMPLETE_SHOPMAIN");
        }

        // A touch on the info button of a card of the showcase strip (four fit on the screen: the strip is swiped left
        // for the others) opens its detail; BUY there.
        static void Buy(Game game, int card)
        {
            game.Until(() => LwfHost.Buttons("shop").Contains("_root.windowTarget.mc_windowShowcase.btnMc.btn"), 300);
            game.Frames(30);
            if (card > 3)
            {
                game.Line("drag 1000 350 100 350");
                game.Frames(30);
            }
            game.Touch("shop", "_root.windowTarget.mc_windowShowcase.target.mc_btnShowcase" + card + ".btnInfo.btnMc.btn");
            game.Fire("shop", "ON_SHOW_DETAILWINDOW");
            game.Tap("shop", "btnBuyDetailView");
        }
    }

    // The rules of building and finishing now, on the server stand-in's player.
    [Collection("Rules")]
    public class BuildingRules : EditedMasters
    {
        // Finishing now costs the time left in crystals (TimeToCrystal rows 60 s -> 1, 3600 s -> 20); an
        // expired timer costs nothing, is not offered and charges nothing.
        [Fact]
        public void PriceIsTheTimeLeftInCrystalsAndAnExpiredTimerIsNotOffered()
        {
            Data data = GameFixture.NewField(j => {
                j["player"]["crystal"] = 10;
                GameFixture.Object(j, 2)["state"] = 2;
                GameFixture.Object(j, 2)["end_time"] = GameFixture.Now + 1830;
                GameFixture.Object(j, 3)["state"] = 2;
                GameFixture.Object(j, 3)["end_time"] = GameFixture.Now;
            });
            ServerTime.Instance.Hold = false;
            ServerTime.Instance.SetTime(GameFixture.Now);
            ServerTime.Instance.Hold = true;
            uint shortage, required;
            // (1830 - 60) / (3540 / 19) + 1 = 10.5, rounded away from zero.
            Assert.False(data.CanFinishNow(At(data, 2), out shortage, out required));
            Assert.Equal(new uint[] { 11, 1, 11 }, new uint[] { required, shortage, data.GetFinishNowCrystalAmount(At(data, 2).id) });
            Assert.Equal(0u, data.GetFinishNowCrystalAmount(At(data, 3).id));
            Assert.Throws<System.InvalidOperationException>(() => data.CanFinishNow(At(data, 3), out shortage));
            data.FinishNow(At(data, 3));
            Assert.Equal(10, data.GetPlayerCrystal());
        }

        // With the only alchemist busy, buildings, defences, fences, resources and nature need one; the
        // alchemist house itself and decorations do not (palace level 2, so each is under its cap).
        [Fact]
        public void ConstructionNeedsAFreeAlchemistExceptForTheHouseAndDecorations()
        {
            Data data = GameFixture.NewField(j => {
                GameFixture.Object(j, 1)["field_object_level"] = 2;
                GameFixture.Object(j, 3)["state"] = 2;
                GameFixture.Object(j, 3)["end_time"] = GameFixture.Now + 600;
                GameFixture.Object(j, 6)["target_field_layout_id"] = 3;
            });
            uint shortage;
            MasterFieldObjectLevelUpgrade.Type type;
            Assert.Equal(new[] { Data.Error.NoAlchemistAvailable, Data.Error.NoAlchemistAvailable, Data.Error.NoError, Data.Error.NoError },
                new uint[] { 106000, 304000, 109000, 900000 }.Select(id => data.CanConstructBuilding(id, out shortage, out type)).ToArray());
        }

        static Map.MapObject At(Data data, ulong layoutId)
        {
            return Enumerable.Range(0, 64).Select(i => data.FindById(i)).First(o => o != null && o.field_layout_id == layoutId);
        }

        public override void Dispose()
        {
            ServerTime.Instance.Hold = false;
            base.Dispose();
        }
    }

    // The price of a draw again, on a box with two prizes opened (levels 2 of 162000 and 910000: 20 crystals,
    // 200 orbs) and no orb draws left.
    [Collection("Rules")]
    public class TreasureRules : EditedMasters
    {
        public TreasureRules() : base("master_field_object_level", 162002, "master_field_object_id", 162000, "master_field_object_level", 162002, "field_object_level", 2,
            "master_field_object_level", 910002, "master_field_object_id", 910000, "master_field_object_level", 910002, "field_object_level", 2,
            "master_field_object_level_upgrade", 162002, "master_field_object_level_id", 162002, "master_field_object_level_upgrade", 162002, "resource_type", 2,
            "master_field_object_level_upgrade", 162002, "resource_quantity", 20,
            "master_field_object_level_upgrade", 910002, "master_field_object_level_id", 910002, "master_field_object_level_upgrade", 910002, "resource_type", 0,
            "master_field_object_level_upgrade", 910002, "resource_quantity", 200)
        {
        }

        // The price level is the opened count; a draw the crystals cannot pay, an orb draw with none left and a price in
        // another currency (910002 charges materia) are refused before the box leaves the queue or anything is charged.
        [Fact]
        public void RetryIsPricedByTheOpenedCountAndRefusedUntouched()
        {
            Data data = GameFixture.NewData(j => {
                j["player"]["crystal"] = 5;
                j["player"]["treasure_queue"] = JsonMapper.ToObject("[{\"id\":1,\"box_rarity\":0,\"available_orb_relottery_count\":0,"
                    + "\"contain_prize_ids\":\"1,26\",\"opened_prize_ids\":\"1,26\",\"status\":1,\"stock_prize_id\":26}]");
            });
            int shortage;
            Assert.Equal(20, data.GetTreasureLotteryCostByCrystal(out shortage));
            Assert.Equal(15, shortage);
            Assert.Throws<System.InvalidOperationException>(() => data.RetryTreasureLotteryWithCrystal((t, r) => { }));
            Assert.Throws<System.InvalidOperationException>(() => data.RetryTreasureLotteryWithOrb((t, r) => { }));
            Assert.Throws<System.InvalidOperationException>(() => data.GetTreasureLotteryCostByOrb(out shortage));
            Assert.Equal(new long[] { 1, 5, 500 }, new long[] { data.GetRemainTreasureBox(), data.GetPlayerCrystal(), data.GetPlayerOrb() });
        }
    }
}
