// Stand-in for the Unity player: the console program that starts the game and takes the player's typed lines.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityPlayer
{
    /// <summary>
    /// Usage: UnityPlayer [--data DIR] [--server URL] [--frames N] [--player new]
    /// Lines on standard input:
    ///   frames N              run N frames (default 1)
    ///   screens               list the open LWF screens: buttons and texts with the screen points a touch takes, events; then what OnGUI drew
    ///   press LWF BUTTON      press a button of an open screen
    ///   fire LWF EVENT        fire an event of an open screen
    ///   type TEXT             type TEXT into the open keyboard and close it
    ///   touch X Y             touch the screen at X,Y for one frame
    ///   touch LWF NAME        touch the screen at the point screens shows for that button or movie
    ///   drag X1 Y1 X2 Y2      touch at X1,Y1, move to X2,Y2 over 10 frames, lift
    ///   key NAME              hold a key (escape: the back key) for one frame, then release it
    ///   gui TEXT|#N           press the OnGUI button drawn with TEXT, or number N of screens, in the next pass
    ///   server NAME [VALUE]   set a state of the server stand-in (GameServer.GameState.Set)
    ///   quit
    /// </summary>
    public static class Program
    {
        [DllImport("libc")]
        static extern void _exit(int status);

        public static int Main(string[] args)
        {
            string data = Path.Combine(Path.GetTempPath(), "susanoo-player");
            string server = null;
            int frames = 0;
            string player = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--data": data = args[i + 1]; break;
                    case "--server": server = args[i + 1]; break;
                    case "--frames": frames = int.Parse(args[i + 1]); break;
                    case "--player": player = args[i + 1]; break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }
            Host host = new Host(data, server);
            Console.WriteLine("player: data " + data + ", server " + host.ServerUrl);
            if (player != null)
            {
                Commands.Run(host, new[] { "server", "player", player });
            }
            host.RunFrames(frames);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                try
                {
                    if (!Commands.Run(host, words))
                    {
                        break;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("player: " + e.Message);
                }
            }
            host.Stop();
            // The game's worker threads (archive loader, downloader) are foreground threads that
            // wait for work; the player ended the process without waiting for them.
            Console.Out.Flush();
            _exit(0);
            return 0;
        }
    }
}
