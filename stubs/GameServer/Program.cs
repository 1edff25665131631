// Stands in for the game server: starts GameServerHost on 127.0.0.1 until Ctrl+C.
using System;
using System.Threading;

namespace Beltato.GameServer
{
    public static class Program
    {
        public static int Main(string[] p_args)
        {
            int port = 5080;
            string envPort = Environment.GetEnvironmentVariable("BELTATO_SERVER_PORT");
            if (!string.IsNullOrEmpty(envPort))
                port = int.Parse(envPort);
            for (int i = 0; i + 1 < p_args.Length; i++)
            {
                if (p_args[i] == "--port")
                    port = int.Parse(p_args[i + 1]);
            }

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (p_sender, p_eventArgs) => { p_eventArgs.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (p_sender, p_eventArgs) => stop.Set();
            using (GameServerHost.Start(port, null))
            {
                Console.WriteLine("Game server stand-in listening on http://127.0.0.1:" + port + "/");
                stop.Wait();
            }
            return 0;
        }
    }
}
