using System;
using System.Collections.Generic;
using System.Linq;
using QuaviNex;
using Xunit;
using Player = UnityEngine.Host.Player;

namespace Susanoo.Tests
{
    // Payment results through GGLReceiver from the store stand-in (unpaid unless a test says otherwise).
    [Collection("Rules")]
    public class PaymentTests : IDisposable
    {
        readonly List<string> calls = new List<string>();

        public PaymentTests()
        {
            Sdk.JavaStandIns.RegisterAll();
            Payment.initialize("app", "secret", new Dictionary<string, string>());
            Payment.authorize("payload", () => calls.Add("authorized"), (c, d) => calls.Add("auth failed " + c));
            // The authorize answer arrives over the next two frames. Checking it here means every
            // test starts authorised with an empty call list.
            Player.RunFrames(2);
            Assert.Equal(new[] { "authorized" }, calls);
            calls.Clear();
        }

        public void Dispose()
        {
            // The paid flag lasts from one test to the next, so it is reset here.
            Sdk.Java.UnityPluginPayment.SetPaid(false);
        }

        void QueryOrder(string tag)
        {
            // Each call registers new callbacks, tagged for this query.
            Payment.queryOrder("crystal_100", o => calls.Add(tag + " ok"), (c, d) => calls.Add(tag + " failed " + c), o => calls.Add(tag + " caution"));
        }

        [Fact]
        public void UnpaidStoreFailsWithItsNumericCode()
        {
            QueryOrder("q");
            Player.RunFrames(2);
            Assert.Equal(new[] { "q failed 1" }, calls);
        }

        [Fact]
        public void OrderCallsExactlyOneOfOkAndCautionAndTheLastRegistrationWins()
        {
            Sdk.Java.UnityPluginPayment.SetPaid(true);
            QueryOrder("first");
            QueryOrder("second");
            Player.RunFrames(2);
            // Both answers go to the callbacks of the second query, which replaced those of the
            // first.
            Assert.Equal(new[] { "second ok", "second ok" }, calls);
            calls.Clear();
            QueryOrder("q");
            Player.SendMessage("GGLReceiver", "queryForOrder", "{\"RESULT\":\"SUCCESS\",\"DATA\":{\"purchase_id\":\"p\",\"product_id\":\"crystal_100\",\"need_caution\":true,\"receipt\":\"\",\"signature\":\"\"}}");
            Player.RunFrames(2);
            Assert.Equal(new[] { "q ok", "q caution" }, calls);
        }

        [Fact]
        public void OrderWithoutNeedCautionIsRefused()
        {
            // Order JSON without need_caution throws, and so does JSON that gives need_caution as
            // a string.
            Assert.Throws<NullReferenceException>(() => new Order("{\"purchase_id\":\"p\",\"product_id\":\"x\"}"));
            Assert.Throws<InvalidCastException>(() => new Order("{\"purchase_id\":\"p\",\"need_caution\":\"true\"}"));
        }

        [Fact]
        public void FailureCodeOnlyFromADigitString()
        {
            QueryOrder("q");
            Player.RunFrames(2);
            // The unpaid store's answer to the query is cleared first.
            calls.Clear();
            Player.SendMessage("GGLReceiver", "queryForOrder", "{\"RESULT\":\"FAILED\",\"DATA\":{\"code\":17,\"description\":\"d\"}}");
            Player.SendMessage("GGLReceiver", "queryForOrder", "{\"RESULT\":\"FAILED\",\"DATA\":{\"code\":\"17202\",\"description\":\"d\"}}");
            Player.RunFrames(2);
            // A numeric code gives 0; only the digit string is parsed.
            Assert.Equal(new[] { "q failed 0", "q failed 17202" }, calls);
        }

        [Fact]
        public void ConfirmIsTrueOnlyForTheStringTrue()
        {
            Sdk.Java.UnityPluginPayment.SetPaid(true);
            Action confirm = () => Payment.confirmPurchaseTransaction(ok => calls.Add("confirmed " + ok), (c, d) => calls.Add("failed " + c));
            // Before any submit, confirm answers False.
            confirm();
            Player.RunFrames(2);
            Payment.submit(new Order("{\"purchase_id\":\"p\",\"product_id\":\"x\",\"need_caution\":false,\"receipt\":\"\",\"signature\":\"\"}"), () => calls.Add("submitted"), (c, d) => calls.Add("submit failed"));
            Player.RunFrames(2);
            // After the submit, confirm answers True once, then False again.
            confirm();
            Player.RunFrames(2);
            confirm();
            // A JSON boolean true in the message also gives False.
            Player.SendMessage("GGLReceiver", "confirmPurchaseTransaction", "{\"RESULT\":\"SUCCESS\",\"DATA\":{\"status\":true}}");
            Player.RunFrames(2);
            Assert.Equal(new[] { "confirmed False", "submitted", "confirmed True", "confirmed False", "confirmed False" }, calls);
        }
    }

    // The modal alert and the toast stack, timed by Time.time.
    [Collection("Rules")]
    public class AlertToastTests
    {
        static int Seconds(float s)
        {
            // Rounds up, so the frames always cover at least s seconds.
            return (int)Math.Ceiling(s / Player.FrameTime);
        }

        [Fact]
        public void AlertIgnoresShowWhileVisibleAndClosesAfterItsDuration()
        {
            var alert = Alert.SharedInstance();
            var closed = new List<string>();
            alert.Show("first", 1f, () => closed.Add("first"));
            // This call is ignored because the first alert is still showing, and its callback
            // never runs.
            alert.Show("second", 0f, () => closed.Add("second"));
            Player.RunFrames(Seconds(0.5f));
            Assert.True(alert.visible);
            // After 1.2 s in total, the 1 s alert has closed and only its own callback has run.
            Player.RunFrames(Seconds(0.7f));
            Assert.False(alert.visible);
            Assert.Equal(new[] { "first" }, closed);
        }

        /// <summary>The toasts the last GUI pass showed, newest first: each is drawn as its shadow, then its text.</summary>
        internal static List<string> Toasts()
        {
            // Odd positions among the toast draws are the texts.
            return Player.Gui.Where(g => g.Owner == "Toast").Where((g, i) => i % 2 == 1).Select(g => g.Text).ToList();
        }

        [Fact]
        public void ToastsExpireAfterFiveSecondsAndClearEmpties()
        {
            var toast = Toast.SharedInstance();
            toast.ClearMessages();
            toast.PopupMessage("a");
            Player.RunFrames(Seconds(2f));
            toast.PopupMessage("b");
            Player.RunFrame();
            Assert.Equal(new[] { "b", "a" }, Toasts());
            // By now "a" is about 5.2 s old and gone, while "b" is about 3.2 s old and kept.
            Player.RunFrames(Seconds(3.2f));
            Assert.Equal(new[] { "b" }, Toasts());
            toast.PopupMessage("c");
            toast.ClearMessages();
            Player.RunFrame();
            Assert.Empty(Toasts());
            // Clearing also deactivates the toast object.
            Assert.False(toast.gameObject.activeSelf);
        }
    }
}
