// Stands in for the game server: runs it alone on 127.0.0.1 until Enter is pressed.
using System;

namespace GameServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 0;
			Server server = new Server();
			server.Start(port);
			Console.WriteLine("GameServer " + server.Url + " rest " + server.Url + "rest/ rts 127.0.0.1:" + server.RtsPort);
			if (Console.ReadLine() == null) {
				System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
			}
			server.Stop();
		}
	}
}
