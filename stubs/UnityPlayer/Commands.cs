// Stand-in for the Unity player: the typed lines that stand for the touches, the timeline, the keys and the IMGUI buttons.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using LWF.Host;
using UnityEngine;

namespace UnityPlayer
{
    public static class Commands
    {
        /// <summary>Runs one typed line; false on quit.</summary>
        public static bool Run(Host host, string[] words)
        {
            switch (words[0])
            {
                case "quit":
                    return false;
                case "frames":
                    host.RunFrames(words.Length > 1 ? int.Parse(words[1]) : 1);
                    break;
                case "screens":
                    foreach (string name in LwfHost.Names())
                    {
                        Console.WriteLine("screen " + name);
                        foreach (string button in LwfHost.Buttons(name))
                        {
                            Console.WriteLine("  button " + button + " at " + At(LwfHost.ScreenPoint(name, button)));
                        }
                        foreach (var t in LwfHost.Texts(name))
                        {
                            Console.WriteLine("  text " + t.movie + " " + t.name + " at " + At(LwfHost.ScreenPoint(name, t.movie)) + ": " + t.text.Replace("\n", "\\n"));
                        }
                        Console.WriteLine("  events: " + string.Join(" ", LwfHost.Events(name)));
                    }
                    if (WebView.Shown != null)
                    {
                        Console.WriteLine("webview " + WebView.Shown.Url);
                    }
                    PrintGui();
                    break;
                case "press":
                    Report(words.Length > 2 && LwfHost.Press(words[1], words[2]), words);
                    host.RunFrames(1);
                    break;
                case "fire":
                    Report(words.Length > 2 && LwfHost.Fire(words[1], words[2]), words);
                    host.RunFrames(1);
                    break;
                case "type":
                    UnityEngine.Host.Player.KeyboardText = Rest(words);
                    host.RunFrames(1);
                    break;
                case "touch":
                    // touch X Y, or touch LWF NAME: at the screen point screens shows for that button or movie.
                    float x;
                    Vector2? at = float.TryParse(words[1], out x)
                        ? new Vector2(x, float.Parse(words.Length > 2 ? words[2].Split(' ')[0] : "0"))
                        : words.Length > 2 ? LwfHost.ScreenPoint(words[1], words[2]) : null;
                    if (at == null)
                    {
                        Report(false, words);
                        break;
                    }
                    UnityEngine.Host.Player.SetTouch(at.Value.x, at.Value.y, TouchPhase.Began);
                    host.RunFrames(1);
                    UnityEngine.Host.Player.SetTouch(at.Value.x, at.Value.y, TouchPhase.Ended);
                    host.RunFrames(LiftFrames);
                    break;
                case "drag":
                    float[] p = Array.ConvertAll(Rest(words).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries), float.Parse);
                    UnityEngine.Host.Player.SetTouch(p[0], p[1], TouchPhase.Began);
                    host.RunFrames(1);
                    // The last step lifts: the finger leaves where it stops, no frame held still there.
                    for (int i = 1; i < DragFrames; i++)
                    {
                        UnityEngine.Host.Player.SetTouch(p[0] + (p[2] - p[0]) * i / DragFrames, p[1] + (p[3] - p[1]) * i / DragFrames, TouchPhase.Moved);
                        host.RunFrames(1);
                    }
                    UnityEngine.Host.Player.SetTouch(p[2], p[3], TouchPhase.Ended);
                    host.RunFrames(LiftFrames);
                    break;
                case "key":
                    KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), Rest(words), true);
                    UnityEngine.Host.Player.SetKey(key, true);
                    host.RunFrames(1);
                    UnityEngine.Host.Player.SetKey(key, false);
                    host.RunFrames(1);
                    break;
                case "gui":
                    Report(UnityEngine.Host.Player.PressGui(Rest(words)), words);
                    host.RunFrames(1);
                    break;
                case "page":
                    // page HANDLER KEY=VALUE ...: the shown web view's page script calls its handler with those values.
                    Hashtable args = new Hashtable();
                    foreach (string pair in (words.Length > 2 ? string.Join(" ", words, 2, words.Length - 2) : "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string[] kv = pair.Split(new[] { '=' }, 2);
                        args[kv[0]] = kv.Length > 1 ? kv[1] : string.Empty;
                    }
                    Report(words.Length > 1 && WebView.Shown != null && WebView.Shown.CallHandler(words[1], args), words);
                    host.RunFrames(1);
                    break;
                case "server":
                    Console.WriteLine("player: " + (host.Server == null ? "no server stand-in" : host.Server.State.Set(words.Length > 1 ? words[1] : "", words.Length > 2 ? words[2] : null)));
                    break;
                default:
                    Console.WriteLine("player: unknown command " + words[0]);
                    break;
            }
            return true;
        }

        static string At(Vector2? p)
        {
            return p == null ? "-" : p.Value.x.ToString("0.##", CultureInfo.InvariantCulture) + " " + p.Value.y.ToString("0.##", CultureInfo.InvariantCulture);
        }

        // A drag moves over this many frames, a third of a second: past BaseInput's drag threshold before it counts as a press.
        const int DragFrames = 10;

        // The frame a touch ends, then one without it: the input sees the finger lifted before a next line touches again.
        const int LiftFrames = 2;

        static string Rest(string[] words)
        {
            return words.Length > 1 ? string.Join(" ", words, 1, words.Length - 1) : string.Empty;
        }

        // What the last OnGUI pass drew, by drawing object; a label drawn again at once (a shadow) is listed once.
        static void PrintGui()
        {
            string owner = null;
            string last = null;
            List<UnityEngine.Host.GuiItem> items = UnityEngine.Host.Player.Gui;
            for (int i = 0; i < items.Count; i++)
            {
                UnityEngine.Host.GuiItem g = items[i];
                if (g.Owner != owner)
                {
                    owner = g.Owner;
                    Console.WriteLine("gui " + owner);
                }
                string line = "  " + g.Kind + (g.Kind == "button" ? " #" + i + " at " + g.Rect.x + "," + g.Rect.y + " " + g.Rect.width + "x" + g.Rect.height : "") + ": " + g.Text;
                if (line != last)
                {
                    Console.WriteLine(line);
                }
                last = line;
            }
        }

        static void Report(bool done, string[] words)
        {
            Console.WriteLine("player: " + string.Join(" ", words) + (done ? "" : " - not found"));
        }
    }
}
