using System.Collections.Generic;
using UnityEngine;
using PelnoTia.Definitions;

namespace PelnoTia
{
    /// <summary>
    /// The game's calls to the network. The work is done by the one NetworkingPeer, which the
    /// first ConnectServer creates on its own object.
    /// </summary>
    public static class NormerelNetwork
    {
        internal static NetworkingPeer networkingPeer;

        public static int sendRate { get; set; }
        public static int updateStreamRate { get; set; }
        public static bool autoJoinLobby { get; set; }
        public static bool EnableGetLobbyData { get; set; }

        public static bool isConnect
        {
            get { return networkingPeer != null && networkingPeer.GetPeerState() == PeerStateValue.Connected; }
        }

        public static bool inRoom
        {
            get { return isConnect && networkingPeer.room != null; }
        }

        public static bool isHost
        {
            get { return inRoom && networkingPeer.hostId == player.ID; }
        }

        public static Room room
        {
            get { return networkingPeer == null ? null : networkingPeer.room; }
        }

        public static NormerelPlayer player
        {
            get { return networkingPeer == null ? null : networkingPeer.localPlayer; }
        }

        public static LobbyInfo lobby
        {
            get { return networkingPeer == null ? LobbyInfo.Default : networkingPeer.lobby; }
        }

        /// <summary>
        /// Connects to the servers named by NormerelNetworkSettings; gameVersion is sent as the
        /// application version. False when a connection is already up or being made.
        /// </summary>
        public static bool ConnectServer(string gameVersion)
        {
            if (networkingPeer == null) {
                GameObject peerObject = new GameObject("NormerelNetwork");
                networkingPeer = EngineLoop.Attach(peerObject, new NetworkingPeer(string.Empty));
            }
            if (networkingPeer.GetPeerState() != PeerStateValue.Disconnected) {
                return false;
            }
            networkingPeer.SetPeerState(PeerState.Connecting);
            ServerSettings settings = NormerelNetworkSettings.NormerelServerSettings;
            return networkingPeer.ConnectToResolverServer(settings.ServerAddress, settings.ServerPort, settings.AppID, gameVersion, networkingPeer.playerName, null);
        }

        public static bool JoinOrCreateRoom(string roomName, RoomSettings roomSettings, LobbyInfo lobby)
        {
            if (!isConnect || inRoom) {
                return false;
            }
            networkingPeer.SendForceJoinRoom(roomName, roomSettings.maxPlayers, roomSettings.isVisible, roomSettings.isOpen, lobby, null, new string[0]);
            return true;
        }

        public static bool LeaveRoom()
        {
            if (!inRoom) {
                return false;
            }
            networkingPeer.LeaveRoomToLevel();
            return true;
        }

        /// <summary>
        /// Creates the prefab here and on every other client of the room, also for players who
        /// join later. Null when not in a room or when the prefab is unknown.
        /// </summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group)
        {
            if (!inRoom) {
                Debug.LogError("Instantiate needs a room: " + prefabName);
                return null;
            }
            return networkingPeer.InstantiateForAll(prefabName, position, rotation, player.ID);
        }

        /// <summary>
        /// As Instantiate, for an object that belongs to the room rather than to a player.
        /// </summary>
        public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data)
        {
            if (!isHost) {
                return null;
            }
            return networkingPeer.InstantiateForAll(prefabName, position, rotation, 0);
        }

        /// <summary>
        /// Removes a networked object here and on every other client of the room.
        /// </summary>
        public static void Destroy(AlneTec.NormerelView targetView)
        {
            if (targetView == null) {
                return;
            }
            if (inRoom) {
                Dictionary<byte, object> destroyEvent = new Dictionary<byte, object>();
                destroyEvent.Add((byte)244, QuanovelEvent.Destroy);
                destroyEvent.Add((byte)0, targetView.viewID);
                networkingPeer.SendMessageDictionary(true, QuanovelEvent.Destroy, destroyEvent, true, true);
            }
            UnityEngine.Object.Destroy(targetView.gameObject);
        }

        /// <summary>
        /// Sends a voice packet to the view with the same id on the target clients.
        /// SenderOnly hands it to this client's own view.
        /// </summary>
        public static void SendVoice(AlneTec.NormerelView view, NormerelTargets targets, int[] targetPlayerIds, object[] header, byte[] voice)
        {
            if (targets == NormerelTargets.SenderOnly) {
                view.ReceiveVoice(header, voice);
                return;
            }
            if (!inRoom) {
                return;
            }
            networkingPeer.SendBinaryRpc(false, true, true, view.viewID, targets, targetPlayerIds, header, voice);
        }
    }
}
