using System.Linq;
using LWF.Host;
using Xunit;

namespace Susanoo.Tests
{
    // First start through install, terms, title, login, meta, real-time login, master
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

        // The back key, once the fade-in has ended. The first home screen's tip takes it first (its close button); then it asks to quit, and Cancel keeps the game.
        [Fact]
        public void TheBackKeyClosesTheTipThenAsksToQuit()
        {
            Game game = Game.AtHome();
            game.Fire("blackFadeOut", "onFadeOut");
            game.Until(() => LwfHost.Shown("tutorial.GamePlay_Tips_3"), 300);
            game.Line("key escape");
            game.Fire("tutorial.GamePlay_Tips_3", "onPressbtnCloseTutorial");
            game.Until(() => !LwfHost.Shown("tutorial.GamePlay_Tips_3"), 100);
            game.Line("key escape");
            game.Until(() => LwfHost.Shown("PopupWindow"), 100);
            Assert.Contains(LwfHost.Texts("PopupWindow"), t => t.text == Jalsato.Service.Susanoo.MasterText.GetText(110000010));
            game.Fire("PopupWindow", "CancelPress");
            game.Fire("PopupWindow", "Done");
            game.Until(() => !LwfHost.Names().Contains("PopupWindow") && LwfHost.Shown("ui"), 100);
        }
    }
}
