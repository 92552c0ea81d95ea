/*
 * Checks Data's home-field rules on a freshly loaded field with the server clock held at Now.
 * EditedMasters applies Base before each test, and Masters reloads Base plus a test's own edits.
 * Field builds the data through an optional JSON edit and holds the time. At finds a building by
 * its layout id, and Dispose releases the hold and the communication engine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalsato.Service.Susanoo;
using ServerAPI = Jalsato.Service.Susanoo.ServerAPI;
using Jalsato.Service.Susanoo.UserData;
using Jalsato.Ville.LitJson;
using Xunit;
using MapObject = Jalsato.Service.Susanoo.UserData.Map.MapObject;
using UpgradeType = Jalsato.Service.Susanoo.MasterFieldObjectLevelUpgrade.Type;
using Error = Jalsato.Service.Susanoo.UserData.Data.Error;

namespace Susanoo.Tests
{
    // The home field's rules in Data, on the server stand-in's player (layouts: 1 palace, 2 materia
    // storage, 3 orb storage, 4 materia mine, 5 barrack, 6 alchemist house) with the server time held at Now.
    [Collection("Rules")]
    public class DataTests : EditedMasters
    {
        /// <summary>
        /// Fixed clock for every test; the end_time and last_update_time values are set relative to
        /// it.
        /// </summary>
        const long Now = GameFixture.Now;

        // Materia limit 1000 (palace 500 + storage 500); mine 1000 per 3600 s; storage level 2 costs 500 with
        // 600 s and needs palace level 1; cancel refunds 100 %; a second alchemist house costs 150 %.
        static readonly object[] Base = {
            "master_field_resource_level", 1, "capacity", 500, "master_field_resource_level", 7, "capacity", 500,
            "master_field_resource_level", 11, "capacity", 1000,
            "master_field_object_level_upgrade", 101002, "resource_quantity", 500,
            "master_field_object_level_upgrade", 101002, "time_to_complete", 600,
            "master_field_object_level_upgrade", 101001, "time_to_complete", 600,
            "master_field_object_level_unlock", 3, "required", 1,
            "master_exchange", 20, "type", 11, "master_exchange", 20, "from_value", 1, "master_exchange", 20, "to_value", 1,
            "master_exchange", 21, "type", 13, "master_exchange", 21, "from_value", 2, "master_exchange", 21, "to_value", 150 };

        public DataTests() : base(Base)
        {
        }

        // The class's master edits, then these.
        static void Masters(params object[] edits)
        {
            // Each call starts again from Base, so the edits of an earlier Masters call are
            // dropped; FirstFailingUnlockConditionDecides relies on this to remove its palace
            // requirement.
            GameFixture.LoadMasters(Base.Concat(edits).ToArray());
        }

        static Data Field(Action<JsonData> edit = null)
        {
            Data data = GameFixture.NewField(edit);
            // Hold is lifted around SetTime and set again afterwards, so the clock stays at Now
            // for the whole test.
            ServerTime.Instance.Hold = false;
            ServerTime.Instance.SetTime(Now);
            ServerTime.Instance.Hold = true;
            return data;
        }

        static MapObject At(Data data, ulong layoutId)
        {
            // Scans object ids 0 to 255 and returns the first object with that layout; a missing
            // layout throws ArgumentException.
            for (int i = 0; i < 256; i++)
            {
                MapObject o = data.FindById(i);
                if (o != null && o.field_layout_id == layoutId)
                {
                    return o;
                }
            }
            throw new ArgumentException("no layout " + layoutId);
        }

        static void Set(JsonData json, int layoutId, string key, JsonData value)
        {
            GameFixture.Object(json, layoutId)[key] = value;
        }

        public override void Dispose()
        {
            // The time hold and the communication engine are released before the base's own
            // disposal.
            ServerTime.Instance.Hold = false;
            SusanooCommunicationEngine.DestroyInstance();
            base.Dispose();
        }

        static Error CanUpgrade(Data data, ulong layoutId, out uint shortage)
        {
            uint total;
            UpgradeType type;
            return data.CanUpgradeBuilding(At(data, layoutId), out shortage, out total, out type);
        }

        [Fact]
        public void UpgradeShortageIsPriceLessHeld()
        {
            var data = Field(j => j["player"]["materia"] = 320);
            uint shortage;
            // Storage level 2 costs 500, so holding 320 leaves a shortage of 180; the alchemist
            // house at layout 6 is already at its top level.
            Assert.Equal(Error.NotEnoughMateria, CanUpgrade(data, 2, out shortage));
            Assert.Equal(180u, shortage);
            Assert.Equal(Error.MaximumLevelReached, CanUpgrade(data, 6, out shortage));
        }

        [Fact]
        public void BusyAlchemistWinsOverAShortage()
        {
            // Layout 3 is upgrading until Now + 30 with alchemist 6 assigned, so no alchemist is
            // free, and that error is reported instead of the materia shortage.
            var data = Field(j => {
                j["player"]["materia"] = 320;
                Set(j, 3, "state", 2);
                Set(j, 3, "end_time", Now + 30);
                Set(j, 6, "target_field_layout_id", 3);
            });
            uint shortage;
            Assert.Equal(Error.NoAlchemistAvailable, CanUpgrade(data, 2, out shortage));
        }

        [Fact]
        public void FirstFailingUnlockConditionDecides()
        {
            // The palace needs level 3 at level 1, a shortage of 2; that condition decides before
            // the player-level row that requires 999.
            Masters("master_field_object_level_unlock", 3, "required", 3,
                "master_field_object_level_unlock", 90, "master_field_object_level_id", 101002,
                "master_field_object_level_unlock", 90, "type", 7, "master_field_object_level_unlock", 90, "required", 999);
            var data = Field();
            uint shortage;
            Assert.Equal(Error.NotEnoughPalaceLevel, CanUpgrade(data, 2, out shortage));
            Assert.Equal(2u, shortage);
            Masters("master_field_object_level_unlock", 90, "master_field_object_level_id", 101002,
                "master_field_object_level_unlock", 90, "type", 7, "master_field_object_level_unlock", 90, "required", 999);
            Assert.Equal(Error.NotEnoughPlayerLevel, CanUpgrade(data, 2, out shortage));
        }

        [Fact]
        public void AlchemistHousePriceUsesTheFactorOfTheNextHouse()
        {
            // The second house costs 150 %: 2000 gives 3000, and 999 gives 1498.5 rounded down to
            // 1498. With 0 materia held, the shortage is the whole price.
            foreach (var price in new[] { new[] { 2000, 3000 }, new[] { 999, 1498 } })
            {
                Masters("master_field_object_level", 109002, "master_field_object_id", 109000,
                    "master_field_object_level", 109002, "field_object_level", 2, "master_field_object_level", 109002, "hp", 1,
                    "master_field_object_level", 109002, "lwf_level", 1,
                    "master_field_object_level_upgrade", 109002, "master_field_object_level_id", 109002,
                    "master_field_object_level_upgrade", 109002, "resource_quantity", price[0],
                    "master_field_object_level_unlock", 91, "master_field_object_level_id", 109002);
                var data = Field(j => j["player"]["materia"] = 0);
                uint shortage;
                Assert.Equal(Error.NotEnoughMateria, CanUpgrade(data, 6, out shortage));
                Assert.Equal((uint)price[1], shortage);
            }
        }

        [Fact]
        public void CancelRefundsUpToTheLimitAndOverflowIsLost()
        {
            // Refund 300 onto 800 gives 1100, which is capped at the limit of 1000, so 100 is
            // lost; the storage returns to Idle with end_time 0.
            Masters("master_field_object_level_upgrade", 101002, "resource_quantity", 300);
            var data = Field(j => {
                j["player"]["materia"] = 800;
                Set(j, 2, "state", 2);
                Set(j, 2, "end_time", Now + 100);
                Set(j, 6, "target_field_layout_id", 2);
            });
            var storage = At(data, 2);
            data.Cancel(storage);
            Assert.Equal(1000, data.GetPlayerMateria());
            Assert.Equal(MapObject.State.Idle, storage.state);
            Assert.Equal(0, storage.end_time);
        }

        [Fact]
        public void CancelOnlyWhileTimedAndOnlyBuildingUpgradingRemoving()
        {
            // An end_time equal to Now counts as finished, so Cancel leaves layout 2 Upgrading;
            // state 4 on layout 3 is not a cancellable state and throws.
            var data = Field(j => {
                Set(j, 2, "state", 2);
                Set(j, 2, "end_time", Now);
                Set(j, 3, "state", 4);
                Set(j, 3, "end_time", Now + 100);
            });
            var done = At(data, 2);
            data.Cancel(done);
            Assert.Equal(MapObject.State.Upgrading, done.state);
            Assert.Throws<InvalidOperationException>(() => data.Cancel(At(data, 3)));
        }

        [Fact]
        public void BuildingStatePercentFromEndAndDuration()
        {
            var data = Field(j => {
                Set(j, 2, "state", 1);
                Set(j, 2, "end_time", Now + 300);
                Set(j, 3, "devastation", true);
            });
            MapObject.State state;
            int left, percent;
            // 300 s are left of the 600 s duration, which gives 50 %; devastation on layout 3
            // makes its state Restoring.
            data.GetBuildingState(At(data, 2).id, out state, out left, out percent);
            Assert.Equal(new object[] { MapObject.State.Building, 300, 50 }, new object[] { state, left, percent });
            data.GetBuildingState(At(data, 3).id, out state, out left, out percent);
            Assert.Equal(MapObject.State.Restoring, state);
        }

        [Fact]
        public void MineAccruesByElapsedTimeCappedAndCollectionLosesTheOverflow()
        {
            var data = Field(j => {
                j["player"]["materia"] = 900;
                Set(j, 4, "materia", 0);
                Set(j, 4, "last_update_time", Now - 90);
            });
            uint held, max;
            var mine = At(data, 4);
            data.GetMateriaInfo(mine.id, out held, out max);
            // At 1000 per 3600 s, 90 s yield 25; after two hours the amount is capped at 1000.
            Assert.Equal(25u, held);
            ServerTime.Instance.Hold = false;
            ServerTime.Instance.SetTime(Now + 3600 * 2);
            ServerTime.Instance.Hold = true;
            data.GetMateriaInfo(mine.id, out held, out max);
            Assert.Equal(1000u, held);
            // 900 held under a limit of 1000 lets only 100 be collected, and the rest of the
            // mine's 1000 is lost.
            Assert.Equal(100u, data.GetMateriaFromResourceBuilding(mine));
            Assert.Equal(1000, data.GetPlayerMateria());
        }

        [Fact]
        public void MateriaIsSpreadPalaceFirstThenEvenlyOverStorages()
        {
            var data = Field(j => {
                Set(j, 11, "master_field_object_id", 101000);
                Set(j, 12, "master_field_object_id", 101000);
            });
            // The palace takes 500 first, and the remaining 10 is spread over three storages as 4,
            // 3, 3, with the remainder going to the first.
            data.SetPlayerMateria(510);
            Assert.Equal(new uint[] { 500, 4, 3, 3 }, new[] { At(data, 1).materia, At(data, 2).materia, At(data, 11).materia, At(data, 12).materia });
        }

        [Fact]
        public void BuildingCapFollowsThePalaceLevel()
        {
            var data = Field();
            // Palace level 1 allows no more 101000 storages but does allow a 109000 house; 800000
            // is refused, and at palace level 2 a storage is allowed.
            Assert.False(data.CanAddBuilding(101000));
            Assert.True(data.CanAddBuilding(109000));
            Assert.False(data.CanAddBuilding(800000));
            Assert.True(Field(j => Set(j, 1, "field_object_level", 2)).CanAddBuilding(101000));
        }

        [Fact]
        public void SoldierCostIsTakenBeforeQueueingAndRefundedOnlyOnARealCancel()
        {
            var data = Field(j => j["player"]["materia"] = 25);
            var barrack = At(data, 5);
            var info = new Dictionary<uint, MasterFieldSoldierConstructionLevel.Element> { { 500000, MasterFieldSoldierConstructionLevel.Get(500001) } };
            // 25 materia pays for exactly one soldier, so the second order is refused; of the two
            // cancels only one refunds, which brings the total back to 25.
            Assert.Equal(Error.NoError, data.ProduceSoldier(barrack, 500000, info));
            Assert.Equal(0, data.GetPlayerMateria());
            Assert.Equal(Error.NotEnoughMateria, data.ProduceSoldier(barrack, 500000, info));
            data.CancelProducingSoldier(barrack, 500000, info);
            data.CancelProducingSoldier(barrack, 500000, info);
            Assert.Equal(25, data.GetPlayerMateria());
        }

        [Fact]
        public void TombPayoutStopsAtTheMateriaLimit()
        {
            Masters("master_field_object", 163000, "type", 12, "master_field_object", 163000, "size", 1, "master_field_object", 163000, "name_lwf", "tomb",
                "master_field_object_level", 163001, "master_field_object_id", 163000, "master_field_object_level", 163001, "field_object_level", 1,
                "master_field_object_level_upgrade", 163001, "master_field_object_level_id", 163001,
                "master_field_object_level_upgrade", 163001, "resource_quantity", 40);
            var data = Field(j => {
                j["player"]["materia"] = 900;
                for (int t = 21; t <= 24; t++)
                {
                    Set(j, t, "master_field_object_id", 163000);
                }
            });
            List<MapObject> removed;
            int counted;
            uint each, last;
            // Four tombs worth 40 each are all removed, but 900 + 40 + 40 + 20 reaches the limit
            // of 1000, so only 3 count and the last pays 20.
            data.RemoveTombs(out removed, out counted, out each, out last);
            Assert.Equal(new object[] { 4, 3, 40u, 20u, 1000L }, new object[] { removed.Count, counted, each, last, data.GetPlayerMateria() });
        }

        [Fact]
        public void UpgradeShortagePaysAllHeldPlusCrystalOrThrowsUntouched()
        {
            // Two type 0 exchange rows are set: 100 materia to 1 and 1000 to 10.
            Masters("master_exchange", 22, "type", 0, "master_exchange", 22, "from_value", 100, "master_exchange", 22, "to_value", 1,
                "master_exchange", 23, "type", 0, "master_exchange", 23, "from_value", 1000, "master_exchange", 23, "to_value", 10);
            var poor = Field(j => { j["player"]["materia"] = 320; j["player"]["crystal"] = 0; });
            // With 0 crystal the 180 shortage cannot be covered, so the call throws and leaves
            // materia and crystal as they were.
            Assert.Throws<InvalidOperationException>(() => poor.UpgradeObject(At(poor, 2)));
            Assert.Equal(new long[] { 320, 0 }, new[] { poor.GetPlayerMateria(), poor.GetPlayerCrystal() });
            var data = Field(j => { j["player"]["materia"] = 320; j["player"]["crystal"] = 100; });
            // All 320 materia is spent and the 180 short is paid in crystal through
            // MateriaToCrystal.
            Assert.Equal(Error.NoError, data.UpgradeObject(At(data, 2)));
            Assert.Equal(new long[] { 0, 100 - Converter.MateriaToCrystal(180) }, new[] { data.GetPlayerMateria(), data.GetPlayerCrystal() });
            Assert.Equal(MapObject.State.Upgrading, At(data, 2).state);
        }

        [Fact]
        public void UnionGuardsRefuseBeforeAnythingIsSentOrCharged()
        {
            var data = Field();
            // An empty unit list, a zero quantity and an unknown flag id each throw, and the
            // crystal stays at 100, so nothing was charged.
            Assert.Throws<ArgumentException>(() => data.SendReinforcements(new ServerAPI.Union.Unit[0], 2, null));
            Assert.Throws<ArgumentException>(() => data.SendReinforcements(new[] { new ServerAPI.Union.Unit { master_field_object_id = 500000, quantity = 0 } }, 2, null));
            Assert.Throws<ArgumentException>(() => data.PurchaseUnionFlag(999999));
            Assert.Equal(100, data.GetPlayerCrystal());
        }

        [Fact]
        public void UpdateCompletesADueUpgradeAndRecomputesTheLimit()
        {
            var data = Field(j => {
                Set(j, 2, "state", 2);
                Set(j, 2, "end_time", Now);
                Set(j, 6, "target_field_layout_id", 2);
            });
            var storage = At(data, 2);
            // An end_time equal to Now makes the upgrade due, so Update raises the storage to
            // level 2, sets it to Idle with end_time 0, and recomputes the materia limit.
            data.Update();
            Assert.Equal(new object[] { 2, MapObject.State.Idle, 0L }, new object[] { (int)storage.field_object_level, storage.state, storage.end_time });
            Assert.Equal(4500, data.GetPlayerMaxMateria());
        }
    }
}
