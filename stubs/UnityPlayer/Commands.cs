// Stand-in for the Unity player: the typed lines that stand for the touches, the timeline and the keyboard.
using System;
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
                        Console.WriteLine("  buttons: " + string.Join(" ", LwfHost.Buttons(name)));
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
                    float x = float.Parse(words[1]);
                    float y = float.Parse(words.Length > 2 ? words[2].Split(' ')[0] : "0");
                    UnityEngine.Host.Player.SetTouch(x, y, TouchPhase.Began);
                    host.RunFrames(1);
                    UnityEngine.Host.Player.SetTouch(x, y, TouchPhase.Ended);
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

        static void Report(bool done, string[] words)
        {
            Console.WriteLine("player: " + string.Join(" ", words) + (done ? "" : " - not found"));
        }
    }
}
