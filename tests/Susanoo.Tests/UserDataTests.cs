/*
 * Unit tests pin down game rules for shield expiry, the barrack production queue, treasure lottery
 * entries and gate capacity. Most classes derive from EditedMasters, whose constructor arguments
 * read in fours as table, row id, column and value, giving each test its master data. The Rules
 * collection makes xUnit run these classes one after another rather than in parallel. Each test
 * builds its object from JSON or a constructor, drives it with explicit timestamps and checks
 * hand-computed numbers.
 */
using System.Linq;
using Jalsato.Service.Susanoo.Ui;
using Jalsato.Service.Susanoo.UserData;
using Jalsato.Ville;
using Jalsato.Ville.LitJson;
using Xunit;

namespace Susanoo.Tests
{
    // Shields bought in the shop stack on an active one and restart a lapsed one.
    [Collection("Rules")]
    public class ShieldTests : EditedMasters
    {
        /// <summary>
        /// Shield 1 lasts 500 seconds and is tied to shop item 800001, which the tests below buy.
        /// </summary>
        public ShieldTests() : base("master_shield", 1, "available_time", 500, "master_shield", 1, "type_specific", 800001)
        {
        }

        static Shield Expiring(long expiry)
        {
            // The shield list is empty, so only the expiry time carries state into each test.
            return Shield.Load(JsonMapper.ToObject("{\"shield_expire_time\":" + expiry + ",\"shield\":[]}"));
        }

        [Fact]
        public void LapsedShieldRestartsFromNowActiveOneStacks()
        {
            // Bought at 1200, after the 1000 expiry, the shield restarts from the purchase time:
            // 1200 + 500 = 1700.
            var lapsed = Expiring(1000);
            lapsed.AddShield(800001, 1200, 1);
            Assert.Equal(1700, lapsed.ExpireTime);
            // Bought at 900, before expiry, the 500 seconds are added to the old expiry: 1000 +
            // 500 = 1500.
            var active = Expiring(1000);
            active.AddShield(800001, 900, 1);
            Assert.Equal(1500, active.ExpireTime);
        }

        [Fact]
        public void RepurchaseKeepsOneRecordWithTheNewUnlockTime()
        {
            var shield = Expiring(0);
            shield.AddShield(800001, 100, 5000);
            shield.AddShield(800001, 200, 7000);
            // Two purchases of one item leave the third argument of the later one as the recorded
            // time.
            Assert.Equal(7000, shield.GetTimePurchased(800001));
        }
    }

    // The barrack's production queue (Player). Soldier 500000: value 5, 60 s; 501000: value 1, 20 s.
    [Collection("Rules")]
    public class ProduceQueueTests : EditedMasters
    {
        const uint A = 500000, B = 501000;

        /// <summary>
        /// Only the first soldier's value and the build time of level 500001 are edited here.
        /// </summary>
        public ProduceQueueTests() : base("master_field_object", A, "value", 5, "master_field_soldier_construction_level", 500001, "time_to_complete", 60)
        {
        }

        [Fact]
        public void PushStartsTheTimerOnlyOnAnEmptyQueue()
        {
            var queue = new Player.ProduceQueue();
            queue.Push(A, 100);
            // The first push on an empty queue finishes at 100 + 60; later pushes leave the
            // running head alone.
            Assert.Equal(160, queue.first_finish_time);
            queue.Push(B, 200);
            queue.Push(A, 300);
            Assert.Equal(160, queue.first_finish_time);
            // Value sums every queued unit: 5 + 1 + 5.
            Assert.Equal(11, queue.Value);
        }

        [Fact]
        public void PopReschedulesTheNextHeadFromTheGivenTime()
        {
            var queue = new Player.ProduceQueue();
            queue.Push(A, 0);
            queue.Push(B, 0);
            Assert.Equal(A, queue.Pop(500));
            // After popping A at 500, B starts from that time and finishes at 500 + 20.
            Assert.Equal(520, queue.first_finish_time);
            Assert.Equal(B, queue.Pop(600));
            Assert.Equal(long.MaxValue, queue.first_finish_time);
            // An empty queue reports long.MaxValue as its finish time, and popping it throws.
            Assert.Throws<System.InvalidOperationException>(() => queue.Pop(700));
        }

        [Fact]
        public void CancelRestartsOnlyWhenTheHeadTypeIsGone()
        {
            var queue = new Player.ProduceQueue();
            queue.Push(A, 0);
            queue.Push(A, 0);
            queue.Push(B, 0);
            Assert.True(queue.Cancel(A, 30));
            // One A remains at the head, so the running timer is kept.
            Assert.Equal(60, queue.first_finish_time);
            Assert.True(queue.Cancel(A, 40));
            // With no A left, B restarts from the cancel time: 40 + 20 = 60, which happens to
            // equal the old finish.
            Assert.Equal(60, queue.first_finish_time);
            Assert.Equal(B, queue.Peek.master_field_object_id);
            Assert.False(queue.Cancel(A, 50));
        }

        [Fact]
        public void CancelOfTheHeadRestartsTheNextFromNow()
        {
            var queue = new Player.ProduceQueue();
            queue.Push(A, 0);
            queue.Push(B, 0);
            queue.Cancel(A, 45);
            // B restarts from the cancel time: 45 + 20 = 65.
            Assert.Equal(65, queue.first_finish_time);
        }

        [Fact]
        public void SuspendMovesOnlyAnOverdueHeadToNow()
        {
            var queue = new Player.ProduceQueue();
            queue.Push(A, 0);
            queue.Suspend(50);
            Assert.Equal(60, queue.first_finish_time);
            queue.Suspend(90);
            // At 50 the head was not yet due and kept 60; at 90 it is overdue and is moved to 90.
            Assert.Equal(90, queue.first_finish_time);
            var empty = new Player.ProduceQueue();
            empty.Suspend(90);
            Assert.Equal(long.MaxValue, empty.first_finish_time);
        }

        [Fact]
        public void TimeToCompleteCountsUnitsThatFitTheLimit()
        {
            const long now = 1000;
            var queue = new Player.ProduceQueue();
            queue.Push(A, now - 30);
            queue.Push(A, now);
            queue.Push(A, now);
            ListEx<BarrackSoldierMakeData> made;
            // With a limit of 12, two units of value 5 fit and a third would not; the head needs
            // 30 more seconds and the next 60, giving 90.
            Assert.Equal(90, queue.GetTimeToComplete(now, 12, out made));
            Assert.Equal(2, made[0].numMake);
            // A limit of 4 admits no unit of value 5, so the time is zero and the list is empty.
            Assert.Equal(0, queue.GetTimeToComplete(now, 4, out made));
            Assert.Empty(made);
        }
    }

    // Treasure lottery queue entries.
    [Collection("Rules")]
    public class TreasureQueueTests
    {
        static TreasureQueue Entry(string opened, int orbCount, uint stock)
        {
            // Each entry holds four prizes; the opened list, orb count and stock prize vary per
            // test.
            string json = "{\"treasure_queue\":[{\"id\":1,\"box_rarity\":0,\"available_orb_relottery_count\":" + orbCount
                + ",\"contain_prize_ids\":\"1,2,3,4\",\"opened_prize_ids\":\"" + opened + "\",\"status\":1,\"stock_prize_id\":" + stock + "}]}";
            return TreasureQueue.Load(json).Single();
        }

        [Fact]
        public void OrbRetryAllowedWhileCountCoversOpened()
        {
            Assert.True(Entry("1,2", 2, 0).CanUseOrb);
            // Two opened prizes are covered by a count of 2, three are not.
            Assert.False(Entry("1,2,3", 2, 0).CanUseOrb);
        }

        [Fact]
        public void StockPrizeIsNeverOpened()
        {
            var entry = Entry("1,3", 0, 3);
            Assert.True(entry.IsOpenedPrize(1));
            // Prize 3 is in the opened list but is the stock prize; prize 2 was never opened.
            Assert.False(entry.IsOpenedPrize(3));
            Assert.False(entry.IsOpenedPrize(2));
        }

        [Fact]
        public void EmptyPrizeListCountsNoOpenedPrize()
        {
            // An empty opened list yields zero opened prizes.
            Assert.Equal(0, Entry("", 0, 0).OpenedCount);
        }
    }

    // A gate's free room is its capacity less the value of the soldiers in it, and may go negative.
    [Collection("Rules")]
    public class GateTests : EditedMasters
    {
        /// <summary>
        /// A gate of type 2 and size 3 gets a resource level with capacity 100, and soldier 500000
        /// has value 3.
        /// </summary>
        public GateTests() : base("master_field_object", 105000, "type", 2, "master_field_object", 105000, "size", 3,
            "master_field_object", 105000, "name_lwf", "gate",
            "master_field_object_level", 105001, "master_field_object_id", 105000, "master_field_object_level", 105001, "field_object_level", 1,
            "master_field_resource_level", 90, "master_field_object_level_id", 105001, "master_field_resource_level", 90, "type", 2,
            "master_field_resource_level", 90, "capacity", 100, "master_field_object", 500000, "value", 3)
        {
        }

        [Fact]
        public void AvailableValueIsCapacityLessHeldValue()
        {
            var gate = new Map.Gate(1, 1, 0, 0, 105000, 1, Map.MapObject.State.Idle, 0);
            for (int i = 0; i < 20; i++)
            {
                gate.AddSoldier(500000);
            }
            // Twenty soldiers of value 3 hold 60: 100 - 60 = 40.
            Assert.Equal(40, gate.AvailableValue);
            for (int i = 0; i < 20; i++)
            {
                gate.AddSoldier(500000);
            }
            // Forty soldiers hold 120, and AddSoldier still accepts them: 100 - 120 = -20.
            Assert.Equal(-20, gate.AvailableValue);
        }
    }
}
