/*
 * Replaces master_exchange rows through the EditedMasters base before each test, then checks
 * MasterExchange's star and trophy lookups and BattleLog's win flag against those rows. The star
 * thresholds are type 9 rows at 50, 75 and 100 %, and the trophy layers are the rows from 1 to 5
 * and from 3 to 9.
 */
using System.Linq;
using Jalsato.Service.Susanoo;
using Jalsato.Service.Susanoo.UserData;
using Jalsato.Ville.LitJson;
using Xunit;

namespace Susanoo.Tests
{
    // Stars, trophies and the battle log's win flag from master_exchange.
    [Collection("Rules")]
    public class BattleResultTests : EditedMasters
    {
        // Offence stars at 50/75/100 %; trophy layers 1 -> 5, 3 -> 9.
        public BattleResultTests() : base(
            "master_exchange", 10, "type", 9, "master_exchange", 10, "from_value", 50, "master_exchange", 10, "to_value", 1,
            "master_exchange", 11, "type", 9, "master_exchange", 11, "from_value", 75, "master_exchange", 11, "to_value", 2,
            "master_exchange", 12, "type", 9, "master_exchange", 12, "from_value", 100, "master_exchange", 12, "to_value", 3,
            "master_exchange", 24, "type", 16, "master_exchange", 24, "from_value", 1, "master_exchange", 24, "to_value", 5,
            "master_exchange", 25, "from_value", 0, "master_exchange", 26, "to_value", 9)
        {
        }

        [Fact]
        public void StarIsTheHighestThresholdNotAboveTheRate()
        {
            // With thresholds at 50, 75 and 100, 49 reaches none and 99 stops at 75, giving 2.
            Assert.Equal(0, MasterExchange.GetStarConditionFromDestructionRate(49));
            Assert.Equal(1, MasterExchange.GetStarConditionFromDestructionRate(50));
            Assert.Equal(2, MasterExchange.GetStarConditionFromDestructionRate(99));
            Assert.Equal(3, MasterExchange.GetStarConditionFromDestructionRate(100));
        }

        [Fact]
        public void OffenseTrophyByStars()
        {
            // The expected values equal 10 × stars / 3 rounded down (3, 6, 10); at 10 %, with no
            // star, the third argument, -4, comes back.
            Assert.Equal(-4, MasterExchange.GetOffenseTrophy(10, 10, -4));
            Assert.Equal(3, MasterExchange.GetOffenseTrophy(50, 10, -4));
            Assert.Equal(6, MasterExchange.GetOffenseTrophy(75, 10, -4));
            Assert.Equal(10, MasterExchange.GetOffenseTrophy(100, 10, -4));
        }

        [Fact]
        public void TrophyNumberBelowOneIsZeroElseNearestLowerLayer()
        {
            Assert.Equal(0, MasterExchange.GetTrophyNumber(0));
            Assert.Equal(0, MasterExchange.GetTrophyNumber(-3));
            // 2 lies between layers 1 and 3, so it takes layer 1's value, 5.
            Assert.Equal(5, MasterExchange.GetTrophyNumber(2));
            Assert.Equal(9, MasterExchange.GetTrophyNumber(3));
        }

        static string Log(int id, string mode, int rate)
        {
            // Builds a minimal log entry; id serves as both battle_id and start_time, and rate
            // fills both destruction rates.
            return "{\"battle_id\":" + id + ",\"mode\":\"" + mode + "\",\"start_time\":" + id + ",\"destruction_rate\":" + rate
                + ",\"individual_destruction_rate\":" + rate + ",\"member\":[],\"orb\":0,\"materia\":0,\"trophy_obtained\":0,"
                + "\"replay_available\":false,\"can_revenge\":false,\"union_unit\":false,\"lord\":[],\"unit\":[],"
                + "\"enemy\":{\"player_id\":2,\"player_name\":\"R\",\"union_name\":\"\",\"union_master_field_object_id\":0,\"personal_league_id\":1,\"player_trophy\":0}}";
        }

        [Fact]
        public void DidWinByModeAndSide()
        {
            string json = "{\"offense\":[" + Log(1, "battle_pvp", 49) + "," + Log(2, "battle_pvp", 50) + "," + Log(3, "battle_abyss_gate", 75) + ","
                + Log(4, "battle_abyss_gate", 100) + "],\"defense\":[" + Log(5, "battle_pvp", 0) + "," + Log(6, "battle_pvp", 50) + "]}";
            var log = new BattleLog(JsonMapper.ToObject(json), 1, "me");
            var wins = log.OffenseLog.Concat(log.DefenseLog).Where(b => b.isWin).Select(b => b.battleId).OrderBy(i => i);
            // Offence PvP wins at 50 but not at 49, and abyss gate wins at 100 but not at 75. On
            // defence, a PvP attack at 0 is a win and one at 50 is not.
            Assert.Equal(new ulong[] { 2, 4, 5 }, wins);
        }
    }
}
