/*
 * Tests the HTTP command layer. Command classes derive their endpoints from their names and handle
 * server replies by status. The communication engine posts queued commands to a local
 * HttpListener. A background thread serves that listener: it records each request's path and
 * decoded body, then answers with the reply field, or with status 0 while failures remain. Tests
 * run game frames until requests or callbacks arrive. Dispose tears down the engine and tutorial
 * singletons and closes the listener, which ends the serving thread.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Jalsato.Service.Susanoo;
using Jalsato.Service.Susanoo.ServerAPI;
using Jalsato.Ville.LitJson;
using Xunit;

namespace Susanoo.Tests
{
    // The HTTP command layer (ServerAPI, SusanooCommunicationEngine).
    [Collection("Rules")]
    public class CommandTests
    {
        [Fact]
        public void EndPointComesFromTheClassName()
        {
            // Each capitalised word of the class name becomes one lowercase path segment:
            // PlayerFieldLordSkillReset gives player/field/lord/skill/reset.
            Assert.Equal("player/field/all", new PlayerFieldAll().EndPoint);
            Assert.Equal("player/field/lord/skill/reset", new PlayerFieldLordSkillReset().EndPoint);
        }

        [Fact]
        public void StatusZeroAsksForARetryAndLeavesTheResponseUnset()
        {
            var command = new PlayerFieldAll();
            command.OnReceive("{\"status\":0}", "");
            Assert.True(command.ShouldRetry);
            Assert.Null(command.response);
        }

        [Fact]
        public void StatusOneParsesOrHandsOverAndCountsCompletedMissions()
        {
            GameFixture.Main(GameFixture.NewData());
            int lord, rune, before, after, info, log;
            // The third count is the completed-mission badge.
            AnimalMain.Instance.UserData.GetNewBadgeNum(out lord, out rune, out before, out info, out log);
            var parsed = new PlayerFieldAll();
            parsed.OnReceive("{\"status\":1,\"mission_complete\":2}", "");
            Assert.NotNull(parsed.response);
            string handed = null;
            // When onReceive is set, the raw reply goes to it and response stays null.
            var handler = new PlayerFieldAll { onReceive = json => handed = json };
            handler.OnReceive("{\"status\":1}", "");
            Assert.Equal("{\"status\":1}", handed);
            Assert.Null(handler.response);
            AnimalMain.Instance.UserData.GetNewBadgeNum(out lord, out rune, out after, out info, out log);
            // Only the first reply carried mission_complete, so the count rises by exactly 2.
            Assert.Equal(before + 2, after);
        }

        [Fact]
        public void MaintenanceMissingOrUnknownStatusThrows()
        {
            GameFixture.Main(null);
            // Status 2 throws and also flags maintenance on the game.
            Assert.Throws<SusanooException>(() => new PlayerFieldAll().OnReceive("{\"status\":2,\"message\":\"m\"}", ""));
            Assert.True(AnimalMain.Instance.IsMaintenance);
            Assert.Throws<ApplicationException>(() => new PlayerFieldAll().OnReceive("{}", ""));
            Assert.Throws<ApplicationException>(() => new PlayerFieldAll().OnReceive("{\"status\":7}", ""));
        }

        [Fact]
        public void ResourceCommandCarriesBalancesBeforeAndAfter()
        {
            var data = GameFixture.NewData();
            GameFixture.Main(data);
            long materia = data.GetPlayerMateria();
            var command = new PlayerFieldLordSkillReset();
            // Say materia is 100. Construction recorded 100 as before, UpdateAfter records 70 as
            // after, and AddMateria(5) lifts them to 105 and 75.
            data.Materia.Set(materia - 30);
            command.UpdateAfter();
            command.AddMateria(5);
            JsonData payload = JsonMapper.ToObject(command.RequestPayload());
            Assert.Equal(materia + 5, (long)payload["materia_before"]);
            Assert.Equal(materia - 25, (long)payload["materia_after"]);
            // Crystal is untouched, so its before and after values match.
            Assert.Equal((long)payload["crystal_before"], (long)payload["crystal_after"]);
        }
    }

    // The engine against a local HTTP listener standing for the game server.
    [Collection("Rules")]
    public class CommunicationEngineTests : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly List<string> received = new List<string>();
        string reply = "{\"status\":1}";
        int failures;

        public CommunicationEngineTests()
        {
            // Binding to port 0 lets the system pick a free port, which is then released and given
            // to the HttpListener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string root = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(root);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            // Points the game's API root at the listener.
            GameFixture.Main(GameFixture.NewData()).APIRoot = root;
        }

        void Serve()
        {
            try
            {
                while (true)
                {
                    // GetContext blocks until a request arrives. It throws once Dispose closes the
                    // listener, and the empty catch then ends the thread.
                    var context = listener.GetContext();
                    string body = new System.IO.StreamReader(context.Request.InputStream).ReadToEnd();
                    // The lock is needed because this thread adds while the test thread reads.
                    lock (received)
                    {
                        // "+" is turned back into a space before unescaping, as form encoding
                        // requires, so bodies compare as plain JSON text.
                        received.Add(context.Request.Url.AbsolutePath + " " + Uri.UnescapeDataString(body.Replace("+", " ")));
                    }
                    // While failures is above zero, each request uses one up and gets status 0;
                    // after that the reply field is sent.
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(failures-- > 0 ? "{\"status\":0}" : reply);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        int Count()
        {
            lock (received)
            {
                return received.Count;
            }
        }

        void RunFrames(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                UnityEngine.Host.Player.RunFrame();
                // The pause gives the listener thread time to answer between frames.
                Thread.Sleep(5);
            }
        }

        public void Dispose()
        {
            SusanooCommunicationEngine.DestroyInstance();
            UnityEngine.Object.Destroy(TutorialEngine.Instance.gameObject);
            // Runs one frame so that Unity's Destroy, which takes effect at the end of the frame,
            // completes before the listener closes.
            UnityEngine.Host.Player.RunFrame();
            listener.Close();
        }

        /// <summary>
        /// A tutorial with a fixed scene, put into TutorialEngine so that the engine counts as
        /// busy.
        /// </summary>
        class HeldTutorial : Jalsato.Service.Susanoo.Tutorial.TutorialBase
        {
            public override Jalsato.Service.Susanoo.UserData.Tutorial.Scene Scene
            {
                get { return Jalsato.Service.Susanoo.UserData.Tutorial.Scene.Building1; }
            }
        }

        [Fact]
        public void DuringTheTutorialOnlyItsCommandsAreSent()
        {
            // TutorialEngine is busy while it holds a tutorial (its Load needs the tutorial's UI).
            typeof(TutorialEngine).GetField("tutorial", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(TutorialEngine.Instance, new HeldTutorial());
            var engine = SusanooCommunicationEngine.GetInstance();
            engine.AddCommand(new PlayerFieldLordSkillReset { onReceive = j => { } });
            engine.AddCommand(new PlayerFieldAll { onReceive = j => { } });
            engine.AddCommand(new PlayerMissionStatus { onReceive = j => { } });
            // Waits for two requests, then runs 100 more frames so that a third request, if one
            // were sent, would be counted.
            GameFixture.RunUntil(() => Count() >= 2);
            RunFrames(100);
            lock (received)
            {
                // The lord skill reset, though queued first, is not sent while the tutorial is
                // held.
                Assert.Equal(2, received.Count);
                Assert.StartsWith("/player/field/all payload=", received[0]);
                Assert.StartsWith("/player/mission/status payload=", received[1]);
            }
        }

        // The fourth failure would end in ErrorEngine.Fatal, which the running game would show; the fourth try succeeds.
        [Fact]
        public void StatusZeroIsRetriedUpToThreeTimes()
        {
            // The first three requests get status 0 and the fourth gets the normal reply.
            failures = 3;
            string handled = null;
            SusanooCommunicationEngine.GetInstance().AddCommand(new PlayerFieldAll { onReceive = json => handled = json });
            GameFixture.RunUntil(() => handled != null);
            Assert.Equal(reply, handled);
            lock (received)
            {
                Assert.Equal(4, received.Count);
                for (int i = 0; i < 4; i++)
                {
                    // Each try carries its own number, 0 to 3.
                    Assert.Contains("\"retry_count\":" + i, received[i]);
                }
            }
        }

        [Fact]
        public void EachServerMessageIsToastedOnce()
        {
            var data = AnimalMain.Instance.UserData;
            // Zero counts and the current server time keep the reply from raising any badges.
            string badge = "\"status\":1,\"server_time\":" + data.GetServerTime() + ",\"present_count\":0,\"union_notification_count\":0,\"announce_notification_count\":0,\"mission_complete_total\":0";
            Toast.SharedInstance().ClearMessages();
            reply = "{" + badge + ",\"message\":[{\"id\":1,\"text\":\"a\"}]}";
            data.UpdateAll();
            RunFrames(40);
            // The same message id comes back on the second update, and no second toast appears.
            data.UpdateAll();
            RunFrames(40);
            Assert.Equal(new[] { "a" }, AlertToastTests.Toasts());
        }
    }
}
