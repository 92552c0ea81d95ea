using System.Linq;
using Xunit;

namespace Susanoo.Tests
{
    // Jobs 1-5: first start through install, terms, title, login, meta, real-time login, master
    // data, assets and player data to the playable home screen.
    [Collection("Play 00")]
    public class StartTests
    {
        [Fact]
        public void FirstStartReachesTheHomeScreenWithTheStarterVillage()
        {
            Game game = Game.AtHome();
            var objects = game.Host.Server.State.Player["map"]["objects"];
            int villageObjects = Enumerable.Range(0, objects.Count).Count(i => (long)objects[i]["master_field_object_id"] != 162000);
            // The map engine gives each field object of the village but the treasure box a sheet under it.
            Assert.Equal(villageObjects, UnityEngine.Host.Player.Objects().Count(o => o.name == "SHEET"));
            int max, current;
            AnimalMain.Instance.UserData.CountMaxAndCurrentNumberOfBuildings(104000, out max, out current);
            Assert.Equal(1, current);
        }
    }
}
