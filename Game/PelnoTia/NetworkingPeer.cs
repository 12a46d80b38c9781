/*
 * Keeps a single peer object alive across scene loads. The first instance to wake sets a static
 * flag, marks its GameObject to survive loading, resets its lobby, room, player and id-tracking
 * state, and only then runs the base Awake. Any later instance destroys its own GameObject
 * instead.
 */
using System.Collections.Generic;
using UnityEngine;
using Protocol.Messages;

namespace PelnoTia
{
    internal class NetworkingPeer : NetworkPeerBase
    {
        public static bool m_IsCreated;

        public NetworkingPeer(string playername) : base(playername)
        {
        }

        public override void Awake()
        {
            // 既に生成済みなら自身を破棄する
            if (m_IsCreated)
            {
                // Unity defers Destroy to the end of the frame, so the return is what stops the
                // duplicate from initializing.
                UnityEngine.Object.Destroy(gameObject);
                return;
            }
            m_IsCreated = true;
            UnityEngine.Object.DontDestroyOnLoad(gameObject);

            peerConfig = new NetworkPeerBase.PeerConfig();
            peerEventHandler = new NetworkPeerBase.PeerEventHandler(this);
            inLobby = false;
            peerFlag2 = false;
            roomDataTable = new Dictionary<string, RoomData>();
            playerList = new NormerelPlayer[0];
            peerFlag3 = false;
            NetworkPeerBase.prefabCacheEnabled = true;
            NetworkPeerBase.prefabCache = new Dictionary<string, GameObject>();
            peerFlag4 = false;
            viewIdCount = 0;
            lobbyList = new List<LobbyData>();
            idSetA = new HashSet<int>();
            idSetB = new HashSet<int>();
            SetPeerState(PeerState.PeerCreated);
            SetInLobby(false);
            SetLobbyInfo(LobbyInfo.Default);
            peerFlag5 = false;

            base.Awake();
        }

        public override void OnDestroy()
        {
            // Base cleanup runs first, and then this component is removed from its GameObject.
            base.OnDestroy();
            UnityEngine.Object.Destroy(this);
        }
    }
}
