using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Jalsato.Ville;
using LitJson;
using LWF.Host;
using Xunit;
using Data = Jalsato.Service.Susanoo.UserData.Data;
using Player = Jalsato.Service.Susanoo.UserData.Player;
using UnionNotification = Jalsato.Service.Susanoo.UserData.Player.UnionNotification;

namespace Susanoo.Tests
{
    // Notices (a lobby invitation accepted) and union notices of the info window; the options' switches, help with
    // the inquiry form (the store's xuid and unfinished-order queries), credit. An
    // animation from its archive.
    [Collection("Play 35")]
    public class NoticeOptionAndArchiveTests
    {
        readonly Game game = Game.AtHome();

        static Data UserData { get { return AnimalMain.Instance.UserData; } }

        JsonData Server(string list)
        {
            lock (game.Host.Server.State.Lock)
            {
                return game.Host.Server.State.Player[list];
            }
        }

        /// <summary>A touch on a button (btnMc, btnMcYes, btnMcNo) of the notice's row in the list (rows named by their place).</summary>
        void TouchNotice(ulong noticeId, string button)
        {
            int row = UserData.GetNoticeListFromCache().Select(n => n.NoticeId).ToList().IndexOf(noticeId);
            game.Until(() => !ViewEngine.GetInstance().IsInteractionBlocked, 300);
            game.Touch("notice", "_root.target.notice.scrollMaskSet.target.unit" + row + "." + button + ".btn");
        }

        void UntilState(int mark, string state)
        {
            game.Until(() => game.LoggedSince(mark, "[StateMachine:Building] " + state), 300);
        }

        void OpenInfo(int mark)
        {
            MissionFriendAndTutorialTests.OpenMenu(game, "btnInfoUIExpand");
            UntilState(mark, "StateNews");
        }

        void CloseWindow()
        {
            game.Until(() => !ViewEngine.GetInstance().IsInteractionBlocked, 300);
            game.Tap("windowBase", "btnCloseWindowBase");
            game.Until(() => !LwfHost.Shown("windowBase"), 300);
        }

        /// <summary>The information page shows the web page (its handlers are set with it).</summary>
        void Shows(string url)
        {
            game.Until(() => ViewEngine.GetInstance().GetCommonInformation() != null && (WebView.SharedInstance().Url ?? "").EndsWith(url), 300);
        }

        /// <summary>The page's close button: the event its art declares, as its timeline raises it.</summary>
        void CloseInformation()
        {
            int mark = game.LogMark();
            game.Fire("CommonInformation", "ClosePress");
            UntilState(mark, "StateOption");
            game.Until(() => ViewEngine.GetInstance().GetCommonInformation() == null, 300);
        }

        // Notice 14's row opens its page (webview_url), whose back key (its back button) leaves the list open.
        [Fact]
        public void NoticesAreListedAndADeclinedLobbyInvitationIsDeleted()
        {
            int mark = game.LogMark();
            OpenInfo(mark);
            Assert.Equal(new ulong[] { 14, 114 }, UserData.GetNoticeListFromCache().Select(n => n.NoticeId).Take(2));
            TouchNotice(14, "btnMc");
            Shows("about:blank");
            game.Until(() => !ViewEngine.GetInstance().IsInteractionBlocked, 300);
            game.Line("key escape");
            game.Until(() => ViewEngine.GetInstance().GetCommonInformation() == null && WebView.Shown == null && LwfHost.Shown("notice"), 300);
            int listed = Server("announce_notifications").Count;
            TouchNotice(114, "btnMcNo");
            game.Until(() => Server("announce_notifications").Count == listed - 1, 300);
            Assert.DoesNotContain(114UL, UserData.GetNoticeListFromCache().Select(n => n.NoticeId));
            CloseWindow();
        }

        // From a notice: the rival's lobby invitation accepted joins his lobby; the player's leave keeps it his.
        [Fact]
        public void AcceptedLobbyInvitationJoinsTheRivalsLobbyAndLeavingKeepsItHis()
        {
            int mark = game.LogMark();
            OpenInfo(mark);
            TouchNotice(9550, "btnMcYes");
            game.Until(() => LwfHost.Buttons("lobby").Contains("_root.target.lobby.stageInfo.btnReadyLobby.btn") && !ViewEngine.GetInstance().IsInteractionBlocked, 300);
            string name;
            bool mine;
            game.Until(() => UserData.TryGetPlayerNameAndCheckMyself(2002, out name, out mine) && name == "Rival", 300);
            System.Func<string, string, bool> shows = (text, value) => LwfHost.Texts("lobby").Any(t => t.name == text && t.text == value);
            game.Until(() => shows("txtNameSelf", "Player") && shows("txtName", "Rival"), 300);
            mark = game.LogMark();
            game.Tap("windowBase", "btnCloseWindowBase");
            UntilState(mark, "StateWait");
            var server = game.Host.Server.State;
            game.Until(() => { lock (server.Lock) { return server.Lobbies[9551]["players"].Count == 1; } }, 300);
            lock (server.Lock)
            {
                Assert.Equal("2002", server.Lobbies[9551]["players"][0]["id"].ToString());
                // The rival's leave ends his lobby.
                GameServer.RtsCommands.Guest(server, 9551, 2002, 3);
            }
        }

        // An invitation to a lobby no longer held: the join is refused with its toast, the player is back home.
        [Fact]
        public void InvitationToALobbyGoneIsRefusedAndLeavesThePlayerAtHome()
        {
            int mark = game.LogMark();
            OpenInfo(mark);
            Toast.SharedInstance().ClearMessages();
            TouchNotice(9552, "btnMcYes");
            UntilState(mark, "StateMultiplayLobby");
            mark = game.LogMark();
            UntilState(mark, "StateWait");
            Assert.Equal("The lobby could not be joined.", AlertToastTests.Toasts()[0]);
            Assert.False(LwfHost.Shown("lobby"));
        }

        [Fact]
        public void OptionSwitchesAreKeptAndHelpOpensTheInquiryFormWithTheStoresAnswers()
        {
            int mark = game.LogMark();
            MissionFriendAndTutorialTests.OpenMenu(game, "btnOptionUIExpand");
            UntilState(mark, "StateOption");
            game.Until(() => !ViewEngine.GetInstance().IsInteractionBlocked, 300);
            // The switches of SE, BGM and notices (rows at y 250, 330, 410 of the 640-high option screen; a touch's y counts from the
            // bottom): a touch on each turns it off, a second on.
            System.Action touchSwitches = () => { foreach (int y in new[] { 250, 330, 410 }) { game.Touch(790, 640 - y); } };
            var settings = Settings.SharedInstance();
            touchSwitches();
            game.Until(() => !(settings.AllowSE || settings.AllowBGM || settings.AllowNotice), 100);
            Assert.Equal(0, UnityEngine.PlayerPrefs.GetInt(Jalsato.Service.Susanoo.SusanooConstants.PREFS_CONFIG_BGM, 1));
            touchSwitches();
            game.Until(() => settings.AllowSE && settings.AllowBGM && settings.AllowNotice, 100);

            game.Tap("optionMain", "btnHelpOption");
            UntilState(mark, "StateHelp");
            Shows("htdocs/help/");
            // The help page's contact link: help closes, a blank page waits for the store's answers.
            WebView.SharedInstance().CallHandler("system.ShowInquiry", new Hashtable());
            UntilState(mark, "StateInquiry");
            Shows("about:blank");
            CloseInformation();

            game.Tap("optionMain", "btnCreditOption");
            UntilState(mark, "StateCredit");
            Shows("htdocs/credit/");
            CloseInformation();
            game.Tap("optionMain", "btnCloseOption");
            game.Until(() => !LwfHost.Shown("optionMain"), 300);
        }

        [Fact]
        public void AnimationIsShownFromItsArchiveAndOneWithoutArchiveNever()
        {
            LWF.LWF arrow = null, missing = null;
            LwfLoader.Load("arrow", "archiveAnimation", l => arrow = l);
            LwfLoader.Load("noSuchScreen", "archiveAnimation", l => missing = l);
            game.Until(() => arrow != null, 300);
            game.Frames(30);
            Assert.Equal("arrow", arrow.name);
            Assert.Null(missing);
            Assert.False(LwfHost.Shown("PopupWindow"));
            UnityEngine.Object.Destroy(UnityEngine.GameObject.Find("archiveAnimation(arrow)"));
            UnityEngine.Object.Destroy(UnityEngine.GameObject.Find("archiveAnimation(noSuchScreen)"));
            game.Frames(1);
        }
    }

    // The present rules in Data.ReceiveAllPresent: a present expires at its closed_at; crystals
    // over 100000 in all are none of them taken.
    [Collection("Rules")]
    public class PresentRuleTests
    {
        static string Present(int id, int type, int quantity, long closedAt)
        {
            return "{\"player_present_id\":" + id + ",\"master_text_id\":200700001,\"type\":" + type + ",\"quantity\":" + quantity
                + ",\"checked\":false,\"opened_at\":0,\"closed_at\":" + closedAt + "}";
        }

        [Fact]
        public void ExpiredPresentIsDroppedAndCrystalsOverTheLimitAllStay()
        {
            Data data = GameFixture.NewData();
            GameFixture.Main(data);
            var player = (Player)typeof(Data).GetField("player", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(data);
            long now = data.GetServerTime();
            // Orb 2, crystal 3.
            player.present = Player.Present.Load(Jalsato.Ville.LitJson.JsonMapper.ToObject("[" + string.Join(",",
                Present(1, 2, 100, now), Present(2, 2, 50, now + 3600), Present(3, 3, 60000, 0), Present(4, 3, 40001, 0)) + "]"));
            long orb = data.GetPlayerOrb();
            List<string> messages;
            bool canReceiveCrystal;
            var left = data.ReceiveAllPresent(out messages, out canReceiveCrystal);
            Assert.False(canReceiveCrystal);
            Assert.Equal(new uint[] { 3, 4 }, left.Select(p => p.PresentId));
            Assert.EndsWith(": expired", Assert.Single(messages));
            Assert.Equal(orb + 50, data.GetPlayerOrb());
        }
    }
}
