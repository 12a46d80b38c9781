using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// One game client per load context: the client's state is static, as in a game process, so
    /// each player gets its own copy of the game library, the engine stand-in and the transport.
    /// </summary>
    internal class ClientContext : AssemblyLoadContext
    {
        private static readonly string[] Private = { "Game", "UnityEngine", "Mrs", "Tests", "Example" };
        private static int s_Count;

        private ClientContext() : base("client" + Interlocked.Increment(ref s_Count))
        {
        }

        protected override Assembly Load(AssemblyName name)
        {
            if (Array.IndexOf(Private, name.Name) < 0) {
                return null;
            }
            return LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll"));
        }

        /// <summary>Creates typeName (from assemblyName) inside a new context.</summary>
        public static dynamic Create(string assemblyName, string typeName, params object[] args)
        {
            Assembly assembly = new ClientContext().LoadFromAssemblyName(new AssemblyName(assemblyName));
            return Activator.CreateInstance(assembly.GetType(typeName), args);
        }

        /// <summary>Runs frames of every client and polls the server until done() or 10 s pass.</summary>
        public static void Pump(Server.StandInServer server, IEnumerable<dynamic> clients, Func<bool> done)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            while (!done()) {
                if (DateTime.UtcNow > end) {
                    throw new TimeoutException("condition not reached");
                }
                server.Poll();
                foreach (dynamic client in clients) {
                    client.Frame();
                }
                Thread.Sleep(1);
            }
        }

        /// <summary>Starts a server stand-in on free loopback ports; basePort is the resolver's.</summary>
        public static Server.StandInServer StartServer(out ushort basePort, bool refuseCustomAuth = false)
        {
            while (true) {
                basePort = (ushort)Random.Shared.Next(20000, 60000);
                Server.StandInServer server = new Server.StandInServer("localhost", basePort, refuseCustomAuth) { Log = null };
                if (server.Start()) {
                    return server;
                }
                server.Stop();
            }
        }
    }
}
