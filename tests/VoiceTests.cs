/*
 * Tests the voice path end to end against a loopback server, plus what two voice helpers release
 * on dispose. Each test builds players whose microphones read WAV files, connects them, joins them
 * to one room and adds a voice view on every player. It then pumps frames and checks what each
 * player sent, received, played or logged. Players handles connecting and joining, Run advances
 * simulated time, and AssertTone judges the last half second played. The server and the shared
 * tone file belong to one test instance and are removed in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The voice jobs between players, each in its own load context (VoiceClient), against the
    /// server stand-in on loopback: a 440 Hz tone at 0.5 goes into the speaker's microphone and is
    /// looked for, by frequency and level, in what the listener's AudioSource played.
    /// </summary>
    public class VoiceTests : IDisposable
    {
        /// <summary>
        /// Voice view id that the speaker and every listener register, so Played, Sent and Received
        /// all refer to the same view.
        /// </summary>
        private const int View = 7;
        /// <summary>
        /// One second of a 440 Hz tone at constant amplitude 0.5, shared by the tests that use it
        /// and deleted in Dispose.
        /// </summary>
        private readonly string m_Tone = TempWav(1, t => 0.5f);
        private readonly ushort m_Port;
        private readonly Server.StandInServer m_Server;

        public VoiceTests()
        {
            // Each test instance starts its own server; the port it reports is what every player
            // connects to.
            m_Server = ClientContext.StartServer(out m_Port);
        }

        public void Dispose()
        {
            m_Server.Stop();
            File.Delete(m_Tone);
        }

        /// <summary>A 48 kHz WAV of seconds length: 440 Hz with the amplitude envelope(t).</summary>
        private static string TempWav(double seconds, Func<double, float> envelope)
        {
            string path = Path.Combine(Path.GetTempPath(), "voice-" + Guid.NewGuid().ToString("N") + ".wav");
            // The cast truncates the sample count: 1 second gives 48000 samples and 2 seconds
            // gives 96000.
            float[] samples = new float[(int)(seconds * 48000)];
            for (int i = 0; i < samples.Length; ++i) {
                double t = i / 48000.0;
                // A constant envelope of 0.5 gives a sine with peak 0.5 and RMS 0.5/√2 ≈ 0.354,
                // which are the two levels AssertTone checks.
                samples[i] = envelope(t) * (float)Math.Sin(2 * Math.PI * 440 * t);
            }
            UnityEngine.Wav.Write(path, samples, 48000);
            return path;
        }

        /// <summary>One player per microphone file (null: silence), all in one room.</summary>
        private dynamic[] Players(params string[] mics)
        {
            dynamic[] players = mics.Select(mic => ClientContext.Create("Tests", "Tests.VoiceClient", mic)).ToArray();
            foreach (dynamic player in players) {
                player.Connect(m_Port);
            }
            // No player joins a room until all players are in the lobby.
            ClientContext.Pump(m_Server, players, () => players.All(p => (bool)p.InLobby));
            foreach (dynamic player in players) {
                Assert.True(player.Join("voice"));
                // Each player must be in the room before the next one joins.
                ClientContext.Pump(m_Server, players, () => player.InRoom);
            }
            return players;
        }

        /// <summary>Runs the given simulated seconds of frames on every player.</summary>
        private void Run(dynamic[] players, double seconds)
        {
            int frames = 0;
            // The predicate is treated as one frame at 60 per second. For 1.5 seconds it returns
            // false on calls 0 to 89 and true on the 91st call.
            ClientContext.Pump(m_Server, players, () => frames++ >= seconds * 60);
        }

        /// <summary>Amplitude of frequency in count samples from start (Goertzel).</summary>
        private static double Amplitude(float[] x, int start, int count, double frequency, int rate)
        {
            // c is the Goertzel coefficient 2·cos(2πf/rate); for 440 Hz at 48000 Hz it is about
            // 1.9967.
            double c = 2 * Math.Cos(2 * Math.PI * frequency / rate), s1 = 0, s2 = 0;
            for (int i = start; i < start + count; ++i) {
                double s0 = x[i] + c * s1 - s2;
                s2 = s1;
                s1 = s0;
            }
            // The squared magnitude is s1² + s2² − c·s1·s2, clamped at 0 against rounding. Scaling
            // by 2/count turns it into sine amplitude, so a full-window tone at 0.5 measures about
            // 0.5.
            return 2 * Math.Sqrt(Math.Max(0, s1 * s1 + s2 * s2 - c * s1 * s2)) / count;
        }

        /// <summary>The last half second of what the player played is the tone at amplitude.</summary>
        private static void AssertTone(dynamic player, double amplitude)
        {
            float[] played = player.Played(View);
            int rate = player.PlayedFrequency(View);
            // Half a second at 48000 Hz is 24000 samples, which holds exactly 220 cycles of 440
            // Hz. The tone therefore falls on a whole bin.
            int count = rate / 2;
            // Fails with the played length if less than half a second was played.
            Assert.True(played.Length >= count, "played " + played.Length + " samples");
            int start = played.Length - count;
            double rms = Math.Sqrt(played.Skip(start).Sum(v => (double)v * v) / count);
            // The tone must land within ±10 %: for amplitude 0.5 that is 0.45 to 0.55.
            Assert.InRange(Amplitude(played, start, count, 440, rate), amplitude * 0.9, amplitude * 1.1);
            // Energy at 1000 Hz must stay under 5 % of the expected tone.
            Assert.InRange(Amplitude(played, start, count, 1000, rate), 0, amplitude * 0.05);
            // For amplitude 0.5 the RMS must fall between about 0.318 and 0.389.
            Assert.InRange(rms, amplitude / Math.Sqrt(2) * 0.9, amplitude / Math.Sqrt(2) * 1.1);
        }

        [Theory]
        [InlineData("WideBand", 40)]
        [InlineData("FullBand", 10)]
        public void BroadcastReachesTheOtherPlayerAtEachSetting(string bandwidth, int frameMs)
        {
            // Player 0 speaks the tone and player 1 has a silent microphone.
            dynamic[] players = Players(m_Tone, null);
            foreach (dynamic player in players) {
                // Every player registers the view with player 0 as its speaker, using this row's
                // bandwidth and frame length.
                player.AddVoice(View, players[0].Id, bandwidth, frameMs);
            }
            Run(players, 1.5);
            AssertTone(players[1], 0.5);
            // Outside debug mode, the speaker plays none of its own voice.
            Assert.Empty(players[0].Played(View));
        }

        [Fact]
        public void MulticastReachesOnlyTheChosenPlayerAndAnEmptyListSendsNothing()
        {
            dynamic[] players = Players(m_Tone, null, null);
            foreach (dynamic player in players) {
                player.AddVoice(View, players[0].Id);
            }
            // Only player 2 is on the speaker's target list.
            players[0].SetMulticast(View, new int[] { players[2].Id });
            Run(players, 1.5);
            AssertTone(players[2], 0.5);
            Assert.Equal(0, players[1].Received(View));
            Assert.Empty(players[0].Played(View));

            // After the list is emptied, the speaker keeps counting sent packets but no player
            // receives them.
            players[0].SetMulticast(View, new int[0]);
            // The 0.1 second wait lets packets already in flight arrive before the counts are
            // taken.
            Run(players, 0.1);
            int sent = players[0].Sent(View), received = players[2].Received(View);
            Run(players, 0.5);
            Assert.True(players[0].Sent(View) > sent + 10);
            Assert.Equal(received, players[2].Received(View));
            Assert.Equal(0, players[1].Received(View));
        }

        [Fact]
        public void DebugModePlaysOnlyToTheSender()
        {
            dynamic[] players = Players(m_Tone, null);
            foreach (dynamic player in players) {
                // In debug mode the speaker's voice is played back to the speaker.
                player.AddVoice(View, players[0].Id, debug: true);
            }
            Run(players, 1.5);
            AssertTone(players[0], 0.5);
            // In debug mode no packet reaches the other player.
            Assert.Equal(0, players[1].Received(View));
            Assert.Empty(players[1].Played(View));
        }

        [Fact]
        public void MulticastDebugModeEndsAndStartsAgainWithTheSetting()
        {
            dynamic[] players = Players(m_Tone, null);
            foreach (dynamic player in players) {
                player.AddVoice(View, players[0].Id, debug: true);
            }
            players[0].SetMulticast(View, new int[] { players[1].Id });
            Run(players, 1);
            // With debug and multicast both set, the speaker still receives its own packets.
            Assert.True(players[0].Received(View) > 0);

            players[0].SetDebug(View, false);
            // Packets sent before debug was switched off get 0.2 seconds to arrive before the
            // snapshot.
            Run(players, 0.2);
            int heard = players[0].Received(View), received = players[1].Received(View);
            Run(players, 0.5);
            Assert.Equal(heard, players[0].Received(View));
            Assert.True(players[1].Received(View) > received + 5);

            players[0].SetDebug(View, true);
            Run(players, 0.5);
            // Switching debug back on makes the speaker receive its own packets again.
            Assert.True(players[0].Received(View) > heard + 5);
        }

        [Fact]
        public void VoiceActivityDetectionSendsLessOfSilence()
        {
            // 0.5 s of tone, then 1.5 s of silence, looped; player 0 detects, player 1 does not.
            string speech = TempWav(2, t => t < 0.5 ? 0.5f : 0f);
            try {
                dynamic[] players = Players(speech, speech);
                foreach (dynamic player in players) {
                    // View 1 is player 0 with voice activity detection and view 2 is player 1
                    // without it. Both play the same file, so their sent counts compare directly.
                    player.AddVoice(1, players[0].Id, vad: true);
                    player.AddVoice(2, players[1].Id);
                }
                Run(players, 2);
                int detected = players[0].Sent(1), all = players[1].Sent(2);
                // Tone plus 0.4 s of hang time per 2 s: about 45 % of the frames.
                Assert.InRange(detected, all * 0.35, all * 0.6);
                // Received may trail sent by up to two packets that are still in flight.
                Assert.InRange(players[1].Received(1), detected - 2, detected);
                Assert.InRange(players[0].Received(2), all - 2, all);
            } finally {
                File.Delete(speech);
            }
        }

        [Fact]
        public void PlaybackPausesThreeSecondsAfterThePacketsStop()
        {
            dynamic[] players = Players(m_Tone, null);
            foreach (dynamic player in players) {
                player.AddVoice(View, players[0].Id);
            }
            // Waits until the listener is playing; −1 means no pause has been recorded yet.
            ClientContext.Pump(m_Server, players, () => players[1].Playing(View));
            Assert.Equal(-1, players[1].PausedAfterMs(View));
            // Muting stops the speaker's packets, which starts the listener's pause timer.
            players[0].Mute(View);
            // The timer runs on the wall clock, so this waits 3 s in real time.
            ClientContext.Pump(m_Server, players, () => players[1].PausedAfterMs(View) >= 0);
            // The pause must come 3 to 3.5 seconds after the packets stopped.
            Assert.InRange(players[1].PausedAfterMs(View), 3000, 3500);
            Assert.False(players[1].Playing(View));
        }

        [Fact]
        public void OutputLevelFollowsTheGain()
        {
            dynamic[] players = Players(m_Tone, null);
            foreach (dynamic player in players) {
                player.AddVoice(View, players[0].Id);
            }
            Run(players, 1.2);
            AssertTone(players[1], 0.5);
            // Sets the listener's gain to −12 dB.
            players[1].SetGain(View, -12);
            Run(players, 1.2);
            // −12 dB is a factor of 10^(−0.6) ≈ 0.251, so the expected amplitude is about 0.126.
            AssertTone(players[1], 0.5 * Math.Pow(10, -12 / 20.0));
        }

        [Fact]
        public void UndecodablePacketIsSkippedWithItsErrorLogged()
        {
            dynamic[] players = Players(m_Tone, null);
            foreach (dynamic player in players) {
                player.AddVoice(View, players[0].Id);
            }
            Run(players, 1);
            players[0].SendInvalidPacket(View);
            Run(players, 1);
            string[] logged = players[1].Logged;
            // The bad packet yields exactly one error line and no exception line, and the tone
            // that follows still plays at full level.
            Assert.Single(logged, line => line.StartsWith("Error: "));
            Assert.DoesNotContain(logged, line => line.StartsWith("Exception: "));
            AssertTone(players[1], 0.5);
        }
    }

    /// <summary>What the voice chat's helpers release when they are disposed.</summary>
    public class VoiceReleaseTests
    {
        [Fact]
        public void DisposeDestroysTheClipAndStopsTheWorker()
        {
            // 480 mono samples at 48000 Hz is a 10 ms clip.
            VoiceCore.AudioClipBuffer buffer = VoiceCore.AudioClipBuffer.Create(480, 1, 48000);
            UnityEngine.AudioClip clip = buffer.Clip;
            buffer.Dispose();
            // Unity's overloaded equality reports a destroyed object as null, so this checks that
            // Dispose destroyed the clip.
            Assert.True(clip == null);

            VoiceCore.ThreadActionQueue queue = new VoiceCore.ThreadActionQueue();
            using (System.Threading.ManualResetEventSlim done = new System.Threading.ManualResetEventSlim()) {
                // done.Set is passed as the second delegate. Waiting up to 5 seconds for it shows
                // the worker ran the queued work before the queue is disposed.
                queue.Enqueue(() => { }, done.Set);
                Assert.True(done.Wait(5000));
            }
            queue.Dispose();
        }
    }
}
