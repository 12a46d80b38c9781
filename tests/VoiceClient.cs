using System;
using System.Collections.Generic;
using AlneTec;
using PelnoTia;
using PelnoTia.Definitions;
using PelnoTia.VoiceChat;
using UnityEngine;
using VoiceCore;

namespace Tests
{
    /// <summary>
    /// A player for the voice tests, living in its own load context (ClientContext): its
    /// microphone plays a WAV file, and it builds voice objects (NormerelView + NormerelVoice)
    /// whose settings are given as plain values. What was sent, received and played comes back
    /// as plain values.
    /// </summary>
    public class VoiceClient
    {
        private readonly Dictionary<int, CountedVoice> m_Voices = new Dictionary<int, CountedVoice>();
        private readonly List<string> m_Logged = new List<string>();

        public VoiceClient(string micWav)
        {
            Microphone.InputWavFile = micWav;
            UnityEngine.Debug.Echo = false;
            UnityEngine.Debug.Logged += (type, message) => m_Logged.Add(type + ": " + message);
            new GameObject("lobby").AddComponent<LobbyWatch>();
        }

        public int Id { get { return NormerelNetwork.player.ID; } }
        public bool InLobby { get { return LobbyWatch.Joined; } }
        public bool InRoom { get { return NormerelNetwork.inRoom; } }
        /// <summary>Every Debug line so far as "Type: message".</summary>
        public string[] Logged { get { return m_Logged.ToArray(); } }

        public void Connect(ushort port)
        {
            ServerSettings settings = NormerelNetworkSettings.NormerelServerSettings;
            settings.ServerAddress = "localhost";
            settings.ServerPort = port;
            NormerelNetwork.autoJoinLobby = true;
            NormerelNetwork.ConnectServer("test");
        }

        public bool Join(string roomName)
        {
            return NormerelNetwork.JoinOrCreateRoom(roomName, new RoomSettings { maxPlayers = 10 }, null);
        }

        public void Frame()
        {
            EngineLoop.Frame(1f / 60f);
        }

        /// <summary>
        /// Builds the voice object of player ownerId under viewId. The settings are set before
        /// Awake, as a prefab's inspector values are.
        /// </summary>
        public void AddVoice(int viewId, int ownerId, string bandwidth = "WideBand", int frameMs = 40, bool vad = false, bool debug = false)
        {
            GameObject obj = new GameObject("voice " + viewId);
            obj.SetActive(false);
            NormerelView view = obj.AddComponent<NormerelView>();
            view.viewID = viewId;
            view.ownerId = ownerId;
            CountedVoice voice = obj.AddComponent<CountedVoice>();
            voice.m_bandWidth = Enum.Parse<BandwidthKind>(bandwidth);
            voice.m_FrameSizeMs = (FrameDuration)frameMs;
            voice.m_VoiceActivityDetector = vad;
            voice.m_DebugMode = debug;
            obj.GetComponent<NormerelMicrophone>().onSendRPC += (debugMode, header, packet) => voice.Sent++;
            obj.SetActive(true);
            m_Voices[viewId] = voice;
        }

        public void SetMulticast(int viewId, int[] playerIds)
        {
            m_Voices[viewId].SendStreamType = StreamType.MULTICAST;
            m_Voices[viewId].SetMulticastTarget(playerIds);
        }

        /// <summary>Turns the sender's debug mode on or off, as the microphone hands it to each send.</summary>
        public void SetDebug(int viewId, bool debug)
        {
            m_Voices[viewId].GetComponent<NormerelMicrophone>().DebugModeProp = debug;
        }

        public void SetGain(int viewId, int decibel)
        {
            m_Voices[viewId].GetComponent<NormerelStreamingPlayer>().m_CurrentGainDecibel = decibel;
        }

        /// <summary>Stops this player's microphone for the voice object (no more packets).</summary>
        public void Mute(int viewId)
        {
            m_Voices[viewId].GetComponent<NormerelMicrophone>().enabled = false;
        }

        /// <summary>Sends one packet that is not Opus, with a valid header, to the others.</summary>
        public void SendInvalidPacket(int viewId)
        {
            object[] header = { (uint)(4 << 10), (ulong)1000, 0L, 16000, 1 };
            NormerelNetwork.SendVoice(m_Voices[viewId].normerelView, NormerelTargets.Others, new int[0], header, new byte[] { 0xFF });
        }

        /// <summary>Packets encoded by this player's microphone.</summary>
        public int Sent(int viewId) { return m_Voices[viewId].Sent; }
        /// <summary>Packets that reached the decoder here.</summary>
        public int Received(int viewId) { return m_Voices[viewId].Received; }
        public bool Playing(int viewId) { return m_Voices[viewId].GetComponent<AudioSource>().isPlaying; }
        public float[] Played(int viewId) { return m_Voices[viewId].GetComponent<AudioSource>().Played.ToArray(); }
        public int PlayedFrequency(int viewId) { return m_Voices[viewId].GetComponent<AudioSource>().PlayedFrequency; }

        /// <summary>Wall-clock milliseconds from the last packet to the 3 s timer's pause, or -1.</summary>
        public double PausedAfterMs(int viewId)
        {
            CountedVoice voice = m_Voices[viewId];
            return voice.PausedAt == null ? -1 : (voice.PausedAt.Value - voice.LastReceived).TotalMilliseconds;
        }
    }

    /// <summary>NormerelVoice with its decode and timer hooks counted, as a game may override them.</summary>
    public class CountedVoice : NormerelVoice
    {
        public int Sent;
        public int Received;
        public DateTime LastReceived;
        public DateTime? PausedAt;

        public override bool OnBeginDecode(int channels, int samplingRate)
        {
            Received++;
            LastReceived = DateTime.Now;
            return base.OnBeginDecode(channels, samplingRate);
        }

        public override void OnTimer(object param)
        {
            PausedAt = DateTime.Now;
            base.OnTimer(param);
        }
    }

    public class LobbyWatch : PelnoTia.MonoBehaviour
    {
        public static bool Joined;

        void OnJoinedLobby() { Joined = true; }
    }
}
