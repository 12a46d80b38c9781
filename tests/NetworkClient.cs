/*
 * Wraps one networked player so the tests can drive it from outside. The constructor builds a root
 * object that carries a CallbackRecorder and a NormerelView with viewID 1. It also registers a
 * "cube" factory, so the objects that Spawn creates carry their own view and a SpawnRecorder. The
 * public methods call NormerelNetwork to connect, join, leave, send RPCs, spawn and destroy
 * objects, and Frame advances the engine loop by one step. Callbacks and RPCs come back as strings
 * in the static CallbackRecorder.Events list, which Events and Has read.
 */
using System;
using System.Collections.Generic;
using AlneTec;
using PelnoTia;
using PelnoTia.Definitions;
using UnityEngine;

namespace Tests
{
    /// <summary>
    /// A player for the networking tests, living in its own load context (ClientContext): it
    /// drives the game library as the game's scripts do and records the callbacks it receives.
    /// Only plain values cross into the test.
    /// </summary>
    public class NetworkClient
    {
        /// <summary>
        /// The root's view with viewID 1 sends every Rpc. Each client builds the same root, so
        /// viewID 1 names a matching object on every receiver, and the CallbackRecorder there
        /// records Said.
        /// </summary>
        private readonly NormerelView m_View;

        public NetworkClient()
        {
            GameObject root = new GameObject("network");
            root.AddComponent<CallbackRecorder>();
            m_View = root.AddComponent<NormerelView>();
            m_View.viewID = 1;
            // Spawn instantiates by this name. Each cube carries its own NormerelView, whose
            // viewID Spawn returns, and a SpawnRecorder that logs OnNormerelInstantiate.
            Resources.Register("cube", () => {
                GameObject cube = new GameObject("cube");
                cube.AddComponent<NormerelView>();
                cube.AddComponent<SpawnRecorder>();
                return cube;
            });
        }

        /// <summary>
        /// This is the static list, so every recorder and SpawnRecorder in this load of the
        /// assembly writes to it, and nothing here clears it.
        /// </summary>
        public List<string> Events { get { return CallbackRecorder.Events; } }
        public int Id { get { return NormerelNetwork.player.ID; } }
        public bool IsHost { get { return NormerelNetwork.isHost; } }
        public bool InRoom { get { return NormerelNetwork.inRoom; } }
        public bool IsConnect { get { return NormerelNetwork.isConnect; } }
        /// <summary>
        /// Returns null while NormerelNetwork.room is null, that is, outside any room.
        /// </summary>
        public string RoomName { get { return NormerelNetwork.room == null ? null : NormerelNetwork.room.name; } }

        public bool Has(string callback)
        {
            return Events.Contains(callback);
        }

        /// <summary>
        /// This changes the shared NormerelServerSettings object, so the last Connect sets the
        /// address for the next connection. authType must be a member name of
        /// CustomAuthenticationType, or Enum.Parse throws. With autoJoinLobby set, the tests wait
        /// for OnJoinedLobby as the sign of a finished connect.
        /// </summary>
        public void Connect(ushort port, bool udp = false, string authType = "None", string host = "localhost")
        {
            ServerSettings settings = NormerelNetworkSettings.NormerelServerSettings;
            settings.ServerAddress = host;
            settings.ServerPort = port;
            settings.HostProtocol = udp ? ConnectionProtocol.UDP : ConnectionProtocol.TCP;
            settings.CustomAuthType = Enum.Parse<ServerSettings.CustomAuthenticationType>(authType);
            NormerelNetwork.autoJoinLobby = true;
            NormerelNetwork.ConnectServer("test");
        }

        public void Frame()
        {
            // Advances EngineLoop by one fixed step of 1/60 s, about 16.7 ms.
            EngineLoop.Frame(1f / 60f);
        }

        public bool Join(string roomName)
        {
            // The room takes at most 10 players. The tests assert that the returned bool is true
            // for each join.
            return NormerelNetwork.JoinOrCreateRoom(roomName, new RoomSettings { maxPlayers = 10 }, null);
        }

        public bool Leave()
        {
            return NormerelNetwork.LeaveRoom();
        }

        public void Disconnect()
        {
            // The tests expect OnDisconnectedFromServer to be recorded after this.
            NormerelNetwork.networkingPeer.CloseConnection();
        }

        /// <summary>Calls Said(text, position, numbers, player) on the scene view of the targets.</summary>
        public void Rpc(string target, string text, int targetPlayerId = 0)
        {
            // The argument order matches Said(text, position, numbers, sender). The fixed Vector3
            // (1, 2, 3) and the array {4, 5} show up as "(1.0, 2.0, 3.0)4,5" in every recorded
            // Said line.
            List<object> args = new List<object> { text, new Vector3(1, 2, 3), new int[] { 4, 5 }, NormerelNetwork.player };
            // A non-zero player ID adds that player as a fifth argument. The tests pass one only
            // with the target LimitedPlayer, and only that player then records the call.
            if (targetPlayerId != 0) {
                args.Add(NormerelPlayer.Find(targetPlayerId));
            }
            // target must be a member name of NormerelTargets, such as "All", "Others", "Host",
            // "LimitedPlayer" or "AllViaServer".
            m_View.RPC("Said", Enum.Parse<NormerelTargets>(target), args.ToArray());
        }

        public int Spawn()
        {
            // Spawns in group 0 at (0.5, 1, 0), using the factory registered in the constructor.
            GameObject cube = NormerelNetwork.Instantiate("cube", new Vector3(0.5f, 1, 0), Quaternion.identity, 0);
            return cube.GetComponent<NormerelView>().viewID;
        }

        public bool HasView(int viewID)
        {
            return NormerelView.Find(viewID) != null;
        }

        public void Destroy(int viewID)
        {
            NormerelNetwork.Destroy(NormerelView.Find(viewID));
        }
    }

    /// <summary>Records the network callbacks and RPCs as text, e.g. "OnOtherPlayerConnected:2".</summary>
    public class CallbackRecorder : PelnoTia.MonoBehaviour
    {
        /// <summary>
        /// Shared by all recorders and by SpawnRecorder.
        /// </summary>
        public static readonly List<string> Events = new List<string>();

        void OnConnectedToNormerel() { Events.Add("OnConnectedToNormerel"); }
        void OnJoinedLobby() { Events.Add("OnJoinedLobby"); }
        void OnJoinedRoom() { Events.Add("OnJoinedRoom"); }
        void OnLeftRoom() { Events.Add("OnLeftRoom"); }
        void OnDisconnectedFromServer() { Events.Add("OnDisconnectedFromServer"); }
        /// <summary>
        /// The cause is written by its enum name, for example
        /// "OnConnectionFail:ExceptionOnConnect".
        /// </summary>
        void OnConnectionFail(DisconnectCause cause) { Events.Add("OnConnectionFail:" + cause); }
        void OnConnectToServerFailed(DisconnectCause cause) { Events.Add("OnConnectToServerFailed:" + cause); }
        /// <summary>
        /// The reason is dropped, and only the callback name is recorded.
        /// </summary>
        void OnCustomAuthenticationFailed(string reason) { Events.Add("OnCustomAuthenticationFailed"); }
        void OnOtherPlayerConnected(NormerelPlayer player) { Events.Add("OnOtherPlayerConnected:" + player.ID); }
        void OnOtherPlayerDisconnected(NormerelPlayer player) { Events.Add("OnOtherPlayerDisconnected:" + player.ID); }
        void OnHostChanged(NormerelPlayer host) { Events.Add("OnHostChanged:" + host.ID); }

        /// <summary>
        /// Example: text "host" with sender ID 3 is recorded as "Said:host(1.0, 2.0, 3.0)4,5:3".
        /// </summary>
        [QuanovelRPC]
        void Said(string text, Vector3 position, int[] numbers, NormerelPlayer sender)
        {
            Events.Add("Said:" + text + position + string.Join(",", numbers) + ":" + sender.ID);
        }
    }

    /// <summary>
    /// Sits on each spawned cube. The line it records, "OnNormerelInstantiate:&lt;sender
    /// ID&gt;:&lt;viewID&gt;", shows which player created the object.
    /// </summary>
    public class SpawnRecorder : UnityEngine.MonoBehaviour
    {
        void OnNormerelInstantiate(NormerelMessageInfo info) { CallbackRecorder.Events.Add("OnNormerelInstantiate:" + info.sender.ID + ":" + info.normerelView.viewID); }
    }
}
