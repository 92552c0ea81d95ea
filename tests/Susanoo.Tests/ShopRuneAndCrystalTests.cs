/*
 * Plays the home screen's shop, rune, lord and crystal flows through taps and LWF events, then
 * checks that the client's Data and the server's player JSON agree on what was spent or gained.
 * Server state is always read under the server state's lock, either one field at a time or by
 * searching a JSON list. Before touching a window or button, the helpers wait for it to load and
 * for interaction blocking to end, so the input reaches the finished screen.
 * ShopRuneAndCrystalTests and TrainingCentreAndLordTests share TouchCard, TapObject, CloseTip and
 * MapObject, and each test ends by closing its windows so the next one starts at home.
 * LordAndRuneRules calls Data's rules directly on fields built from edited JSON, with each price
 * traced through the masters.
 */
using System.Linq;
using Jalsato.Service.Susanoo;
using Jalsato.Ville.LitJson;
using LWF.Host;
using Xunit;

namespace Susanoo.Tests
{
    // Home screen refresh, runes, shop, crystals, driven from the home screen's HUD.
    [Collection("Play 10")]
    public class ShopRuneAndCrystalTests
    {
        /// <summary>
        /// The client's copy of the player's data in the running game; most asserts compare it with
        /// the server's JSON.
        /// </summary>
        static Jalsato.Service.Susanoo.UserData.Data Data { get { return AnimalMain.Instance.UserData; } }

        static long ServerLong(Game game, string field)
        {
            // Reads are made under the server state's lock so they never overlap its updates.
            lock (game.Host.Server.State.Lock)
            {
                // The field is parsed from the JSON value's text; a value that is not a whole
                // number makes long.Parse throw.
                return long.Parse(game.Host.Server.State.Player["player"][field].ToString());
            }
        }

        /// <summary>A popup's OK or cancel: the press, then the end of its closing animation (which runs the callback).</summary>
        static void Answer(Game game, string press)
        {
            // Waits up to 100 frames for the popup to load and for input to be unblocked, then
            // fires the press and the Done event of its closing.
            game.Until(() => LwfHost.Names().Contains("PopupWindow") && !ViewEngine.GetInstance().IsInteractionBlocked, 100);
            game.Fire("PopupWindow", press);
            game.Fire("PopupWindow", "Done");
        }

        static bool ServerHasLord(Game game, long id)
        {
            lock (game.Host.Server.State.Lock)
            {
                var lords = game.Host.Server.State.Player["player"]["lord"];
                // Scans the player's lords for the given master object id and returns false when
                // none matches.
                for (int i = 0; i < lords.Count; i++)
                {
                    if (long.Parse(lords[i]["master_field_object_id"].ToString()) == id) return true;
                }
                return false;
            }
        }

        static void BackHome(Game game)
        {
            // Home is taken to mean the ui movie is loaded while neither the shop nor a windowBase
            // window is, within 600 frames.
            game.Until(() => LwfHost.Names().Contains("ui") && !LwfHost.Names().Contains("shop") && !LwfHost.Names().Contains("windowBase"), 600);
        }

        /// <summary>A touch on a part of a showcase card (btnInfo, btnBuy), once the strip has slid in.</summary>
        internal static void TouchCard(Game game, int card, string part)
        {
            // The showcase strip's own button appearing means the strip is loaded, and the 30
            // frames give it time to slide in; card 1 with btnInfo, for example, touches
            // ...mc_btnShowcase1.btnInfo.btnMc.btn.
            game.Until(() => LwfHost.Buttons("shop").Contains("_root.windowTarget.mc_windowShowcase.btnMc.btn"), 300);
            game.Frames(30);
            game.Touch("shop", "_root.windowTarget.mc_windowShowcase.target.mc_btnShowcase" + card + "." + part + ".btnMc.btn");
        }

        /// <summary>YES in the crystal dialog, once the shop's input block has passed.</summary>
        static void ConfirmCrystals(Game game)
        {
            game.Until(() => LwfHost.Names().Contains("crystalConsumptionDialog"), 100);
            // The dialog must be loaded and the shop's input block over, or the YES event would be
            // fired into a blocked screen.
            game.Until(() => !ViewEngine.GetInstance().IsInteractionBlocked, 60);
            game.Fire("crystalConsumptionDialog", "onButtonYes");
        }

        [Fact]
        public void ShieldIsBoughtWithCrystalsAfterTheConfirmation()
        {
            Game game = Game.AtHome();
            long crystal = Data.GetPlayerCrystal();
            long expire = ServerLong(game, "shield_expire_time");
            game.Tap("ui", "btnPlusUIShield");
            TouchCard(game, 0, "btnInfo");
            game.Fire("shop", "ON_SHOW_DETAILWINDOW");
            game.Tap("shop", "btnBuyDetailView");
            ConfirmCrystals(game);
            // Waits until the server's shield expiry moves forward, which is the server-side sign
            // that the purchase went through.
            game.Until(() => ServerLong(game, "shield_expire_time") > expire, 300);
            // The shield on card 0 costs 10 crystals, taken on both the client and the server.
            Assert.Equal(crystal - 10, Data.GetPlayerCrystal());
            Assert.Equal(crystal - 10, ServerLong(game, "crystal"));
            Assert.True(Data.IsShielded());
            // The purchase is kept for the next start's cool-down: sold again a day on (master_field_object_level_unlock 29).
            lock (game.Host.Server.State.Lock)
            {
                var bought = game.Host.Server.State.Player["player"]["shield"][0];
                Assert.Equal(950000, (long)bought["master_field_object_id"]);
                // unlock_time is 86400 s after now, with up to 60 s allowed for the time the test
                // has taken since the purchase.
                Assert.InRange((long)bought["unlock_time"] - GameServer.GameState.Now, 86400 - 60, 86400);
            }
            Answer(game, "OkPress");
            BackHome(game);
        }

        [Fact]
        public void LordIsBoughtFromTheShopWithOrbs()
        {
            Game game = Game.AtHome();
            long orb = Data.GetPlayerOrb();
            game.Tap("ui", "btnShopUIMain");
            // Fires the shop main's show, the lord tab's show, a press on the tab, the tab's hide
            // and the main's completion, in this order.
            game.Fire("shop", "ON_SHOW_SHOPMAIN");
            game.Fire("shop", "ON_SHOWbtnLord");
            game.Press("shop", "_root.windowShop.btnLord.btn");
            game.Fire("shop", "ON_HIDEbtnLord");
            game.Fire("shop", "COMPLETE_SHOPMAIN");
            TouchCard(game, 1, "btnInfo");
            game.Fire("shop", "ON_SHOW_DETAILWINDOW");
            game.Tap("shop", "btnBuyDetailView");
            Answer(game, "OkPress");
            // Lord 601000 appearing on the server marks the purchase; it costs 100 orbs on both
            // sides, and the shop item shows as purchased.
            game.Until(() => ServerHasLord(game, 601000), 300);
            Assert.Equal(orb - 100, Data.GetPlayerOrb());
            Assert.Equal(orb - 100, ServerLong(game, "orb"));
            Assert.Equal(Jalsato.Service.Susanoo.Ui.ShopPlayerItem.ItemState.Purchased, Data.GetShopPlayerItemState(601000));
            // The release dialog shown for the new lord is closed before the test goes home.
            game.Tap("lordReleaseDialog", "btnCloseLordReleaseDialog");
            BackHome(game);
        }

        [Fact]
        public void ShortOfCrystalsDecliningTheTopUpBuysNothing()
        {
            Game game = Game.AtHome();
            long crystal = Data.GetPlayerCrystal();
            long expire = ServerLong(game, "shield_expire_time");
            game.Tap("ui", "btnPlusUIShield");
            TouchCard(game, 1, "btnInfo");
            game.Fire("shop", "ON_SHOW_DETAILWINDOW");
            game.Tap("shop", "btnBuyDetailView");
            ConfirmCrystals(game);
            // 250 crystals asked: the dialog offers the crystal shop for the shortfall.
            Answer(game, "CancelPress");
            game.Frames(30);
            Assert.Equal(crystal, Data.GetPlayerCrystal());
            Assert.Equal(expire, ServerLong(game, "shield_expire_time"));
            // The shop is still open after the decline and is closed with its own button.
            game.Tap("shop", "btnCloseShopMain");
            BackHome(game);
        }

        [Fact]
        public void HomeScreenTakesTheServerCountsAtTheNextFullMinute()
        {
            Game game = Game.AtHome();
            lock (game.Host.Server.State.Lock)
            {
                // Sets the server's completed mission total to 3 without telling the client, which
                // must pick it up from its own refresh.
                game.Host.Server.State.Player["player"]["mission"]["mission_complete_total"] = 3;
            }
            int lord, rune, mission = 0, info, battleLog;
            var clock = System.Diagnostics.Stopwatch.StartNew();
            // The 70 s wall-clock bound covers up to 60 s until the next full minute, plus time
            // for the frames.
            while (mission != 3 && clock.Elapsed.TotalSeconds < 70)
            {
                game.Frames(30);
                // Reads the badge counts every 30 frames; only the mission count is used.
                Data.GetNewBadgeNum(out lord, out rune, out mission, out info, out battleLog);
            }
            lock (game.Host.Server.State.Lock)
            {
                // The total is set back to 0 before the assert, so a failure still leaves the
                // server as the other tests expect it.
                game.Host.Server.State.Player["player"]["mission"]["mission_complete_total"] = 0;
            }
            Assert.Equal(3, mission);
        }

        [Fact]
        public void RuneCaseIsBoughtFromTheRuneListAndRaisesTheCapacity()
        {
            Game game = Game.AtHome();
            int capacity = Data.GetRuneLimitNum(false);
            long crystal = Data.GetPlayerCrystal();
            // SHOW_WINDOW_ITEM opens the rune list from the HUD; its plus button leads to the rune
            // case showcase.
            game.Fire("ui", "SHOW_WINDOW_ITEM");
            game.Tap("runeList", "btnPlusRuneList");
            TouchCard(game, 0, "btnBuy");
            ConfirmCrystals(game);
            // rune_expand at 1 on the server marks the case bought; it adds 10 to the capacity and
            // costs 20 crystals.
            game.Until(() => ServerLong(game, "rune_expand") == 1, 300);
            Assert.Equal(capacity + 10, Data.GetRuneLimitNum(false));
            Assert.Equal(crystal - 20, ServerLong(game, "crystal"));
            Answer(game, "OkPress");
            BackHome(game);
        }

        [Fact]
        public void RuneIsStarredInTheListThenSoldFromItsDetailForOrbs()
        {
            Game game = Game.AtHome();
            long orb = Data.GetPlayerOrb();
            game.Fire("ui", "SHOW_WINDOW_ITEM");
            // The cards show runes 1, 2 and 10 in that order.
            TouchRune(game, 0, "btnMcStar");
            // The star on card 0 sets favorite on rune 1; ServerRune lowercases the value, so a
            // JSON true reads as "true".
            game.Until(() => ServerRune(game, 1, "favorite") == "true", 100);
            TouchRune(game, 1, "btnMc");
            game.Tap("runeDetail", "btnSellRuneDetail");
            Answer(game, "OkPress");
            // Selling removes rune 2 from the server, which ServerRune reports as null.
            game.Until(() => ServerRune(game, 2, "master_rune_id") == null, 100);
            // Rune 2 has 1 of its 3 uses left: a third of its price of 30 orbs (master_field_lord_rune 2).
            Assert.Equal(orb + 10, Data.GetPlayerOrb());
            Assert.Equal(Data.GetPlayerOrb(), ServerLong(game, "orb"));
            game.Until(() => LwfHost.Names().Contains("runeList"), 100);
            // Touching the star again clears rune 1's favorite, leaving the player as the other
            // tests expect.
            TouchRune(game, 0, "btnMcStar");
            game.Until(() => ServerRune(game, 1, "favorite") == "false", 100);
            game.Tap("windowBase", "btnCloseWindowBase");
            BackHome(game);
        }

        [Fact]
        public void RuneIsEquippedToTheLordFromItsSquareThenTakenOff()
        {
            Game game = Game.AtHome();
            // Object 7, which the lord tests tap too, offers the rune equip menu.
            TrainingCentreAndLordTests.TapObject(game, 7);
            game.Tap("buildingMenu", "btnBuildingMenuRuneEquip");
            TrainingCentreAndLordTests.CloseTip(game, "runeEquipMain");
            game.Until(() => LwfHost.Buttons("runeEquipRuneScroll").Count > 0, 300);
            game.Frames(30);
            // The first rune of the strip goes to the lord's first slot.
            game.Touch("runeEquipRuneScroll", Strip + "scrollMaskSet.target.unit0.btnMc.btn");
            // ServerRuneSlot above 0 means the first slot holds a player rune id.
            game.Until(() => ServerRuneSlot(game) > 0, 100);
            // The attached rune is found in the client's list by that id, so Data can be asked
            // whether it may be sold.
            var rune = Data.GetRuneData().First(r => (long)r.getPlayerRuneId() == ServerRuneSlot(game));
            int price, leftOver;
            // An equipped rune cannot be sold.
            Assert.Equal(Jalsato.Service.Susanoo.UserData.Data.Error.RuneAttached, Data.CanSellRune(new ListEx<Jalsato.Service.Susanoo.Ui.RuneData> { rune }, out price, out leftOver));
            // The strip's cancel button takes it off again.
            game.Touch("runeEquipRuneScroll", Strip + "btnCancel.btnMc.btn");
            game.Until(() => ServerRuneSlot(game) == 0, 100);
            game.Tap("runeEquipMain", "btnCloseRuneEquip");
            game.Until(() => !LwfHost.Names().Contains("runeEquipMain"), 100);
            // Tapping empty map at (2, 2) leaves the building selected by TapObject, as the lord
            // tests assert with buildingMenu hidden.
            VillageTests.TapMap(game, 2, 2);
            BackHome(game);
        }

        [Fact]
        public void FighterQueuedInTheBarrackIsCancelledAndRefunded()
        {
            Game game = Game.AtHome();
            long materia = Data.GetPlayerMateria();
            TrainingCentreAndLordTests.TapObject(game, 5);
            game.Tap("buildingMenu", "btnBuildingMenuSoldierMake");
            // The select swipe button marks the barrack menu as loaded, and the 30 frames let it
            // settle.
            game.Until(() => LwfHost.Buttons("barrackMenu").Any(b => b.EndsWith(".selectBtnSwipe")), 300);
            game.Frames(30);
            // The first tile's make button, then the queued fighter's minus in the make strip.
            VillageTests.MakeFirstTile(game);
            // The fighter costs 25 materia, taken from the client straight away.
            Assert.Equal(materia - 25, Data.GetPlayerMateria());
            game.Frames(10);
            // The queued fighter's button in the make strip takes it out of the queue again,
            // giving the 25 back.
            game.Touch("barrackMenu", "_root.target.barrackMenu.makeScrollMaskSet.target.soldier_fighter.btn.btn");
            Assert.Equal(materia, Data.GetPlayerMateria());
            game.Tap("windowBase", "btnCloseWindowBase");
            // The server catches up with the refund after the window is closed.
            game.Until(() => ServerLong(game, "materia") == materia, 100);
            lock (game.Host.Server.State.Lock)
            {
                var queue = game.Host.Server.State.Player["player"]["produce_queue"];
                // The last queue entry has no soldiers left; an empty queue also counts as none.
                Assert.Equal(0, queue.Count == 0 ? 0 : queue[queue.Count - 1]["soldier"].Count);
            }
            VillageTests.TapMap(game, 2, 2);
            BackHome(game);
        }

        const string Strip = "_root.targetRuneScroll.runeEquipRuneScroll.";

        static long ServerRuneSlot(Game game)
        {
            lock (game.Host.Server.State.Lock)
            {
                var slots = game.Host.Server.State.Player["player"]["lord"][0]["rune_attached"];
                // Returns -1 when the first lord's attached list is empty, and otherwise the id in
                // its first slot; the equip test reads 0 there as the rune taken off.
                return slots.Count == 0 ? -1 : long.Parse(slots[0].ToString());
            }
        }

        // A touch on a part (btnMc, btnMcStar) of the card in that place of the rune list.
        static void TouchRune(Game game, int card, string part)
        {
            // Waits for the list's swipe button, gives it 30 frames to settle, then touches, for
            // card 0's star, runeUnit0.btnMcStar.btn.
            game.Until(() => LwfHost.Buttons("runeList").Contains("_root.target.runeList.btnSwipe"), 300);
            game.Frames(30);
            game.Touch("runeList", "_root.target.runeList.scrollMaskSet.targetRuneUnit.runeUnit" + card + "." + part + ".btn");
        }

        // A field of the server's rune with that player_rune_id, null when it is gone.
        internal static string ServerRune(Game game, long id, string field)
        {
            lock (game.Host.Server.State.Lock)
            {
                var runes = game.Host.Server.State.Player["player"]["rune"];
                for (int i = 0; i < runes.Count; i++)
                {
                    // Values are lowercased, so booleans compare as "true" or "false"; null means
                    // no rune has that id.
                    if (long.Parse(runes[i]["player_rune_id"].ToString()) == id) return runes[i][field].ToString().ToLowerInvariant();
                }
                return null;
            }
        }

        [Fact]
        public void CrystalShopShowsTheStoreHistoryAndClosesHome()
        {
            Game game = Game.AtHome();
            game.Tap("ui", "btnPlusUIGem");
            // The crystal shop's own state machine logs StateShowcase when it is ready.
            game.Until(() => game.Logged("[StateMachine:CrystalShop] StateShowcase"), 300);
            // No age registered at the store: a buy asks for it. The age check's No takes a birth date typed into
            // its page (ten years ago: a minor, group 1), registered and read again.
            int mark = game.LogMark();
            TouchCard(game, 0, "btnBuy");
            Answer(game, "OkPress");
            // No order was placed, because the age question stops the buy before StateWaitOrder.
            Assert.False(game.LoggedSince(mark, "[StateMachine:CrystalShop] StateWaitOrder"));
            game.Tap("shop", "btnAgeVerificationShop");
            // The back key closes the age check as its close button does; asked again.
            game.Until(() => LwfHost.Shown("crystalPurchaseAgeDialog") && !ViewEngine.GetInstance().IsInteractionBlocked, 300);
            game.Line("key escape");
            game.Until(() => !LwfHost.Shown("crystalPurchaseAgeDialog"), 100);
            game.Tap("shop", "btnAgeVerificationShop");
            game.Fire("crystalPurchaseAgeDialog", "onButtonNo");
            // The birth date is 1 January of the year ten years back, typed into the date page
            // through the system.Change line.
            int year = System.DateTime.Today.Year - 10, group, y, m, d;
            game.Line("page system.Change y=" + year + " m=1 d=1");
            mark = game.LogMark();
            game.Fire("crystalPurchaseAgeDialog", "onButtonOK");
            game.Until(() => game.LoggedSince(mark, "[StateMachine:CrystalShop] StateShowcase"), 300);
            Data.GetAge(out group, out y, out m, out d);
            // GetAge gives the group and the date; group 1 and the typed year are checked.
            Assert.Equal(new[] { 1, year }, new[] { group, y });
            // The store's pack is shown; its order is refused (unpaid): the program's error, back at the showcase.
            mark = game.LogMark();
            TouchCard(game, 0, "btnBuy");
            game.Until(() => game.LoggedSince(mark, "[StateMachine:CrystalShop] StateShowcase"), 300);
            // The order ends without a submit, which is how the unpaid order is seen to end.
            Assert.True(game.LoggedSince(mark, "[StateMachine:CrystalShop] StatePurchaseEnded"));
            Assert.False(game.LoggedSince(mark, "[StateMachine:CrystalShop] StateSubmit"));
            // The shop's inquiry opens the history's inquiry form alone; its close is back at the showcase.
            game.Tap("shop", "btnInquiryShop");
            game.Until(() => game.LoggedSince(mark, "[StateMachine:CrystalHistory] StateInquiry"), 300);
            mark = game.LogMark();
            game.Fire("CommonInformation", "ClosePress");
            game.Until(() => game.LoggedSince(mark, "[StateMachine:CrystalShop] StateShowcase"), 300);
            game.Tap("shop", "btnHistoryShop");
            game.Until(() => LwfHost.Names().Contains("crystalPurchaseLog"), 300);
            // A reload, then one Info press: one inquiry (one store xuid query).
            mark = game.LogMark();
            game.Tap("crystalPurchaseLog", "btnReload");
            game.Until(() => game.LoggedSince(mark, "[StateMachine:CrystalHistory] StateWaitHistory"), 300);
            mark = game.LogMark();
            game.Tap("crystalPurchaseLog", "btnInfo");
            game.Until(() => game.LoggedSince(mark, "[StateMachine:CrystalHistory] StateInquiry"), 300);
            Assert.Equal(1, game.CountSince(mark, "[GGL] message={\"x_uid\":\"1001\",\"x_app_id\":\"PAYMENT_CUSTOM_KEY\"}"));
            game.Fire("CommonInformation", "ClosePress");
            // Waits for the inquiry to close before the history window under it is closed.
            game.Until(() => ViewEngine.GetInstance().GetCommonInformation() == null, 300);
            game.Tap("windowBase", "btnCloseWindowBase");
            game.Until(() => !LwfHost.Names().Contains("crystalPurchaseLog"), 300);
            game.Tap("shop", "btnCloseShopMain");
            BackHome(game);
        }
    }

    // Soldiers and lords after the village has grown (VillageTests: a training centre, the palace at level 2).
    [Collection("Play 25")]
    public class TrainingCentreAndLordTests
    {
        static Jalsato.Service.Susanoo.UserData.Data Data { get { return AnimalMain.Instance.UserData; } }

        [Fact]
        public void TrainingCentreLevelsUpTheFighterForMateria()
        {
            Game game = Game.AtHome();
            long materia = Data.GetPlayerMateria();
            // Layout gives the layout id of the first object with master id 106000 on the server,
            // and TapObject taps that object on the map.
            TapObject(game, Layout(game, 106000));
            game.Tap("buildingMenu", "btnBuildingMenuTraining");
            game.Until(() => LwfHost.Buttons("soldierLevelupScroll").Any(b => b.EndsWith(".btnBase")), 300);
            game.Frames(30);
            // A touch on the fighter's card (the first), then the level-up price of its detail.
            game.Touch("soldierLevelupScroll", "_root.target.soldierLevelup.targetScroll.soldierLevelupScroll.scrollMaskSet.target.unit0.btnMcPrice.btn");
            game.Tap("soldierLevelupDetail", "btnPriceSoldierLevelupDetail");
            // Being back at the scroll means the level-up has started.
            game.Until(() => LwfHost.Names().Contains("soldierLevelupScroll"), 300);
            // Level 2 costs 20 materia and takes 120 s (master_field_object_level_upgrade 500002).
            Assert.Equal(materia - 20, Data.GetPlayerMateria());
            game.Until(() => ServerLong(game, "materia") == materia - 20, 100);
            lock (game.Host.Server.State.Lock)
            {
                Assert.Equal(2, L(game.Host.Server.State.Player["player"]["unit_upgrade_info"]["next_field_object_level"]));
            }
            // The object's client state shows the upgrade under way.
            Assert.Equal(Jalsato.Service.Susanoo.UserData.Map.MapObject.State.UnitUpgrading, MapObject(Layout(game, 106000)).state);
            game.Tap("windowBase", "btnCloseWindowBase");
            VillageTests.TapMap(game, 2, 2);
            Assert.False(LwfHost.Shown("buildingMenu"));
        }

        [Fact]
        public void LordLevelsUpForOrbsAndFinishesNowWithCrystals()
        {
            Game game = Game.AtHome();
            long orb = Data.GetPlayerOrb(), crystal = Data.GetPlayerCrystal();
            TapObject(game, 7);
            game.Tap("buildingMenu", "btnBuildingMenuLordLevelUp");
            CloseTip(game, "lordLevelUp");
            game.Tap("lordLevelUp", "btnPriceLordLevelUp");
            // Level 2 costs 200 orbs and takes 120 s (master_field_object_level_upgrade 600002).
            game.Until(() => LwfHost.Buttons("lordLevelUp").Any(b => b.Contains(".btnMakeLordLevelUp.")), 100);
            Assert.Equal(orb - 200, Data.GetPlayerOrb());
            // The make button finishes the timer at once for crystals, through the consumption
            // dialog.
            game.Tap("lordLevelUp", "btnMakeLordLevelUp");
            game.Until(() => LwfHost.Names().Contains("crystalConsumptionDialog") && !ViewEngine.GetInstance().IsInteractionBlocked, 100);
            game.Fire("crystalConsumptionDialog", "onButtonYes");
            game.Until(() => ServerLord(game, 600000, "field_object_level") == 2, 100);
            // About 120 s left: TimeToCrystal gives 1 (rows 60 s -> 1, 3600 s -> 20).
            Assert.Equal(crystal - 1, Data.GetPlayerCrystal());
            Assert.Equal(orb - 200, ServerLong(game, "orb"));
            Assert.Equal(crystal - 1, ServerLong(game, "crystal"));
            // Finished at once, object 7 is idle again on the client.
            Assert.Equal(Jalsato.Service.Susanoo.UserData.Map.MapObject.State.Idle, MapObject(7).state);
            game.Tap("windowBase", "btnCloseWindowBase");
            // Its skills show tier 2 as new (master_field_lord_level 600002); the server keeps it read.
            game.Tap("buildingMenu", "btnBuildingMenuLordSkill");
            CloseTip(game, "skillEdit");
            // Opening the skills marks tier 2 as read, and the server's opened_skill_tier becomes
            // 2.
            game.Until(() => ServerLord(game, 600000, "opened_skill_tier") == 2, 100);
            game.Tap("windowBase", "btnCloseWindowBase");
            VillageTests.TapMap(game, 2, 2);
            Assert.False(LwfHost.Shown("buildingMenu"));
        }

        [Fact]
        public void LordSkillIsAcquiredWithAPointThenResetForCrystals()
        {
            Game game = Game.AtHome();
            long crystal = Data.GetPlayerCrystal();
            TapObject(game, 7);
            game.Tap("buildingMenu", "btnBuildingMenuLordSkill");
            CloseTip(game, "skillEdit");
            game.Until(() => LwfHost.Buttons("skillEdit").Any(b => b.EndsWith(".btnBase")), 300);
            game.Frames(30);
            // The first effect of tier 1 (master_field_lord_skill_effect 1) costs 1 of the lord's points.
            game.Touch("skillEdit", "_root.target.skillEdit.scrollMaskSet.target.unit0.target1.btn0.btnMc.btn");
            // The server's skill_enhanced list as JSON text is [1] after taking effect 1 and []
            // after the reset.
            game.Until(() => ServerSkills(game) == "[1]", 100);
            // Resetting 1 used point costs SkillPointToCrystal(1) = 1 crystal (master_exchange 1413).
            game.Tap("skillEdit", "btnResetSkillEdit");
            game.Until(() => LwfHost.Names().Contains("crystalConsumptionDialog") && !ViewEngine.GetInstance().IsInteractionBlocked, 100);
            game.Fire("crystalConsumptionDialog", "onButtonYes");
            game.Until(() => ServerSkills(game) == "[]", 100);
            Assert.Equal(crystal - 1, Data.GetPlayerCrystal());
            Assert.Equal(crystal - 1, ServerLong(game, "crystal"));
            game.Tap("windowBase", "btnCloseWindowBase");
            VillageTests.TapMap(game, 2, 2);
            Assert.False(LwfHost.Shown("buildingMenu"));
        }

        static string ServerSkills(Game game)
        {
            lock (game.Host.Server.State.Lock)
            {
                return game.Host.Server.State.Player["player"]["lord"][0]["skill_enhanced"].ToJson();
            }
        }

        [Fact]
        public void SecondLordSquareFromTheShopTakesTheSecondLordFromTheSelectList()
        {
            Game game = Game.AtHome();
            // The object count before the buy; the new square is read at that index, so it must be
            // appended at the end.
            int objects = ServerObjects(game);
            // Shop, Army, the third card (lord square, 100 materia).
            BuyArmyCard(game, 2);
            game.Until(() => ServerObjects(game) == objects + 1, 300);
            game.Frames(30);
            long square = 0;
            lock (game.Host.Server.State.Lock)
            {
                JsonData all = game.Host.Server.State.Player["map"]["objects"];
                square = L(all[objects]["field_layout_id"]);
            }
            // The square takes a minute: finished now with crystals.
            TapObject(game, square);
            // The menu's gem button finishes the one-minute build for crystals.
            game.Tap("buildingMenu", "btnBuildingMenuUseGem");
            game.Until(() => LwfHost.Shown("crystalConsumptionDialog") && !ViewEngine.GetInstance().IsInteractionBlocked, 300);
            game.Fire("crystalConsumptionDialog", "onButtonYes");
            // Idle on the client means the square is built.
            game.Until(() => MapObject(square).state == Jalsato.Service.Susanoo.UserData.Map.MapObject.State.Idle, 300);
            VillageTests.TapMap(game, 2, 2);
            // An empty square with a free lord offers the change of lord.
            TapObject(game, square);
            game.Tap("buildingMenu", "btnBuildingMenuLordChange");
            game.Until(() => LwfHost.Buttons("lordSelectScroll").Any(b => b.EndsWith(".btnBase")), 300);
            game.Frames(30);
            // The second card: Sage (lord_lemlus).
            game.Touch("lordSelectScroll", "_root.target.lordSelectScroll.scrollMaskSet.target.unit1.btnMc.btn");
            game.Until(() => ServerSquareLord(game, square) == 601000, 100);
            Assert.Equal(601000u, MapObject(square).lord_master_field_object_id);
            // The square's Info: Sage's detail (master_field_military 601000), closed.
            VillageTests.TapMap(game, 2, 2);
            TapObject(game, square);
            game.Tap("buildingMenu", "btnBuildingMenuInfo");
            // The detail is identified as Sage's by its txtExp text.
            game.Until(() => LwfHost.Texts("lordDetail").Any(t => t.name == "txtExp" && t.text == "Sage description"), 300);
            game.Tap("windowBase", "btnCloseWindowBase");
            game.Until(() => !LwfHost.Names().Contains("lordDetail"), 300);
            VillageTests.TapMap(game, 2, 2);
            Assert.False(LwfHost.Shown("buildingMenu"));
            // In a stage battle Sage (the second lord card) is put and his charged skill shows his own cut-in.
            BattleAndVisitTests.EnterFirstStage(game);
            BattleAndVisitTests.StartBattle(game);
            BattleAndVisitTests.SelectUnit(game, 1);
            game.Touch(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2);
            game.Until(() => BattleAndVisitTests.MovieShown("battleCharaSelector", "btnSkill"), 600);
            BattleAndVisitTests.SelectUnit(game, 1);
            game.Until(() => LwfHost.Shown("battleCutIn.lord_lemlus"), 300);
            game.Fire("battleCutIn.lord", "EndCutIn");
            // Surrendering ends the battle; the mark limits the wait to the Battle state machine's
            // StateDone after this point, with the game back home.
            int mark = game.LogMark();
            game.Tap("battleAfter", "btnSurrenderBattle");
            game.Fire("PopupWindow", "OkPress");
            game.Fire("PopupWindow", "Done");
            BattleAndVisitTests.Until(game, () => LwfHost.Shown("battleResultMain"), 900);
            game.Tap("battleResultMain", "btnBackHomeBattleResult");
            BattleAndVisitTests.Until(game, () => game.LoggedSince(mark, "[StateMachine:Battle] StateDone") && BattleAndVisitTests.AtHome(), 900);
        }

        [Fact]
        public void BlacksmithFromTheShopRepairsAWornRuneCancelledThenFinishedNow()
        {
            Game game = Game.AtHome();
            int objects = ServerObjects(game);
            // Shop, Army, the fourth card (blacksmith, 100 materia), its BUY, then OK where it floats.
            BuyArmyCard(game, 3);
            game.Until(() => ServerObjects(game) == objects + 1, 300);
            game.Frames(30);
            long blacksmith;
            lock (game.Host.Server.State.Lock)
            {
                // The blacksmith is read at the old object count's index, as the square was in the
                // test before.
                blacksmith = L(game.Host.Server.State.Player["map"]["objects"][objects]["field_layout_id"]);
            }
            long orb = Data.GetPlayerOrb(), crystal = Data.GetPlayerCrystal();
            TapObject(game, blacksmith);
            game.Tap("buildingMenu", "btnBuildingMenuRuneRepair");
            game.Until(() => LwfHost.Buttons("runeRepair").Any(b => b.EndsWith(".btnBase")), 300);
            game.Frames(30);
            // Rune 10, the second card, has 1 of its 3 uses left: 2 * 10 / 3 = 6 orbs and 40 s (master_field_lord_rune 1).
            string card = "_root.target.runeRepair.scrollMaskSet.target.unit1.btnMc.btn";
            game.Touch("runeRepair", card);
            // Touching the card starts the repair, and the 6 orbs leave the client straight away.
            game.Until(() => Data.GetPlayerOrb() == orb - 6, 100);
            // The repair's cancel gives back RuneRepairCancelToRefund(6) = 6 * 1 / 2 = 3 orbs (master_exchange 19).
            game.Tap("runeRepair", "btnCancelRuneRepair");
            Answer(game, "OkPress");
            // After the cancel's refund the net cost is 6 - 3 = 3 orbs.
            game.Until(() => Data.GetPlayerOrb() == orb - 3, 100);
            game.Touch("runeRepair", card);
            // A second repair takes 6 more, for 3 + 6 = 9 orbs net.
            game.Until(() => Data.GetPlayerOrb() == orb - 9, 100);
            // Finishing now: TimeToCrystal(40) = 1.
            game.Tap("runeRepair", "btnDoneRuneRepair");
            game.Until(() => LwfHost.Names().Contains("crystalConsumptionDialog") && !ViewEngine.GetInstance().IsInteractionBlocked, 100);
            game.Fire("crystalConsumptionDialog", "onButtonYes");
            game.Until(() => Data.GetPlayerCrystal() == crystal - 1, 100);
            // The server agrees: 1 crystal and 9 orbs spent.
            game.Until(() => ServerLong(game, "crystal") == crystal - 1 && ServerLong(game, "orb") == orb - 9, 100);
            // Rune 10 has all 3 uses back on both the client and the server.
            Assert.Equal(3, Data.GetRuneData().First(r => r.getRune().player_rune_id == 10).getRune().quantity);
            game.Until(() => ShopRuneAndCrystalTests.ServerRune(game, 10, "quantity") == "3", 100);
            game.Tap("windowBase", "btnCloseWindowBase");
            VillageTests.TapMap(game, 2, 2);
            Assert.False(LwfHost.Shown("buildingMenu"));
        }

        // Shop, Army, that card, its BUY, then OK where it floats.
        static void BuyArmyCard(Game game, int card)
        {
            // The Army tab version of the shop steps from the lord purchase; the last OK goes to
            // fieldOkCancel, not to a PopupWindow.
            game.Tap("ui", "btnShopUIMain");
            game.Fire("shop", "ON_SHOW_SHOPMAIN");
            game.Fire("shop", "ON_SHOWbtnArmy");
            game.Press("shop", "_root.windowShop.btnArmy.btn");
            game.Fire("shop", "ON_HIDEbtnArmy");
            game.Fire("shop", "COMPLETE_SHOPMAIN");
            ShopRuneAndCrystalTests.TouchCard(game, card, "btnInfo");
            game.Fire("shop", "ON_SHOW_DETAILWINDOW");
            game.Tap("shop", "btnBuyDetailView");
            game.Fire("fieldOkCancel", "OkPress");
        }

        // A popup's OK or cancel: the press, then the end of its closing animation.
        static void Answer(Game game, string press)
        {
            game.Until(() => LwfHost.Names().Contains("PopupWindow") && !ViewEngine.GetInstance().IsInteractionBlocked, 100);
            game.Fire("PopupWindow", press);
            game.Fire("PopupWindow", "Done");
        }

        static int ServerObjects(Game game)
        {
            lock (game.Host.Server.State.Lock)
            {
                return game.Host.Server.State.Player["map"]["objects"].Count;
            }
        }

        static long ServerSquareLord(Game game, long layoutId)
        {
            lock (game.Host.Server.State.Lock)
            {
                JsonData all = game.Host.Server.State.Player["map"]["objects"];
                for (int i = 0; i < all.Count; i++)
                {
                    // Returns -1 when no object has that layout id.
                    if (L(all[i]["field_layout_id"]) == layoutId) return L(all[i]["lord_master_field_object_id"]);
                }
                return -1;
            }
        }

        // A first visit shows a tip before the window: its OK, then the window.
        internal static void CloseTip(Game game, string window)
        {
            // At most three rounds, each waiting for the window or a shown tutorial movie and
            // answering a tip with its OK; once the window is loaded, the loop ends.
            for (int i = 0; i < 3 && !LwfHost.Names().Contains(window); i++)
            {
                game.Until(() => LwfHost.Names().Any(n => n == window || n.StartsWith("tutorial.") && LwfHost.Shown(n)), 300);
                string tip = LwfHost.Names().FirstOrDefault(n => n.StartsWith("tutorial.") && LwfHost.Shown(n));
                if (tip != null && !LwfHost.Names().Contains(window))
                {
                    game.Tap(tip, "btnOKTutorial");
                    game.Frames(30);
                }
            }
            game.Until(() => LwfHost.Names().Contains(window), 300);
        }

        static long ServerLord(Game game, long id, string field)
        {
            lock (game.Host.Server.State.Lock)
            {
                JsonData lords = game.Host.Server.State.Player["player"]["lord"];
                for (int i = 0; i < lords.Count; i++)
                {
                    // Returns -1 when the player has no lord with that master id.
                    if (L(lords[i]["master_field_object_id"]) == id) return L(lords[i][field]);
                }
                return -1;
            }
        }

        static long L(JsonData j)
        {
            return long.Parse(j.ToString());
        }

        static long ServerLong(Game game, string field)
        {
            lock (game.Host.Server.State.Lock)
            {
                return L(game.Host.Server.State.Player["player"][field]);
            }
        }

        // The field_layout_id of the first object of that kind on the server.
        static long Layout(Game game, long masterId)
        {
            // Returns 0 when no object has that master id.
            JsonData objects = game.Host.Server.State.Player["map"]["objects"];
            for (int i = 0; i < objects.Count; i++)
            {
                if (L(objects[i]["master_field_object_id"]) == masterId) return L(objects[i]["field_layout_id"]);
            }
            return 0;
        }

        internal static Jalsato.Service.Susanoo.UserData.Map.MapObject MapObject(long layoutId)
        {
            // Looks through ids 0 to 255 with FindById and returns the first object on that
            // layout; First throws when none is found.
            return Enumerable.Range(0, 256).Select(i => Data.FindById(i)).First(o => o != null && (long)o.field_layout_id == layoutId);
        }

        internal static void TapObject(Game game, long layoutId)
        {
            var o = MapObject(layoutId);
            // Taps at the object's position plus 1, less half its size: a size-3 object at (10,
            // 10) is tapped at (9.5, 9.5).
            float half = MasterFieldObject.GetSizeById(o.master_field_object_id) / 2f;
            VillageTests.TapMap(game, o.x + 1 - half, o.y + 1 - half);
        }
    }

    // The rules of lord skills, lord orb prices and rune cases in Data, on the server stand-in's
    // player (layout 7: the lord square of lord 600000; skill effects 1, 10 cost 1 and 11 costs 2 in tier 1;
    // SkillPointToCrystal 1 -> 1, 10 -> 10).
    [Collection("Rules")]
    public class LordAndRuneRules : EditedMasters
    {
        /// <summary>
        /// Each test's edits to the player JSON are passed to GameFixture.NewField, which returns
        /// the Data under test.
        /// </summary>
        static Jalsato.Service.Susanoo.UserData.Data Field(System.Action<JsonData> edit)
        {
            return GameFixture.NewField(edit);
        }

        static Jalsato.Service.Susanoo.UserData.Map.MapObject Square(Jalsato.Service.Susanoo.UserData.Data data)
        {
            // Layout 7 is the lord square used by every rule here.
            return Enumerable.Range(0, 256).Select(i => data.FindById(i)).First(o => o != null && o.field_layout_id == 7);
        }

        static int FreePoints(Jalsato.Service.Susanoo.UserData.Data data)
        {
            Jalsato.Service.Susanoo.Ui.SkillData skill;
            // NumNowSkillPoint of the skill edit data is the number of free points.
            data.GetLordSkillEdit(Square(data), out skill);
            return skill.NumNowSkillPoint;
        }

        // Level 2 has 2 points: free is 2 less the costs taken; a skill dearer than what is free gives the
        // player's text and is not taken; more used than the level has throws.
        [Fact]
        public void FreePointsAreTheLevelsLessTheCostsTakenAndOveruseThrows()
        {
            // Level 2 with effect 1 (cost 1) taken leaves 2 - 1 = 1 free point.
            var data = Field(j => { j["player"]["lord"][0]["field_object_level"] = 2; j["player"]["lord"][0]["skill_enhanced"].Add(1); });
            Assert.Equal(1, FreePoints(data));
            string error;
            // Effect 11 costs 2, more than the 1 free, so it is refused with the player's text and
            // the free count stays 1.
            data.AddSkillEffect(Square(data), 11, out error);
            Assert.Equal("Not enough skill points", error);
            Assert.Equal(1, FreePoints(data));
            // Effect 10 costs 1, so it is taken with no error, leaving 0.
            data.AddSkillEffect(Square(data), 10, out error);
            Assert.Null(error);
            Assert.Equal(0, FreePoints(data));
            // Effect 11's cost of 2 is more than the unedited lord's level gives, so reading the
            // free points throws.
            var over = Field(j => { j["player"]["lord"][0]["skill_enhanced"].Add(11); });
            Assert.Throws<System.InvalidOperationException>(() => FreePoints(over));
        }

        // The reset costs SkillPointToCrystal(used); short of crystals it is refused and throws untouched.
        [Fact]
        public void ResetCostsTheUsedPointsInCrystalsAndThrowsWhenShort()
        {
            uint shortage, required;
            long price = Jalsato.Service.Susanoo.UserData.Converter.SkillPointToCrystal(2);
            // With no crystals at all, both the price and the shortage are SkillPointToCrystal(2),
            // for the 2 points effect 11 used.
            var poor = Field(j => { j["player"]["crystal"] = 0; j["player"]["lord"][0]["field_object_level"] = 2; j["player"]["lord"][0]["skill_enhanced"].Add(11); });
            Assert.Equal(Jalsato.Service.Susanoo.UserData.Data.Error.NotEnoughCrystal, poor.CanResetLordSkills(Square(poor), out shortage, out required));
            Assert.Equal(new long[] { price, price }, new long[] { required, shortage });
            // The refused reset leaves the skill taken, so there are still 0 free points.
            Assert.Throws<System.InvalidOperationException>(() => poor.ResetLordSkills(Square(poor)));
            Assert.Equal(0, FreePoints(poor));
            var data = Field(j => { j["player"]["lord"][0]["field_object_level"] = 2; j["player"]["lord"][0]["skill_enhanced"].Add(11); });
            data.ResetLordSkills(Square(data));
            // With the fixture's 100 crystals, the reset leaves 100 - price crystals and both
            // points free.
            Assert.Equal(100 - price, data.GetPlayerCrystal());
            Assert.Equal(2, FreePoints(data));
        }

        // A lord bought or levelled up with too few orbs takes all the orbs held and the rest in crystals
        // (OrbToCrystal); with too few crystals too it throws and nothing is taken.
        [Fact]
        public void OrbShortageIsPaidInCrystalsOrThrowsUntouched()
        {
            // 40 orbs against the lord's price of 100 leaves 60 to pay in crystals; with none it
            // throws, and both balances stay as they were.
            var poor = Field(j => { j["player"]["orb"] = 40; j["player"]["crystal"] = 0; });
            Assert.Throws<System.InvalidOperationException>(() => poor.PurchaseLord(601000));
            Assert.Equal(new long[] { 40, 0 }, new[] { poor.GetPlayerOrb(), poor.GetPlayerCrystal() });
            var buyer = Field(j => j["player"]["orb"] = 40);
            buyer.PurchaseLord(601000);
            // With the fixture's crystals, all 40 orbs are taken and the missing 60 cost
            // OrbToCrystal(60) crystals.
            Assert.Equal(new long[] { 0, 100 - Jalsato.Service.Susanoo.UserData.Converter.OrbToCrystal(60) }, new[] { buyer.GetPlayerOrb(), buyer.GetPlayerCrystal() });
            // With 150 orbs, the 200-orb level-up takes them all and OrbToCrystal(50) crystals for
            // the other 50.
            var upgrader = Field(j => { j["player"]["orb"] = 150; GameFixture.Object(j, 1)["field_object_level"] = 2; });
            upgrader.UpgradeLord(Square(upgrader));
            Assert.Equal(new long[] { 0, 100 - Jalsato.Service.Susanoo.UserData.Converter.OrbToCrystal(50) }, new[] { upgrader.GetPlayerOrb(), upgrader.GetPlayerCrystal() });
            Assert.Equal(Jalsato.Service.Susanoo.UserData.Map.MapObject.State.UnitUpgrading, Square(upgrader).state);
        }

        // Recovering the lord now costs the time left in crystals (1830 s -> 11, rows 60 s -> 1, 3600 s -> 20)
        // and the square is at once ready.
        [Fact]
        public void LordRecoveryFinishedNowCostsTheTimeLeftAndFreesTheSquare()
        {
            var data = Field(j => { GameFixture.Object(j, 7)["state"] = 4; GameFixture.Object(j, 7)["end_time"] = GameFixture.Now + 1830; });
            // Hold is released so the clock can be set, then set again so time stays at Now and
            // exactly 1830 s are left.
            ServerTime.Instance.Hold = false;
            ServerTime.Instance.SetTime(GameFixture.Now);
            ServerTime.Instance.Hold = true;
            data.FinishNow(Square(data));
            // 100 - 11 = 89 crystals.
            Assert.Equal(89, data.GetPlayerCrystal());
            Assert.Equal(Jalsato.Service.Susanoo.UserData.Map.MapObject.State.Idle, Square(data).state);
        }

        // Rune 2 has used 2 of its 3 uses: its repair costs 2 * 10 / 3 = 6 orbs and takes 2 * 60 / 3 = 40 s at a
        // blacksmith (layout 12). A cancel refunds RuneRepairCancelToRefund(6) = 6 * 1 / 2 = 3;
        // finishing now costs TimeToCrystal(40) = 1 and gives the rune all its uses back. A full rune needs none.
        [Fact]
        public void RuneRepairIsPaidInOrbsCancelledForARefundOrFinishedNowForCrystals()
        {
            // Adds master rows for object 108000 as a blacksmith of size 3, with level row 108001
            // at level 1, so object 12 can be turned into one.
            GameFixture.LoadMasters("master_field_object", 108000, "name_lwf", "blacksmith", "master_field_object", 108000, "type", 2,
                "master_field_object", 108000, "size", 3, "master_field_object_level", 108001, "master_field_object_id", 108000,
                "master_field_object_level", 108001, "field_object_level", 1, "master_field_object_level", 108001, "hp", 400,
                "master_field_object_level", 108001, "lwf_level", 1);
            var data = Field(j => GameFixture.Object(j, 12)["master_field_object_id"] = 108000);
            ServerTime.Instance.Hold = false;
            ServerTime.Instance.SetTime(GameFixture.Now);
            ServerTime.Instance.Hold = true;
            var runes = data.GetRuneData();
            var full = runes.First(r => r.getRune().player_rune_id == 1);
            var worn = runes.First(r => r.getRune().player_rune_id == 2);
            int required, shortage;
            // Rune 1 has all its uses, so no repair is needed.
            Assert.Equal(Jalsato.Service.Susanoo.UserData.Data.Error.NotRequired, data.CanStartRuneRepair(full, out required, out shortage));
            Assert.Equal(Jalsato.Service.Susanoo.UserData.Data.Error.NoError, data.StartRuneRepair(worn));
            // The 6 orbs leave 494, so the field started with 500.
            Assert.Equal(494, data.GetPlayerOrb());
            Assert.Equal(40, data.GetRuneRemainRepairTime(worn));
            Assert.Equal(Jalsato.Service.Susanoo.UserData.Data.Error.NoError, data.CancelRuneRepair(worn));
            // The refund of 3 gives 494 + 3 = 497.
            Assert.Equal(497, data.GetPlayerOrb());
            data.StartRuneRepair(worn);
            data.FinishRuneRepairNow(worn);
            // A second start takes 6 more (491), and finishing costs 1 crystal (99), with the
            // rune's quantity back at 3.
            Assert.Equal(new long[] { 491, 99, 3 }, new long[] { data.GetPlayerOrb(), data.GetPlayerCrystal(), worn.getRune().quantity });
        }

        // A rune case is refused at the last level and with too few crystals, before anything is taken.
        [Fact]
        public void RuneCaseThrowsAtTheLastLevelOrShortOfCrystals()
        {
            // rune_expand 2 is the last case level, so buying throws.
            var full = Field(j => j["player"]["rune_expand"] = 2);
            Assert.Throws<System.InvalidOperationException>(() => full.PurchaseRuneCase());
            var poor = Field(j => { j["player"]["rune_expand"] = 1; j["player"]["crystal"] = 79; });
            int shortage, capacity = poor.GetRuneLimitNum(false);
            Assert.Equal(Jalsato.Service.Susanoo.UserData.Data.Error.NotEnoughCrystal, poor.CanPurchaseRuneCase(out shortage));
            // 80 needed and 79 held leaves a shortage of 1.
            Assert.Equal(1, shortage);
            Assert.Throws<System.InvalidOperationException>(() => poor.PurchaseRuneCase());
            // Level 2 costs 80 crystals (master_field_object_level_upgrade 900802).
            Assert.Equal(new long[] { 79, capacity }, new long[] { poor.GetPlayerCrystal(), poor.GetRuneLimitNum(false) });
        }

        public override void Dispose()
        {
            // The clock held by the tests is released so it runs again for whatever uses
            // ServerTime next.
            ServerTime.Instance.Hold = false;
            SusanooCommunicationEngine.DestroyInstance();
            base.Dispose();
        }
    }
}
