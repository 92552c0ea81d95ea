/*
 * Checks the master tables: a row parsed from JSON, the stored version that decides whether a
 * category loads, and a category saved encrypted and read back by LoadAll.
 */
using System.IO;
using System.Text;
using Jalsato.Service.Susanoo;
using Jalsato.Ville.LitJson;
using Xunit;

namespace Susanoo.Tests
{
    // Master tables stored encrypted by category, reloaded by version, mapped onto rows.
    [Collection("Rules")]
    public class MasterDataTests : EditedMasters
    {
        [Fact]
        public void RowsMapSnakeCaseKeysAndEnumNumbers()
        {
            // "unknown_column" has no matching field and is skipped without error, and type 1
            // becomes ShieldType.Shop.
            new MasterShield().Load(JsonMapper.ToObject("[{\"id\":7,\"type\":1,\"available_time\":500,\"type_specific\":42,\"unknown_column\":3}]"));
            var row = MasterShield.Get(7);
            Assert.Equal(MasterShield.ShieldType.Shop, row.Type);
            Assert.Equal(500, row.AvailableTime);
            // The lookup goes by the type_specific value 42, not by id.
            Assert.Equal(500, MasterShield.GetTimeByFieldObjectId(42));
        }

        [Fact]
        public void ShouldLoadUnlessTheStoredVersionMatches()
        {
            Assert.True(MasterLoader.ShouldLoad(9, "v1"));
            // Saving category 9 records "v1", so only a different version asks for a reload.
            MasterLoader.Save(9, "{}", "v1");
            Assert.False(MasterLoader.ShouldLoad(9, "v1"));
            Assert.True(MasterLoader.ShouldLoad(9, "v2"));
        }

        [Fact]
        public void StoredCategoryIsEncryptedAndLoadsBack()
        {
            // The edited value 1234, in place of 86400, shows that LoadAll read the saved copy.
            MasterLoader.Save(3, File.ReadAllText(Path.Combine(GameFixture.DataDir, "master_3.json")).Replace("\"available_time\": 86400", "\"available_time\": 1234"), "7");
            string raw = Path.Combine(UnityEngine.Host.Player.PersistentDataPath, "master", "susanoo", "category_3.raw");
            // The table name must not appear as plain text in the stored file.
            Assert.DoesNotContain("master_shield", Encoding.UTF8.GetString(File.ReadAllBytes(raw)));
            Assert.Equal("7", MasterLoader.GetVersion(3));
            MasterLoader.LoadAll();
            Assert.Equal(1234, MasterShield.Get(1).AvailableTime);
        }
    }
}
