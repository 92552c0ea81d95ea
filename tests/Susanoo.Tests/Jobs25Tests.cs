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

        /// <summary>The Facebook button of the options (signs in, or out when signed in), then the options close.</summary>
        void ToggleFacebook()
        {
            Jobs24To29Tests.OpenMenu(game, "btnOptionUIExpand");
            int mark = game.LogMark();
            Jobs14To18Tests.Send(game, "optionMain", "FACEBOOK_OptionMainEvent");
            game.Until(() => game.LoggedSince(mark, "[StateMachine:Building] StateOption") || !AnimalMain.Instance.UserData.IsFacebookLoggedIn(), 100);
            game.Tap("optionMain", "btnCloseOption");
            game.Until(() => !LwfHost.Shown("optionMain"), 100);
        }

        void WriteFriends()
        {
            File.WriteAllText(Path.Combine(UnityEngine.Application.persistentDataPath, "facebook.json"),
                "{\"id\": \"100000000001001\", \"friends\": [{\"id\": \"100000000002002\", \"installed\": true}, {\"id\": \"100000000003003\"}]}");
        }

        /// <summary>A touch on the middle of the first row of a friend list, whose touches are shifted by (diffX, 320) less half the screen.</summary>
        void TouchFirstRow(object scroll, string rows, string lwf, float diffX)
        {
            object row = TrainingCentreAndLordTests.Cards(scroll, rows).First();
            TrainingCentreAndLordTests.TouchCard(game, scroll, TrainingCentreAndLordTests.Get(row, "getBtnSize"), "_target", lwf, ".btnBase",
                (float)System.Math.Floor((float)TrainingCentreAndLordTests.Field(scroll, "_width") / 2) - diffX, (float)System.Math.Floor((float)TrainingCentreAndLordTests.Field(scroll, "_height") / 2) - 320);
        }

        [Fact]
        public void SignedInTheFriendListShowsTheRivalWhoIsVisitedFromIt()
        {
            WriteFriends();
            lock (game.Host.Server.State.Lock)
            {
                game.Host.Server.State.Player["player"]["facebook_uid"] = 0L;
            }
            ToggleFacebook();
            game.Until(() => (long)game.Host.Server.State.Player["player"]["facebook_uid"] == 100000000001001, 100);
            Jobs24To29Tests.OpenMenu(game, "btnFriendUIExpand");
            game.Until(() => LwfHost.Buttons("friendList").Any(b => b.EndsWith(".btnBase")), 300);
            game.Frames(30);
            object scroll = TrainingCentreAndLordTests.Field(TrainingCentreAndLordTests.WindowView("FriendList"), "_scroll");
            object row = TrainingCentreAndLordTests.Cards(scroll, "_visibleUnitList").Single();
            Assert.Equal(2002UL, TrainingCentreAndLordTests.Get(row, "getPlayerId"));
            TouchFirstRow(scroll, "_visibleUnitList", "friendList", 513);
            game.Tap("friendList", "btnVisitFriendList");
            Jobs14To18Tests.Until(game, () => LwfHost.Shown("anotherField"), 600);
            Assert.Equal("Rival", AnimalMain.Instance.UserData.GetPlayerName());
            Jobs14To18Tests.Send(game, "anotherField", "BACK_HOME_AnotherFieldEvent");
            Jobs14To18Tests.Until(game, () => Jobs14To18Tests.AtHome() && AnimalMain.Instance.UserData.GetPlayerName() == "Player", 900);
            ToggleFacebook();
            Assert.False(AnimalMain.Instance.UserData.IsFacebookLoggedIn());
        }

        [Fact]
        public void FriendInvitedFromThePrivateLobbyIsSentToTheServer()
        {
            WriteFriends();
            ToggleFacebook();
            Jobs15MultiTests.OpenAbyssGate(game);
            game.Tap("lobbySelectDialog", "btnPrivateLobbySelect");
            game.Until(() => LwfHost.Buttons("lobby").Contains("_root.target.lobby.stageInfo.btnReadyLobby.btn") && !ViewEngine.GetInstance().IsInteractionBlocked, 300);
            ulong lobbyId = game.Host.Server.State.Lobbies.Keys.Single();
            game.Tap("lobby", "btnInviteFriendLobby");
            game.Until(() => LwfHost.Buttons("inviteFriendToMulti").Any(b => b.EndsWith(".btnBase")), 300);
            game.Frames(30);
            object scroll = TrainingCentreAndLordTests.Field(TrainingCentreAndLordTests.Field(ViewEngine.GetInstance().GetUIController<object>("windowBase2"), "view"), "_scroll");
            TouchFirstRow(scroll, "_visibleUnitList", "inviteFriendToMulti", 569);
            game.Tap("inviteFriendToMulti", "btnInviteInviteFriendToMulti");
            game.Until(() => !LwfHost.Shown("inviteFriendToMulti"), 300);
            lock (game.Host.Server.State.Lock)
            {
                LitJson.JsonData invite = game.Host.Server.State.LobbyInvites.Single();
                Assert.Equal((long)lobbyId, (long)invite["lobby_id"]);
                Assert.Equal(2002L, (long)invite["player_ids"][0]);
            }
            game.Tap("windowBase", "btnBackWindowBase");
            game.Until(() => game.Host.Server.State.Lobbies.Count == 0, 300);
            game.Tap("lobbySelectDialog", "btnCloseLobbySelect");
            game.Tap("battleMap", "btnCloseBattleMap");
            Jobs14To18Tests.Until(game, Jobs14To18Tests.AtHome, 600);
            ToggleFacebook();
        }
    }
}
