using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LWF.Host;
using UnityPlayer;
using Xunit;
using Xunit.Abstractions;

// The game runs on the Unity stand-in's static scene: one game per test process, one test at a time,
// and the tests that play it (collections "Play NN", in that order) after those that call the program's parts directly.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Susanoo.Tests.PlayLast", "Susanoo.Tests")]

namespace Susanoo.Tests
{
    public sealed class PlayLast : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(c => c.DisplayName.StartsWith("Play ") ? c.DisplayName : "");
        }
    }

    /// <summary>
    /// The program as the player stand-in starts it (scene, frames, server stand-in in-process),
    /// driven the way a person would: pressing buttons and letting the timeline fire its events.
    /// </summary>
    public sealed class Game : IDisposable
    {
        static Game current;
        readonly Log log = new Log();
        public Host Host { get; private set; }

        Game()
        {
            Console.SetOut(log);
            string data = Path.Combine(Path.GetTempPath(), "susanoo-tests-" + Guid.NewGuid().ToString("N"));
            Host = new Host(data, null);
        }

        /// <summary>The game of the test process, wherever it is.</summary>
        public static Game Current
        {
            get { return current; }
        }

        /// <summary>The game at its home screen, started once per test process.</summary>
        public static Game AtHome()
        {
            if (current == null)
            {
                current = new Game();
                current.Start();
            }
            // The test before may have left a window closing: wait for the home screen's state and input.
            current.Until(() => current.log.Last("[StateMachine:Building] ") == "[StateMachine:Building] StateWait"
                && !ViewEngine.GetInstance().IsInteractionBlocked, 600);
            return current;
        }

        /// <summary>First start: terms, title, then the home screen (Building.StateWait).</summary>
        void Start()
        {
            Tap("firstAgreementDialog", "btnStartFirstAgreementDialog");
            Until(() => LwfHost.Buttons("title").Contains("_root.btn"), 3000);
            Assert.True(LwfHost.Press("title", "_root.btn"));
            Assert.True(LwfHost.Fire("title", "gameStartTitle"));
            Until(() => log.Has("[StateMachine:Building] StateWait", 0), 3000);
        }

        /// <summary>A SubButton press: the press, then the event the press animation ends with.</summary>
        public void Tap(string lwf, string button)
        {
            Until(() => LwfHost.Buttons(lwf).Any(b => b.Contains("." + button + ".")), 3000);
            Assert.True(LwfHost.Press(lwf, "_root." + button + ".btn") || LwfHost.Press(lwf, LwfHost.Buttons(lwf).First(b => b.Contains("." + button + "."))));
            Until(() => LwfHost.Events(lwf).Contains("onPress" + button), 100);
            Assert.True(LwfHost.Fire(lwf, "onPress" + button));
            Frames(1);
        }

        /// <summary>A plain LWF button: waits until the screen shows it, presses it, runs a frame.</summary>
        public void Press(string lwf, string fullButtonName)
        {
            Until(() => LwfHost.Buttons(lwf).Contains(fullButtonName), 3000);
            Assert.True(LwfHost.Press(lwf, fullButtonName));
            Frames(1);
        }

        /// <summary>What the timeline does on reaching an event or label: waits until the screen listens for it.</summary>
        public void Fire(string lwf, string eventName)
        {
            Until(() => LwfHost.Events(lwf).Contains(eventName), 3000);
            Assert.True(LwfHost.Fire(lwf, eventName));
            Frames(1);
        }

        /// <summary>A line typed in the player, e.g. "server maintenance off".</summary>
        public void Line(string line)
        {
            Commands.Run(Host, line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>A typed touch on a button or movie of a screen (full name, as screens lists it), once the screen shows it.</summary>
        public void Touch(string lwf, string name)
        {
            Until(() => LwfHost.ScreenPoint(lwf, name) != null, 3000);
            Line("touch " + lwf + " " + name);
        }

        /// <summary>A typed touch at a screen point (Unity's pixels, y up).</summary>
        public void Touch(float x, float y)
        {
            Line(string.Format(System.Globalization.CultureInfo.InvariantCulture, "touch {0} {1}", x, y));
        }

        public void Frames(int n)
        {
            UnityEngine.Host.Player.RunFrames(n);
        }

        public void Until(Func<bool> condition, int maxFrames)
        {
            Assert.True(UnityEngine.Host.Player.RunUntil(condition, maxFrames), "not reached within " + maxFrames + " frames; last lines:\n" + log.Tail());
        }

        public bool Logged(string line)
        {
            return log.Has(line, 0);
        }

        /// <summary>A mark in what the program printed, for LoggedSince.</summary>
        public int LogMark()
        {
            return log.Count;
        }

        public bool LoggedSince(int mark, string line)
        {
            return log.Has(line, mark);
        }

        public int CountSince(int mark, string line)
        {
            return log.CountOf(line, mark);
        }

        public void Dispose()
        {
        }

        /// <summary>Keeps what the program prints, so a test can see where the state machines are.</summary>
        sealed class Log : TextWriter
        {
            readonly List<string> lines = new List<string>();
            readonly StringBuilder partial = new StringBuilder();

            public override Encoding Encoding { get { return Encoding.UTF8; } }

            public override void Write(char value)
            {
                lock (lines)
                {
                    if (value == '\n')
                    {
                        lines.Add(partial.ToString());
                        partial.Clear();
                    }
                    else if (value != '\r')
                    {
                        partial.Append(value);
                    }
                }
            }

            public int Count
            {
                get { lock (lines) { return lines.Count; } }
            }

            public bool Has(string line, int from)
            {
                lock (lines)
                {
                    return lines.IndexOf(line, from) >= 0;
                }
            }

            public int CountOf(string line, int from)
            {
                lock (lines)
                {
                    return lines.Skip(from).Count(l => l == line);
                }
            }

            public string Last(string prefix)
            {
                lock (lines)
                {
                    return lines.LastOrDefault(l => l.StartsWith(prefix));
                }
            }

            public string Tail()
            {
                lock (lines)
                {
                    return string.Join("\n", lines.Skip(Math.Max(0, lines.Count - 30)));
                }
            }
        }
    }
}
