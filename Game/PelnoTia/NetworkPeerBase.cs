/*
 * Keeps the client's picture of the lobby, the room and the networked objects in step with the
 * servers. Each frame Update polls the native transport and flushes the RPC queues. Incoming
 * messages reach DispatchMessage, which sends operation responses and plain events to the nested
 * PeerEventHandler. The handler changes the state the peer holds (room list, lobby statistics,
 * player array, host id, room) and raises the game's callbacks through MessageDispatcher. Objects
 * created through the network carry a view id whose quotient by MaxViewIds is the owner's id, so a
 * player's objects can be found and destroyed when that player leaves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using App.Session;
using PelnoTia.Definitions;
using Protocol.Messages;

namespace PelnoTia
{
    /// <summary>
    /// The client core on its engine object: it polls the transport and flushes the RPC queues
    /// every frame, and turns the servers' responses and events into the room, its players and
    /// the game's callbacks (NormerelNetworkingMessage).
    /// </summary>
    internal class NetworkPeerBase : MrsClientBase
    {
        /// <summary>Fixed settings of the peer.</summary>
        public class PeerConfig
        {
            /// <summary>View ids of a player's objects are ownerId * MaxViewIds + n.</summary>
            public int MaxViewIds = 1000;
        }

        /// <summary>Handles the events and operation responses of the peer.</summary>
        public class PeerEventHandler
        {
            /// <summary>
            /// The handler keeps no state of its own; every change it makes goes to this peer's
            /// fields.
            /// </summary>
            private readonly NetworkPeerBase peer;

            public PeerEventHandler(NetworkPeerBase peer)
            {
                this.peer = peer;
            }

            /// <summary>
            /// Each case reads its parameters by fixed byte keys and casts them directly, so a
            /// missing key throws KeyNotFoundException and a value of another type throws
            /// InvalidCastException.
            /// </summary>
            public void OnEvent(MessageData message)
            {
                Dictionary<byte, object> parameters = message.Parameters;
                switch (message.Code) {
                // A full room list replaces the table: it is cleared, then the entries are applied
                // as in 229. For example, a table holding A and B, followed by event 230 listing
                // only C, ends up holding C alone.
                case 230:
                    peer.roomDataTable.Clear();
                    goto case 229;
                case 229:
                    // Room list, or changes to it: a room whose properties hold 251 was removed.
                    foreach (DictionaryEntry entry in (Hashtable)parameters[222]) {
                        Hashtable properties = (Hashtable)entry.Value;
                        if (properties.ContainsKey((byte)251)) {
                            peer.roomDataTable.Remove((string)entry.Key);
                        } else {
                            // Adds or replaces the room under its name; the RoomData keeps the
                            // event's own Hashtable as its properties.
                            peer.roomDataTable[(string)entry.Key] = new RoomData((string)entry.Key, properties);
                        }
                    }
                    MessageDispatcher.Broadcast(NormerelNetworkingMessage.OnReceivedRoomListUpdate);
                    break;
                case 224:
                    // Any earlier entry for this lobby name is removed before the new one is
                    // added, so these events leave one entry per name.
                    peer.lobbyList.RemoveAll(lobby => lobby.name == (string)parameters[213]);
                    peer.lobbyList.Add(new LobbyData((string)parameters[213], (byte)parameters[212], (int)parameters[228], (int)parameters[229]));
                    MessageDispatcher.Broadcast(NormerelNetworkingMessage.OnLobbyStatisticsUpdate);
                    break;
                case 255:
                    // The joining player's name is read from key 255 of the properties table
                    // stored under 249. AddPlayer ignores an id that is already listed.
                    peer.AddPlayer((int)parameters[254], (string)((Hashtable)parameters[249])[(byte)255]);
                    break;
                case 254:
                    peer.RemovePlayer((int)parameters[254]);
                    break;
                case 253: {
                    // When the changed properties hold 248, the change is treated as a new host id
                    // and the other properties are not broadcast.
                    Hashtable properties = (Hashtable)parameters[251];
                    if (properties.ContainsKey((byte)248)) {
                        peer.OnHostChanged((int)properties[(byte)248]);
                    } else {
                        MessageDispatcher.Broadcast(NormerelNetworkingMessage.OnNormerelCustomRoomParametersChanged, properties);
                    }
                    break;
                }
                case QuanovelEvent.Instantiation: {
                    // The owner is the view id divided by MaxViewIds. For example, 2003 / 1000
                    // gives player 2.
                    int viewID = (int)parameters[3];
                    GameObject instance = peer.InstantiateLocal((string)parameters[0], (Vector3)parameters[1], (Quaternion)parameters[2], viewID);
                    if (instance) {
                        // Find returns null as the sender when no player of the room has the
                        // owner's id.
                        NormerelMessageInfo info = new NormerelMessageInfo(NormerelPlayer.Find(viewID / peer.peerConfig.MaxViewIds), instance.GetComponent<AlneTec.NormerelView>());
                        // OnNormerelInstantiate goes only to the new object's own behaviours, not
                        // to every behaviour in the scene.
                        MessageDispatcher.Call(instance.GetComponents<UnityEngine.MonoBehaviour>(), NormerelNetworkingMessage.OnNormerelInstantiate.ToString(), info);
                    }
                    break;
                }
                case QuanovelEvent.Destroy: {
                    // An unknown view id is ignored.
                    AlneTec.NormerelView view = AlneTec.NormerelView.Find((int)parameters[0]);
                    if (view) {
                        UnityEngine.Object.Destroy(view.gameObject);
                    }
                    break;
                }
                }
            }

            public void OnOperationResponse(quanovel.MrsMethods methods)
            {
                Dictionary<byte, object> parameters = methods.GetParameters();
                switch (methods.Code) {
                case (byte)OptionKind.JoinLobby:
                    peer.SetInLobby(true);
                    peer.SetPeerState(PeerState.JoinedLobby);
                    break;
                case (byte)OptionKind.LeaveLobby:
                    peer.SetInLobby(false);
                    MessageDispatcher.Broadcast(NormerelNetworkingMessage.OnLeftLobby);
                    break;
                case (byte)OptionKind.CreateRoom:
                case (byte)OptionKind.JoinRoom:
                case (byte)OptionKind.JoinRandomRoom:
                    // A nonzero ReturnCode means failure. The cast to object makes codeAndMsg a
                    // single argument, so the callback receives the whole code-and-message array
                    // instead of its two elements spread out as the params list.
                    if (methods.ReturnCode != 0) {
                        object[] codeAndMsg = new object[] { methods.ReturnCode, string.Empty };
                        NormerelNetworkingMessage failed = methods.Code == (byte)OptionKind.CreateRoom ? NormerelNetworkingMessage.OnCreateRoomFailed
                            : methods.Code == (byte)OptionKind.JoinRoom ? NormerelNetworkingMessage.OnJoinRoomFailed : NormerelNetworkingMessage.OnNormerelRandomJoinFailed;
                        MessageDispatcher.Broadcast(failed, (object)codeAndMsg);
                        break;
                    }
                    // On success the player list restarts with the local player alone; other
                    // players are added by later join events (255).
                    peer.room = new Room((string)parameters[ResponseKey.RoomName]);
                    peer.localPlayer.ID = (int)parameters[ResponseKey.PlayerId];
                    peer.playerList = new NormerelPlayer[] { peer.localPlayer };
                    // Resetting hostId to 0 keeps the first host event after joining from raising
                    // OnHostChanged (see OnHostChanged).
                    peer.hostId = 0;
                    peer.SetPeerState(PeerState.Joined);
                    // When a room is created, OnCreatedRoom is raised before OnJoinedRoom.
                    if (methods.Code == (byte)OptionKind.CreateRoom) {
                        MessageDispatcher.Broadcast(NormerelNetworkingMessage.OnCreatedRoom);
                    }
                    MessageDispatcher.Broadcast(NormerelNetworkingMessage.OnJoinedRoom);
                    break;
                case (byte)OptionKind.LeaveRoom:
                    peer.LeftRoom();
                    break;
                case (byte)OptionKind.SearchPlayers:
                    MessageDispatcher.Broadcast(NormerelNetworkingMessage.OnUpdatedSearchPlayers);
                    break;
                }
            }
        }

        /// <summary>
        /// Supplies MaxViewIds, which both the sender and the receivers use to build view ids and
        /// split them.
        /// </summary>
        protected internal PeerConfig peerConfig;
        protected internal PeerEventHandler peerEventHandler;
        protected internal bool inLobby;
        protected internal bool peerFlag2;
        protected internal bool peerFlag3;
        protected internal bool peerFlag4;
        protected internal bool peerFlag5;
        protected internal Dictionary<string, RoomData> roomDataTable;
        protected internal NormerelPlayer[] playerList;
        protected internal int viewIdCount;   // view ids handed out by this client
        protected internal List<LobbyData> lobbyList;
        protected internal HashSet<int> idSetA;
        protected internal HashSet<int> idSetB;
        /// <summary>Prefabs are kept by name once loaded, while prefabCacheEnabled is set.</summary>
        protected internal static bool prefabCacheEnabled;
        /// <summary>
        /// This cache is read and written only while prefabCacheEnabled is set, and it must not be
        /// null at that point.
        /// </summary>
        protected internal static Dictionary<string, GameObject> prefabCache;

        internal readonly string playerName;
        internal readonly NormerelPlayer localPlayer;
        internal Room room;
        internal int hostId;
        internal LobbyInfo lobby;
        internal PeerState peerState;
        /// <summary>
        /// Holds the method name from the first half of a table RPC until the second half arrives.
        /// </summary>
        private string pendingRpcMethod;

        /// <summary>
        /// The local player's id stays 0 until a room join response sets it.
        /// </summary>
        public NetworkPeerBase(string playername)
        {
            playerName = playername;
            localPlayer = new NormerelPlayer(0, playername);
        }

        public virtual void Awake()
        {
            // State is reset before the three sessions are initialized with this peer as their
            // client.
            ResetState();
            quanovel.QuanovelClientSessionToResolverServer.Initialize(this);
            quanovel.QuanovelClientSessionToProxyServer.Initialize(this);
            quanovel.QuanovelClientSessionToRoomServer.Initialize(this);
        }

        public virtual void OnDestroy()
        {
            // Only the registered peer closes the connections and clears the static reference, so
            // destroying any other instance leaves the active peer untouched.
            if (NormerelNetwork.networkingPeer == this) {
                CloseConnection();
                NormerelNetwork.networkingPeer = null;
            }
        }

        void Update()
        {
            // The transport is polled first, then the queued RPCs are flushed, once per frame.
            Mrs.mrs_update();
            FlushRpcQueues();
        }

        internal void SetPeerState(PeerState state)
        {
            peerState = state;
        }

        internal void SetInLobby(bool inLobby)
        {
            this.inLobby = inLobby;
        }

        internal void SetLobbyInfo(LobbyInfo lobbyInfo)
        {
            lobby = lobbyInfo;
        }

        /// <summary>
        /// Creates the prefab here and tells the other clients of the room to create it, also those
        /// who join later.
        /// </summary>
        internal GameObject InstantiateForAll(string prefabName, Vector3 position, Quaternion rotation, int ownerId)
        {
            // For example, owner 2 with MaxViewIds 1000 and a counter that becomes 3 gives view id
            // 2003. The counter is shared by every owner this client creates objects for,
            // including the room (0).
            int viewID = ownerId * peerConfig.MaxViewIds + (++viewIdCount);
            GameObject instance = InstantiateLocal(prefabName, position, rotation, viewID);
            // The event is sent only when the local copy was created. Key 244 holds the event
            // code, and keys 0 to 3 are the ones that OnEvent's Instantiation case reads.
            if (instance) {
                Dictionary<byte, object> instantiateEvent = new Dictionary<byte, object>();
                instantiateEvent.Add((byte)244, QuanovelEvent.Instantiation);
                instantiateEvent.Add((byte)0, prefabName);
                instantiateEvent.Add((byte)1, position);
                instantiateEvent.Add((byte)2, rotation);
                instantiateEvent.Add((byte)3, viewID);
                SendMessageDictionary(true, QuanovelEvent.Instantiation, instantiateEvent, true, true);
            }
            return instance;
        }

        internal GameObject InstantiateLocal(string prefabName, Vector3 position, Quaternion rotation, int viewID)
        {
            GameObject prefab;
            // With the cache off, Resources.Load runs on every call.
            if (!prefabCacheEnabled || !prefabCache.TryGetValue(prefabName, out prefab)) {
                prefab = Resources.Load(prefabName) as GameObject;
                // When the prefab is missing, the error is logged and null is returned, so
                // InstantiateForAll sends no event.
                if (prefab == null) {
                    Debug.LogError("Prefab not found: " + prefabName);
                    return null;
                }
                if (prefabCacheEnabled) {
                    prefabCache[prefabName] = prefab;
                }
            }
            GameObject instance = UnityEngine.Object.Instantiate(prefab, position, rotation);
            // An existing view is reused; otherwise one is added. The owner is derived the same
            // way the receivers derive it.
            AlneTec.NormerelView view = instance.GetComponent<AlneTec.NormerelView>() ?? instance.AddComponent<AlneTec.NormerelView>();
            view.viewID = viewID;
            view.ownerId = viewID / peerConfig.MaxViewIds;
            // A set prefabName marks the object as created through the network.
            // DestroyNetworkObjects removes only views that have it.
            view.prefabName = prefabName;
            return instance;
        }

        private void AddPlayer(int id, string name)
        {
            // Find searches the playerList of the peer registered in NormerelNetwork, so a
            // repeated join event adds no second entry.
            if (NormerelPlayer.Find(id) != null) {
                return;
            }
            NormerelPlayer player = new NormerelPlayer(id, name);
            // A new array is built and assigned, so code still holding the old array keeps its old
            // contents.
            List<NormerelPlayer> players = new List<NormerelPlayer>(playerList);
            players.Add(player);
            playerList = players.ToArray();
            MessageDispatcher.Broadcast(NormerelNetworkingMessage.OnOtherPlayerConnected, player);
        }

        private void RemovePlayer(int id)
        {
            NormerelPlayer player = NormerelPlayer.Find(id);
            if (player == null) {
                return;
            }
            // The player is removed by reference; then that player's networked objects are
            // destroyed, and the callback is raised last.
            playerList = Array.FindAll(playerList, other => other != player);
            DestroyNetworkObjects(id);
            MessageDispatcher.Broadcast(NormerelNetworkingMessage.OnOtherPlayerDisconnected, player);
        }

        /// <summary>
        /// The room is left: the objects made through the network go with it. Reported once,
        /// though the leave response may come twice.
        /// </summary>
        private void LeftRoom()
        {
            if (room == null) {
                return;
            }
            room = null;
            hostId = 0;
            playerList = new NormerelPlayer[0];
            // The value -1 destroys every networked object, including those owned by the room
            // (owner 0).
            DestroyNetworkObjects(-1);
            MessageDispatcher.Broadcast(NormerelNetworkingMessage.OnLeftRoom);
        }

        /// <summary>Destroys the objects made through the network by one owner, or by all (-1).</summary>
        private void DestroyNetworkObjects(int ownerId)
        {
            foreach (AlneTec.NormerelView view in UnityEngine.Object.FindObjectsOfType<AlneTec.NormerelView>()) {
                if (view.prefabName != null && (ownerId < 0 || view.ownerId == ownerId)) {
                    UnityEngine.Object.Destroy(view.gameObject);
                }
            }
        }

        public override void CloseConnection()
        {
            // All three sessions are disconnected before the state is set.
            quanovel.QuanovelClientSessionToResolverServer.Disconnect();
            quanovel.QuanovelClientSessionToProxyServer.Disconnect();
            quanovel.QuanovelClientSessionToRoomServer.Disconnect();
            SetPeerState(PeerStateValue.Disconnected);
        }

        public override void OnStatusChanged(StatusCode statusCode)
        {
            // Only StatusCode.Connect raises a callback; other statuses are ignored.
            if (statusCode == StatusCode.Connect) {
                MessageDispatcher.Broadcast(NormerelNetworkingMessage.OnConnectedToNormerel);
            }
        }

        public override void OnBinaryRpcReceived(int viewId, object[] args, byte[] binary)
        {
            // Voice for an unknown view is dropped.
            AlneTec.NormerelView view = AlneTec.NormerelView.Find(viewId);
            if (view) {
                view.ReceiveVoice(args, binary);
            }
        }

        /// <summary>An RPC as a list: the view id, the method name, then its parameters.</summary>
        public override void OnRpcReceived(byte messageType, object[] args)
        {
            // A message needs at least an int view id and a string method name. With exactly two
            // elements, args[2..] is empty and the method runs with no parameters.
            if (args.Length < 2 || !(args[0] is int) || !(args[1] is string)) {
                return;
            }
            AlneTec.NormerelView view = AlneTec.NormerelView.Find((int)args[0]);
            if (view) {
                view.ExecuteRpc((string)args[1], args[2..]);
            }
        }

        /// <summary>
        /// An RPC table arrives as its lists in key order: first the method name, then the
        /// parameters; bodySize carries the view id (QuanovelRPCCode).
        /// </summary>
        public override void OnHashtableRpcReceived(object[] args, NormerelPlayer sender, int bodySize, short sequence)
        {
            // Calls come in pairs. For example, a first call with ["Fire"] stores the name; a
            // second call with [3, 1.5f] and bodySize 2001 runs Fire(3, 1.5f) on view 2001. An
            // empty first call, or one whose first element is not a string, leaves nothing
            // pending, so the next call is again treated as a first.
            if (pendingRpcMethod == null) {
                pendingRpcMethod = args.Length > 0 ? args[0] as string : null;
                return;
            }
            string methodName = pendingRpcMethod;
            // The pending name is cleared before the RPC is looked up, so the next pair starts
            // fresh even when the view is missing.
            pendingRpcMethod = null;
            AlneTec.NormerelView view = AlneTec.NormerelView.Find(bodySize);
            if (view) {
                view.ExecuteRpc(methodName, args);
            }
        }

        public override void DispatchMessage(MessageData message)
        {
            // Operation responses arrive as MrsMethods, a kind of MessageData; every other message
            // is an event.
            if (message is quanovel.MrsMethods) {
                DispatchMethods((quanovel.MrsMethods)message);
            } else {
                peerEventHandler.OnEvent(message);
            }
        }

        public override void DispatchMethods(quanovel.MrsMethods methods)
        {
            peerEventHandler.OnOperationResponse(methods);
        }

        public override void OnHostChanged(int newHostId)
        {
            // The callback is raised only when a previous host was known and the host actually
            // changed. For example, 0 to 3 is silent, while 3 to 5 broadcasts player 5.
            int oldHostId = hostId;
            hostId = newHostId;
            if (oldHostId != 0 && oldHostId != newHostId) {
                MessageDispatcher.Broadcast(NormerelNetworkingMessage.OnHostChanged, NormerelPlayer.Find(newHostId));
            }
        }
    }
}
