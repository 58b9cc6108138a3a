// Stand-in for the game's REST server, spec CDN and coupon server: the program's start. Listens on
// 127.0.0.1 at the port from the first argument or GAME_SERVER_PORT (default 5080) until killed.
using System;
using System.Threading;

namespace ServerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string text = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
            int port;
            if (!int.TryParse(text, out port))
                port = 5080;

            GameServer server = GameServer.Start(port);
            Console.WriteLine("Server stand-in listening on " + server.BaseUrl);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
