using System.IO;
using System.Linq;
using Jalsato.Service.Susanoo.Ui;
using LWF.Host;
using Xunit;

namespace Susanoo.Tests
{
    // Job 25: friends through the Facebook stand-in (its data: <persistentDataPath>/facebook.json).
    [Collection("Play 42")]
    public class Jobs25Tests
    {
        readonly Game game = Game.AtHome();

        void OpenMenu(string button)
        {
            game.Frames(20);
            game.Tap("ui", "btnArrowUIExpand");
            game.Fire("ui", "onOpen_ExpantionMenu");
            game.Frames(20);
            game.Tap("ui", button);
            game.Fire("ui", "onClose_ExpantionMenu");
        }

        /// <summary>The Facebook button of the options (signs in, or out when signed in), then the options close.</summary>
        void ToggleFacebook()
        {
            OpenMenu("btnOptionUIExpand");
            int mark = game.LogMark();
            Jobs14To18Tests.Send(game, "optionMain", "FACEBOOK_OptionMainEvent");
            game.Until(() => game.LoggedSince(mark, "[StateMachine:Building] StateOption") || !FB.IsLoggedIn, 100);
            game.Tap("optionMain", "btnCloseOption");
            game.Until(() => !LwfHost.Shown("optionMain"), 100);
        }

        [Fact]
        public void SignedInTheFriendListShowsTheRivalWhoIsVisitedFromIt()
        {
            File.WriteAllText(Path.Combine(UnityEngine.Application.persistentDataPath, "facebook.json"),
                "{\"id\": \"100000000001001\", \"friends\": [{\"id\": \"100000000002002\", \"installed\": true}, {\"id\": \"100000000003003\"}]}");
            ToggleFacebook();
            game.Until(() => (long)game.Host.Server.State.Player["player"]["facebook_uid"] == 100000000001001, 100);
            OpenMenu("btnFriendUIExpand");
            game.Until(() => LwfHost.Buttons("friendList").Any(b => b.EndsWith(".btnBase")), 300);
            game.Frames(30);
            object scroll = TrainingCentreAndLordTests.Field(TrainingCentreAndLordTests.WindowView("FriendList"), "_scroll");
            object row = TrainingCentreAndLordTests.Cards(scroll, "_visibleUnitList").Single();
            Assert.Equal(2002UL, TrainingCentreAndLordTests.Get(row, "getPlayerId"));
            TrainingCentreAndLordTests.TouchCard(game, scroll, TrainingCentreAndLordTests.Get(row, "getBtnSize"), "_target", "friendList", ".btnBase",
                (float)System.Math.Floor((float)TrainingCentreAndLordTests.Field(scroll, "_width") / 2) - 513, (float)System.Math.Floor((float)TrainingCentreAndLordTests.Field(scroll, "_height") / 2) - 320);
            game.Tap("friendList", "btnVisitFriendList");
            Jobs14To18Tests.Until(game, () => LwfHost.Shown("anotherField"), 600);
            Assert.Equal("Rival", AnimalMain.Instance.UserData.GetPlayerName());
            Jobs14To18Tests.Send(game, "anotherField", "BACK_HOME_AnotherFieldEvent");
            Jobs14To18Tests.Until(game, () => Jobs14To18Tests.AtHome() && AnimalMain.Instance.UserData.GetPlayerName() == "Player", 900);
            ToggleFacebook();
            Assert.False(FB.IsLoggedIn);
        }
    }
}
