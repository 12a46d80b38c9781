/*
 * Runs the networking behaviour end to end. Each test starts a Server.StandInServer on a port from
 * ClientContext.StartServer and stops it in a finally block. Clients come from
 * ClientContext.Create as dynamic handles to NetworkClient, so member calls are resolved at run
 * time. After every action, ClientContext.Pump runs the server and the listed clients until a
 * condition over their recorded callback strings holds. The assertions then check those strings,
 * the player IDs and the host and room flags.
 */
using System.Collections.Generic;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The networking jobs between players, each in its own load context, against the server
    /// stand-in on loopback.
    /// </summary>
    public class NetworkTests
    {
        private static dynamic NewClient()
        {
            // Takes the assembly name and the full type name, and returns a dynamic NetworkClient
            // built inside a context of its own.
            return ClientContext.Create("Tests", "Tests.NetworkClient");
        }

        /// <summary>
        /// Returns only after OnJoinedLobby is recorded, so a caller can Join at once.
        /// </summary>
        private static dynamic ConnectedClient(Server.StandInServer server, ushort port, bool udp = false)
        {
            dynamic client = NewClient();
            client.Connect(port, udp);
            ClientContext.Pump(server, new[] { client }, () => client.Has("OnJoinedLobby"));
            return client;
        }

        /// <summary>
        /// Joins one client at a time and pumps all of them after each join, so every earlier
        /// client also processes the new arrival. The join order sets the IDs: the first joiner of
        /// a room gets 1, the second 2.
        /// </summary>
        private static void JoinAll(Server.StandInServer server, string room, params dynamic[] clients)
        {
            foreach (dynamic client in clients) {
                Assert.True(client.Join(room));
                ClientContext.Pump(server, clients, () => client.Has("OnJoinedRoom"));
            }
        }

        [Fact]
        public void ServerTimeIsTheMillisecondsSince1970WrappedToInt()
        {
            // Milliseconds since the Unix epoch as a long, taken just before the server time is
            // read.
            long before = (long)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalMilliseconds;
            int time = new PelnoTia.NetworkingPeer("").GetServerTimeMs();
            // Both values wrap to 32 bits, and the unchecked subtraction still gives the gap
            // across the wrap. Example: (int)before = 2147483600 and time = -2147483596 give
            // -4294967196, which wraps to 100.
            Assert.InRange(unchecked(time - (int)before), 0, 1000);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ConnectJoinsTheLobby(bool udp)
        {
            ushort port;
            Server.StandInServer server = ClientContext.StartServer(out port);
            try {
                dynamic client = ConnectedClient(server, port, udp);
                Assert.True(client.IsConnect);
                Assert.Equal(new[] { "OnConnectedToNormerel", "OnJoinedLobby" }, ((List<string>)client.Events).ToArray());
            } finally {
                server.Stop();
            }
        }

        [Theory]
        [InlineData("None", false, true)]
        [InlineData("WebServer_AppointClient", false, true)]
        [InlineData("WebServer_AppointServer", false, true)]
        [InlineData("None", true, true)]
        [InlineData("WebServer_AppointClient", true, false)]
        public void CustomAuthenticationIsAskedAndCanBeRefused(string authType, bool refuse, bool accepted)
        {
            ushort port;
            Server.StandInServer server = ClientContext.StartServer(out port, refuse);
            try {
                dynamic client = NewClient();
                client.Connect(port, false, authType);
                // Pumping stops on whichever outcome comes first, a lobby join or the connection
                // failure.
                ClientContext.Pump(server, new[] { client }, () => client.Has("OnJoinedLobby") || client.Has("OnConnectionFail:ExceptionOnConnect"));
                Assert.Equal(accepted, client.IsConnect);
                if (!accepted) {
                    // A refusal records the authentication failure first, then the connection
                    // failure, and nothing else.
                    Assert.Equal(new[] { "OnCustomAuthenticationFailed", "OnConnectionFail:ExceptionOnConnect" }, ((List<string>)client.Events).ToArray());
                }
            } finally {
                server.Stop();
            }
        }

        [Fact]
        public void NoServerFailsTheConnection()
        {
            ushort port;
            Server.StandInServer server = ClientContext.StartServer(out port);
            // The server is stopped before connecting, so nothing listens on the port. The failure
            // comes only while pumping, so the test waits for the first event.
            server.Stop();
            dynamic client = NewClient();
            client.Connect(port);
            ClientContext.Pump(server, new[] { client }, () => client.Events.Count > 0);
            Assert.Equal("OnConnectionFail:ExceptionOnConnect", client.Events[0]);
            Assert.False(client.IsConnect);
        }

        [Fact]
        public void AnAddressThatCannotBeResolvedFailsAtOnce()
        {
            dynamic client = NewClient();
            // No pumping here: the unresolvable name fails inside Connect itself. It records
            // OnConnectToServerFailed rather than OnConnectionFail.
            client.Connect((ushort)5055, false, "None", "host.invalid");
            Assert.Equal(new[] { "OnConnectToServerFailed:ExceptionOnConnect" }, ((List<string>)client.Events).ToArray());
            Assert.False(client.IsConnect);
        }

        [Fact]
        public void SameNameMeetsInOneRoomAndHostMovesOnLeave()
        {
            ushort port;
            Server.StandInServer server = ClientContext.StartServer(out port);
            try {
                dynamic a = ConnectedClient(server, port);
                dynamic b = ConnectedClient(server, port);
                dynamic c = ConnectedClient(server, port);
                JoinAll(server, "MB_Demo002A", a, b);
                JoinAll(server, "MB_Demo002B", c);
                Assert.Equal("MB_Demo002A", b.RoomName);
                Assert.Equal(1, a.Id);
                Assert.Equal(2, b.Id);
                // c is alone in the other room and also has ID 1, so player IDs count per room.
                Assert.Equal(1, c.Id);
                Assert.True(a.IsHost);
                Assert.False(b.IsHost);
                // Waits until a has seen b's arrival. Without this, the leave below could race the
                // join notice.
                ClientContext.Pump(server, new[] { a, b }, () => a.Has("OnOtherPlayerConnected:2"));

                Assert.True(a.Leave());
                ClientContext.Pump(server, new[] { a, b }, () => a.Has("OnLeftRoom") && b.Has("OnOtherPlayerDisconnected:1"));
                // When the host (1) leaves, host duty moves to the remaining player 2.
                Assert.True(b.Has("OnHostChanged:2"));
                Assert.True(b.IsHost);
                Assert.False(a.InRoom);
                // Leaving a room keeps the server connection, so a is out of the room but still
                // connected.
                Assert.True(a.IsConnect);

                b.Disconnect();
                ClientContext.Pump(server, new[] { b }, () => b.Has("OnDisconnectedFromServer"));
                Assert.False(b.IsConnect);
                // c is in the other room, so it never hears of player 2.
                Assert.False(c.Has("OnOtherPlayerConnected:2"));
            } finally {
                server.Stop();
            }
        }

        [Fact]
        public void RpcReachesExactlyItsTargets()
        {
            ushort port;
            Server.StandInServer server = ClientContext.StartServer(out port);
            try {
                dynamic a = ConnectedClient(server, port);
                dynamic b = ConnectedClient(server, port);
                dynamic c = ConnectedClient(server, port);
                dynamic[] all = { a, b, c };
                JoinAll(server, "rpc", a, b, c);
                // By join order a is 1 and the host, b is 2 and c is 3. Waiting until a and b have
                // seen player 3 ensures that every target exists before the RPCs go out.
                ClientContext.Pump(server, all, () => a.Has("OnOtherPlayerConnected:3") && b.Has("OnOtherPlayerConnected:3"));

                b.Rpc("All", "all");
                b.Rpc("Others", "others");
                c.Rpc("Host", "host");
                a.Rpc("LimitedPlayer", "limited", 3);
                b.Rpc("AllViaServer", "via");
                // The wait covers the last sends and each distinct target. The earlier "all" and
                // "others" calls are checked afterwards.
                ClientContext.Pump(server, all, () => a.Has("Said:host(1.0, 2.0, 3.0)4,5:3") && a.Has("Said:via(1.0, 2.0, 3.0)4,5:2")
                    && b.Has("Said:via(1.0, 2.0, 3.0)4,5:2") && c.Has("Said:via(1.0, 2.0, 3.0)4,5:2") && c.Has("Said:limited(1.0, 2.0, 3.0)4,5:1"));

                string[] expected = {
                    "Said:all(1.0, 2.0, 3.0)4,5:2", "Said:others(1.0, 2.0, 3.0)4,5:2", "Said:host(1.0, 2.0, 3.0)4,5:3",
                    "Said:limited(1.0, 2.0, 3.0)4,5:1", "Said:via(1.0, 2.0, 3.0)4,5:2",
                };
                // Each row belongs to the string at the same index of expected, with one column
                // each for a, b and c. Example: "others", sent by b, must reach a and c but not b.
                // "host", sent by c, reaches only a, the host.
                bool[][] reaches = {
                    new[] { true, true, true }, new[] { true, false, true }, new[] { true, false, false },
                    new[] { false, false, true }, new[] { true, true, true },
                };
                for (int i = 0; i < expected.Length; ++i) {
                    for (int client = 0; client < all.Length; ++client) {
                        // Checks absence as strictly as presence, so an RPC that reaches an extra
                        // client fails the test too.
                        Assert.True(reaches[i][client] == all[client].Has(expected[i]), expected[i] + " at client " + client);
                    }
                }
            } finally {
                server.Stop();
            }
        }

        [Fact]
        public void NetworkObjectsReachEveryoneAndLateJoiners()
        {
            ushort port;
            Server.StandInServer server = ClientContext.StartServer(out port);
            try {
                dynamic a = ConnectedClient(server, port);
                dynamic b = ConnectedClient(server, port);
                JoinAll(server, "objects", a, b);
                int kept = a.Spawn();
                int removed = b.Spawn();
                // Each client must see the other's object before the destroy, so the destroy has
                // something to remove remotely.
                ClientContext.Pump(server, new[] { a, b }, () => b.HasView(kept) && a.HasView(removed));
                // b records player 1 as the creator of the object that a spawned.
                Assert.True(b.Has("OnNormerelInstantiate:1:" + kept));

                b.Destroy(removed);
                ClientContext.Pump(server, new[] { a, b }, () => !a.HasView(removed));

                dynamic late = ConnectedClient(server, port);
                JoinAll(server, "objects", late);
                ClientContext.Pump(server, new[] { a, b, late }, () => late.HasView(kept));
                // The late joiner receives the object that stayed but not the destroyed one, so
                // the destroy also removes it from what later joiners get.
                Assert.False(late.HasView(removed));
            } finally {
                server.Stop();
            }
        }
    }
}
