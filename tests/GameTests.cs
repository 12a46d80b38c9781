/*
 * Runs the example game end to end: each test builds a Two, which starts a StandInServer on a
 * random port and creates two Example.Player objects in separate load contexts. The test then
 * drives the players with Command strings and waits with Until, which pumps the server and one
 * frame of each player per round until a condition on their output holds or ten seconds pass.
 * Assertions read each player's Output lines, Label and RoomText through dynamic calls, since the
 * player types live in other load contexts. Two must be disposed so that the server stops, and the
 * tests run one at a time because of the assembly's collection setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The game jobs as the host example runs them: two players (Example.Player, each in its own
    /// load context) on one server stand-in, driven by typed commands and read by their output.
    /// </summary>
    public class GameTests
    {
        /// <summary>
        /// Owns the server and the two players of one test; the players are dynamic because each
        /// comes from its own load context, so their members are bound at run time.
        /// </summary>
        private sealed class Two : IDisposable
        {
            public readonly Server.StandInServer Server;
            public readonly dynamic A, B;

            /// <summary>Both players in the lobby, then (inRoom) A and B in room "A" in turn, each seeing both avatars.</summary>
            public Two(bool inRoom)
            {
                ushort port;
                // StartServer keeps trying random ports until Start succeeds, and hands back the
                // port the players must connect to.
                Server = ClientContext.StartServer(out port);
                A = ClientContext.Create("Example", "Example.Player", "localhost", (int)port, "A", null, null);
                B = ClientContext.Create("Example", "Example.Player", "localhost", (int)port, "A", null, null);
                // Every wait throws a TimeoutException if its condition is not reached within 10 s
                // of pumping.
                Until(() => A.RoomText == "lobby" && B.RoomText == "lobby");
                if (inRoom) {
                    A.Command("Z");
                    Until(() => Has(A, "created vrPlayer(Clone) view 1001 owner 1"));
                    // B sends Z only after A's avatar exists, and the next wait needs A to have
                    // created B's avatar and B to have created A's.
                    B.Command("Z");
                    Until(() => Has(A, "created vrPlayer(Clone) view 2001 owner 2") && Has(B, "created vrPlayer(Clone) view 1001 owner 1"));
                }
            }

            public void Until(Func<bool> done)
            {
                // Each pump round polls the server once and runs one frame of A and then one of B,
                // with a 1 ms sleep between rounds.
                ClientContext.Pump(Server, new[] { A, B }, done);
            }

            public void Dispose()
            {
                // Only the server is stopped here; nothing is called on A or B.
                Server.Stop();
            }
        }

        private static IReadOnlyList<string> Output(object player)
        {
            // The cast works across load contexts because ClientContext loads only its listed
            // assemblies privately, so string and IReadOnlyList come from the shared runtime.
            return (IReadOnlyList<string>)((dynamic)player).Output;
        }

        private static string[] Lines(object player, string prefix)
        {
            return Output(player).Where(line => line.StartsWith(prefix)).ToArray();
        }

        private static bool Has(dynamic player, string line)
        {
            return Output(player).Contains(line);
        }

        [Fact]
        public void StartConnectsAndJoinsTheLobby()
        {
            using (Two game = new Two(false)) {
                foreach (dynamic player in new[] { game.A, game.B }) {
                    // Only the first line's position is checked; the connect label and the lobby
                    // line may come anywhere after it.
                    Assert.Equal("label: 開始", Output(player)[0]);
                    Assert.Contains("label: サーバー接続", Output(player));
                    Assert.Contains("room: lobby", Output(player));
                    Assert.Equal("ロビー接続", player.Label);
                }
            }
        }

        [Fact]
        public void ZJoinsOneHiddenRoomWhereEachAvatarAppearsEverywhere()
        {
            using (Two game = new Two(true)) {
                foreach (dynamic player in new[] { game.A, game.B }) {
                    // Job 2: the same room for both (player ids 1 and 2 of one room).
                    Assert.Equal("MB_Demo002A", player.RoomText);
                    Assert.Contains("room: MB_Demo002A", Output(player));
                    // Job 3: both avatars on both sides; only the other player's copy changes layer.
                    Assert.Contains("created vrPlayer(Clone) view 1001 owner 1", Output(player));
                    Assert.Contains("created vrPlayer(Clone) view 2001 owner 2", Output(player));
                    // Waits for exactly two layer lines before comparing their order, since they
                    // may arrive after the created lines.
                    game.Until(() => Lines(player, "layer ").Length == 2);
                    // The cast is needed because player is dynamic, so Lines(player, ...) is bound
                    // at run time and returns dynamic.
                    Assert.Equal(new[] { "layer head 0", "layer face 0" }, (string[])Lines(player, "layer "));
                }
            }
        }

        [Fact]
        public void ISpawnsASimplePlayerEverywhere()
        {
            using (Two game = new Two(true)) {
                game.B.Command("I");
                game.Until(() => Has(game.A, "created simplePlayer(Clone) view 2002 owner 2"));
                Assert.Contains("created simplePlayer(Clone) view 2002 owner 2", Output(game.B));
            }
        }

        [Fact]
        public void DrawnPointsAndWidthReachEveryone()
        {
            using (Two game = new Two(true)) {
                game.A.Command("move 0 1 0");
                game.A.Command("draw 2");
                game.Until(() => Has(game.B, "line 1001: 1 points, last (0.0, 1.0, 0.0), width 0.4"));
                game.A.Command("move 1 1 0");
                game.Until(() => Has(game.B, "line 1001: 2 points, last (1.0, 1.0, 0.0), width 0.4"));
                game.A.Command("draw off");
                game.A.Command("move 1 2 0");
                int frames = 0;
                // The predicate runs once per check, so it first returns true on the 21st call,
                // after 20 pump rounds; that gives the move made after draw off time to reach B if
                // it were sent.
                game.Until(() => ++frames > 20);
                string[] lines = Lines(game.A, "line ");
                // A must still show two line outputs after draw off and the last move, and B's
                // line outputs must match A's in the same order.
                Assert.Equal(2, lines.Length);
                Assert.Equal(lines, (string[])Lines(game.B, "line "));
            }
        }

        [Fact]
        public void BrushPopSpawnsTheNumberedBrush()
        {
            using (Two game = new Two(true)) {
                game.A.Command("brush 2");
                // Both sides must report the same view id and owner for the brush, and A must also
                // report number 2 for it.
                game.Until(() => Has(game.B, "created on_brush 2(Clone) view 1002 owner 1"));
                Assert.Contains("created on_brush 2(Clone) view 1002 owner 1", Output(game.A));
                Assert.Contains("brush 1002 number 2", Output(game.A));
            }
        }

        [Theory]
        [InlineData("enter")]
        [InlineData("D")]
        public void DeleteRemovesTheAvatarsEverywhereHalfASecondLater(string command)
        {
            using (Two game = new Two(true)) {
                game.A.Command(command);
                string[] removed = { "removed vrPlayer(Clone) view 1001", "removed vrPlayer(Clone) view 2001" };
                int frames = 0;
                // The predicate runs once before each pump round, so when it succeeds, frames is
                // the number of rounds run plus one.
                game.Until(() => {
                    frames++;
                    return removed.All(line => Has(game.A, line) && Has(game.B, line));
                });
                // 180 frames held (the gauge shows half and full) or one D press, then 0.5 s (30 frames).
                Assert.InRange(frames, command == "D" ? 30 : 210, (command == "D" ? 30 : 210) + 30);
                // For enter both gauge lines must appear; for D at least one of the two must be
                // missing.
                Assert.Equal(command == "enter", Has(game.A, "delete gauge 0.5") && Has(game.A, "delete gauge 1"));
            }
        }

        [Fact]
        public void ReceiveFuncStringRpcAppendsToEveryLabel()
        {
            using (Two game = new Two(true)) {
                game.B.Command("say hello");
                // The wait is on A, the remote side; by then B's own label must already show the
                // same text.
                game.Until(() => game.A.Label == "ルーム接続.hello");
                Assert.Equal("ルーム接続.hello", game.B.Label);
            }
        }

        [Fact]
        public void ZLeavesTheRoomAndReconnectsWhenOffline()
        {
            using (Two game = new Two(true)) {
                game.A.Command("Z");
                game.Until(() => game.A.RoomText == "exitRoom" && Has(game.B, "removed vrPlayer(Clone) view 1001"));
                Assert.Equal("退室", game.A.Label);
                Assert.Contains("removed vrPlayer(Clone) view 1001", Output(game.A));

                // Offline while in a room: Z reconnects, and the next Z spawns the avatar again (the label gets its dot).
                game.A.Command("Z");
                game.Until(() => game.A.Label == "ルーム接続.");
                // Stopping the server while A is in the room must turn A's label into the
                // disconnect text; Start then reopens the server on the same port, which the
                // players still target.
                game.Server.Stop();
                game.Until(() => game.A.Label == "サーバー切断");
                Assert.True(game.Server.Start());
                game.A.Command("Z");
                game.Until(() => game.A.Label == "ロビー接続" && game.A.RoomText == "lobby");
                game.A.Command("Z");
                game.Until(() => game.A.Label == "ルーム接続.");
            }
        }
    }
}
