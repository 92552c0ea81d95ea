using System.IO;
using System.Linq;
using LWF.Host;
using Xunit;

namespace Susanoo.Tests
{
    // Friends through the Facebook stand-in (its data: <persistentDataPath>/facebook.json).
    [Collection("Play 42")]
    public class FacebookFriendTests
    {
        /// <summary>
        /// Each test instance gets the process's single game, waited back to its home screen with
        /// input free.
        /// </summary>
        readonly Game game = Game.AtHome();

        /// <summary>The Facebook button of the options (signs in, or out when signed in), then the options close.</summary>
        void ToggleFacebook()
        {
            MissionFriendAndTutorialTests.OpenMenu(game, "btnOptionUIExpand");
            // The button toggles, so the state before the touch is kept. The wait below ends when
            // sign-in flips either way, within at most 100 frames.
            bool signedIn = AnimalMain.Instance.UserData.IsFacebookLoggedIn();
            // The switch (80 x 90) shows its top below the roll's last row.
            UnityEngine.Vector2 facebook = UnionRankingAndInfoTests.AtRest(game, "optionMain", "_root.scroll.scrollMaskSet.inRoll.btnFacebookOption");
            // x + 40 is the middle of the 80-wide switch. The 5-pixel offset in y keeps the touch
            // on the part of it that shows.
            game.Touch(facebook.x + 40, facebook.y - 5);
            game.Until(() => AnimalMain.Instance.UserData.IsFacebookLoggedIn() != signedIn, 100);
            game.Tap("optionMain", "btnCloseOption");
            game.Until(() => !LwfHost.Shown("optionMain"), 100);
        }

        void WriteFriends()
        {
            // Of the two friends, only the first is marked installed, so the friend lists show one
            // row.
            File.WriteAllText(Path.Combine(UnityEngine.Application.persistentDataPath, "facebook.json"),
                "{\"id\": \"100000000001001\", \"friends\": [{\"id\": \"100000000002002\", \"installed\": true}, {\"id\": \"100000000003003\"}]}");
        }

        [Fact]
        public void SignedInTheFriendListShowsTheRivalWhoIsVisitedFromIt()
        {
            WriteFriends();
            lock (game.Host.Server.State.Lock)
            {
                // The uid is zeroed first, so the wait below can only pass once sign-in has sent
                // the account's id from facebook.json to the server.
                game.Host.Server.State.Player["player"]["facebook_uid"] = 0L;
            }
            ToggleFacebook();
            game.Until(() => (long)game.Host.Server.State.Player["player"]["facebook_uid"] == 100000000001001, 100);
            MissionFriendAndTutorialTests.OpenMenu(game, "btnFriendUIExpand");
            UnionRankingAndInfoTests.TouchRow(game, "friendList", "txtUserName", "Rival", ".btnMc.btn");
            // The one friend who plays is listed.
            Assert.Equal(new[] { "Rival" }, LwfHost.Texts("friendList").Where(t => t.name == "txtUserName").Select(t => t.text));
            game.Tap("friendList", "btnVisitFriendList");
            BattleAndVisitTests.Until(game, () => LwfHost.Shown("anotherField"), 600);
            Assert.Equal("Rival", AnimalMain.Instance.UserData.GetPlayerName());
            // Back home as the leader of a union of his own (the server's), he invites the rival from the list, which then closes.
            var player = game.Host.Server.State.Player["player"];
            lock (game.Host.Server.State.Lock)
            {
                var union = game.Host.Server.State.Unions[3002] = GameServer.RtsCommands.Union(game.Host.Server.State, 3002);
                union["leader_id"] = (long)player["player_id"];
                player["union_id"] = 3002;
            }
            game.Tap("anotherField", "btnBackHomeAnotherField");
            BattleAndVisitTests.Until(game, () => BattleAndVisitTests.AtHome() && AnimalMain.Instance.UserData.GetPlayerName() == "Player", 900);
            MissionFriendAndTutorialTests.OpenMenu(game, "btnFriendUIExpand");
            UnionRankingAndInfoTests.TouchRow(game, "friendList", "txtUserName", "Rival", ".btnMc.btn");
            // The mark limits the log check to lines printed after the invite, so an earlier
            // StateFriends line can't end the wait.
            int mark = game.LogMark();
            UnionRankingAndInfoTests.TouchAtRest(game, "friendList", "_root.target.friendList.scrollListFriendList.playerMenu.scrollMaskSet.btnInviteFriendList.btn");
            game.Fire("friendList", "onPressbtnInviteFriendList");
            game.Until(() => game.LoggedSince(mark, "[StateMachine:Building] StateFriends") && !ViewEngine.GetInstance().IsInteractionBlocked, 300);
            game.Tap("windowBase", "btnCloseWindowBase");
            game.Until(() => !LwfHost.Shown("friendList") && BattleAndVisitTests.AtHome(), 300);
            lock (game.Host.Server.State.Lock)
            {
                // The union is undone so that the player has no union again for the tests after
                // this one.
                player["union_id"] = 0;
                game.Host.Server.State.Unions.Remove(3002);
            }
            ToggleFacebook();
            Assert.False(AnimalMain.Instance.UserData.IsFacebookLoggedIn());
        }

        [Fact]
        public void FriendsFetchedFromTheSignInCallbackArrive()
        {
            WriteFriends();
            var data = AnimalMain.Instance.UserData;
            bool? fetched = null;
            // The friend fetch is started from inside the sign-in callback. fetched stays null
            // until the fetch's own callback runs, so the wait tells a missing reply from a failed
            // one.
            data.FacebookLogin((signedIn, error) => data.FacebookGetFriends(false, (success, friendsError) => fetched = success));
            game.Until(() => fetched != null, 100);
            data.FacebookLogout();
            Assert.True(fetched);
        }

        [Fact]
        public void FriendInvitedFromThePrivateLobbyIsSentToTheServer()
        {
            WriteFriends();
            ToggleFacebook();
            CoopLobbyBattleTests.OpenAbyssGate(game);
            game.Tap("lobbySelectDialog", "btnPrivateLobbySelect");
            game.Until(() => LwfHost.Buttons("lobby").Contains("_root.target.lobby.stageInfo.btnReadyLobby.btn") && !ViewEngine.GetInstance().IsInteractionBlocked, 300);
            // The private lobby is the server's only one, so its key is the id the invite must
            // carry.
            ulong lobbyId = game.Host.Server.State.Lobbies.Keys.Single();
            game.Tap("lobby", "btnInviteFriendLobby");
            UnionRankingAndInfoTests.TouchRow(game, "inviteFriendToMulti", "txtUserName", "Rival", ".btnMc.btn");
            game.Tap("inviteFriendToMulti", "btnInviteInviteFriendToMulti");
            game.Until(() => !LwfHost.Shown("inviteFriendToMulti"), 300);
            lock (game.Host.Server.State.Lock)
            {
                LitJson.JsonData invite = game.Host.Server.State.LobbyInvites.Single();
                Assert.Equal((long)lobbyId, (long)invite["lobby_id"]);
                // 2002 is the player id the other tests give the rival, the friend picked in the
                // invite dialog.
                Assert.Equal(2002L, (long)invite["player_ids"][0]);
            }
            game.Tap("windowBase", "btnBackWindowBase");
            // Backing out of the lobby removes it on the server. The dialogs then close back to
            // home, and the second toggle signs out.
            game.Until(() => game.Host.Server.State.Lobbies.Count == 0, 300);
            game.Tap("lobbySelectDialog", "btnCloseLobbySelect");
            game.Tap("battleMap", "btnCloseBattleMap");
            BattleAndVisitTests.Until(game, BattleAndVisitTests.AtHome, 600);
            ToggleFacebook();
        }
    }
}
