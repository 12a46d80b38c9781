// Program: the console entry of the stand-in server (see StandInServer.cs). It is a plain stand-in
// for the game's servers, written from the client's callers: only the replies the jobs need, no
// persistence, no matchmaking beyond join-or-create.
//   dotnet run --project stubs/Server -- [port] [--host H] [--refuse-custom-auth]
// Defaults: port 5055 (resolver; proxy = port+1, room = port+2, TCP and UDP), host "localhost".
using System;
using System.Threading;

namespace Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            ushort port = 5055;
            string host = "localhost";
            bool refuseCustomAuth = false;
            for (int i = 0; i < args.Length; i++) {
                if (args[i] == "--host" && i + 1 < args.Length) host = args[++i];
                else if (args[i] == "--refuse-custom-auth") refuseCustomAuth = true;
                else if (ushort.TryParse(args[i], out ushort p)) port = p;
                else {
                    Console.Error.WriteLine("usage: Server [port] [--host H] [--refuse-custom-auth]");
                    return 2;
                }
            }

            var server = new StandInServer(host, port, refuseCustomAuth);
            if (!server.Start()) {
                Console.Error.WriteLine($"stand-in server: cannot listen on {host}:{port}-{port + 2}");
                return 1;
            }
            Console.WriteLine($"stand-in server listening on {host}: resolver {port}, proxy {port + 1}, room {port + 2} (TCP and UDP)"
                + (refuseCustomAuth ? ", refusing custom authentication" : ""));

            bool stop = false;
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop = true; };
            while (!Volatile.Read(ref stop)) {
                server.Poll();
                Thread.Sleep(1);
            }
            server.Stop();
            server.Poll();
            return 0;
        }
    }
}
