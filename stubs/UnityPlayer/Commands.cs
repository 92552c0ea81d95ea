// Stand-in for the Unity player: the typed lines that stand for the touches, the timeline and the keyboard.
using System;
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
                    UnityEngine.Host.Player.KeyboardText = words.Length > 1 ? string.Join(" ", words, 1, words.Length - 1) : string.Empty;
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
                    host.RunFrames(1);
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

        static void Report(bool done, string[] words)
        {
            Console.WriteLine("player: " + string.Join(" ", words) + (done ? "" : " - not found"));
        }
    }
}
