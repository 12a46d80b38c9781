/*
 * Manages one static connection from the client to the room server through the native Mrs library
 * and routes its traffic to the client core given to Initialize. Connect opens the link and
 * registers the callbacks. Once the link is up, OnConnectCallback attaches an ECDH cipher and
 * starts key exchange, and OnKeyExchange stores the room handle and asks the client to send its
 * login. Each Send method serializes a request into a buffer and writes it as a record on that
 * handle, with option bits for reliability and encryption. Incoming records are decoded by payload
 * type into reused static message objects and passed to matching client handlers. The disconnect
 * and error callbacks notify the client and tear the connection down through Disconnect.
 */
using System;
using System.Linq;
using PelnoTia;
using PelnoTia.Definitions;
using UnityEngine;
using UnityEngine.SceneManagement;


namespace quanovel
{
    internal class QuanovelClientSessionToRoomServer
    {
        /// <summary>
        /// True from a successful Connect until PrepareTrustedDisconnect or Disconnect clears it; a
        /// disconnect callback that arrives while it is set logs an extra error for an unexpected
        /// drop.
        /// </summary>
        private static bool isUntrustedDisconnect = false;

		/// <summary>
		/// Set by Initialize; every callback below calls into it, so Initialize must run before
		/// Connect.
		/// </summary>
		private static App.Session.MrsClientBase s_Client = null;
        /// <summary>
        /// Handle returned by mrs_connect, used to register callbacks and to close; it is zero
        /// while no connection is open.
        /// </summary>
        private static IntPtr s_pConnectModule = IntPtr.Zero;
        /// <summary>
        /// Set only after key exchange completes and cleared by Disconnect, so sends before then or
        /// after it go to a zero handle.
        /// </summary>
        private static IntPtr s_pRoomModule = IntPtr.Zero;

        /// <summary>
        /// One decode target per incoming payload type, created once and reused for every record of
        /// that type; each handler receives a reference to that shared instance.
        /// </summary>
        private static Messages.LedgerEntry s_RoomLoginPlayerResponse = new Messages.LedgerEntry();
        private static Messages.PairRecord s_RoomJoinedPlayerResponse = new Messages.PairRecord();
        private static Messages.LinkedPair s_RoomLeftPlayerResponse = new Messages.LinkedPair();
        private static Messages.CountRecord s_RoomUpdateHostIdResponse = new Messages.CountRecord();
        private static Messages.EnvelopePacket s_RoomRPCResponse = new Messages.EnvelopePacket();
        private static Protocol.Messages.EnvelopeBatch s_RoomRPCBufferResponse = new Protocol.Messages.EnvelopeBatch();

        private static Protocol.Messages.CompositeMessage s_RoomServerInstantiateSceneObjectRequest = new Protocol.Messages.CompositeMessage();
        private static Protocol.Messages.CounterPacket s_RoomServerDestroySceneObjectRequest = new Protocol.Messages.CounterPacket();
        private static Protocol.Messages.WrappedPacket s_RoomServerRPCRequest = new Protocol.Messages.WrappedPacket();

		/// <summary>
		/// All state and members are static, so an instance carries nothing.
		/// </summary>
		public QuanovelClientSessionToRoomServer()
		{
		}

		public static void Initialize(App.Session.MrsClientBase client)
		{
			s_Client = client;
		}

        public static bool Connect(Mrs.MrsConnectionType type, string host, ushort port)
        {
            // mrs_connect returns zero on immediate failure; in that case the last error is logged
            // and no callbacks are registered.
            s_pConnectModule = Mrs.mrs_connect(type, host, port, NormerelNetworkSettings.NormerelServerSettings.ServerConnectWaitTime);
            if (s_pConnectModule == IntPtr.Zero) {
                if (type == Mrs.MrsConnectionType.TCP) {
                    QuanovelLogger.MRSEXT_LOG_ERR("TCP connection failed to quanovel_room_server. last error={0}", Mrs.mrs_get_last_error());
                } else if (type == Mrs.MrsConnectionType.UDP) {
                    QuanovelLogger.MRSEXT_LOG_ERR("UDP connection failed to quanovel_room_server. last error={0}", Mrs.mrs_get_last_error());
                } else {
                    QuanovelLogger.MRSEXT_LOG_ERR("Invalid connect protocol to quanovel_room_server. type={0}", type.ToString());
                }
                return false;
            }

            // Callbacks are registered only after a non-zero handle comes back, and a true result
            // means only that the attempt started; success arrives later in OnConnectCallback.
            Mrs.mrs_set_connect_callback(s_pConnectModule, new Mrs.MrsConnectCallback(OnConnectCallback));
            Mrs.mrs_set_disconnect_callback(s_pConnectModule, new Mrs.MrsDisconnectCallback(OnDisconnectCallback));
            Mrs.mrs_set_error_callback(s_pConnectModule, new Mrs.MrsErrorCallback(OnErrorCallback));
            Mrs.mrs_set_read_record_callback(s_pConnectModule, new Mrs.MrsReadRecordCallback(OnReadRecordCallback));
            if (type == Mrs.MrsConnectionType.TCP) {
                QuanovelLogger.MRSEXT_LOG_INFO("TCP connect start to quanovel_room_server.");
            } else if (type == Mrs.MrsConnectionType.UDP) {
                QuanovelLogger.MRSEXT_LOG_INFO("UDP connect start to quanovel_room_server.");
            }

            // Set only after setup succeeds, so a failed attempt leaves the flag as it was.
            isUntrustedDisconnect = true;
            return true;
        }

        /// <summary>
        /// Call this before a disconnect the caller expects, so OnDisconnectCallback skips the
        /// extra error line.
        /// </summary>
        public static void PrepareTrustedDisconnect()
        {
            isUntrustedDisconnect = false;
        }

        public static void Disconnect()
        {
            isUntrustedDisconnect = false;

            // Closing only when a handle exists makes a second Disconnect skip mrs_close.
            if (s_pConnectModule != IntPtr.Zero) {
                Mrs.mrs_close(s_pConnectModule);
                s_pConnectModule = IntPtr.Zero; // クローズ後発生しうるアクセスを防ぐためNULLで初期化する
            }
            s_pRoomModule = IntPtr.Zero;
        }

        public static void Update()
        {
        }

        /// <summary>
        /// Serializes into a buffer that starts at 1024 bytes; if Write fails, the method returns
        /// without sending anything and without telling the caller.
        /// </summary>
        public static void Send_Room_LoginPlayer(bool isReliable, bool isEncrypt, ref Messages.ValueRecord request)
        {
            Protocol2.Buffer buffer = new Protocol2.Buffer(1024);
            if (!request.Write(ref buffer)) {
                return;
            }

            // Unreliable sends set bits 2 and 4, and encryption sets bit 1; reliable and encrypted
            // gives 1, unreliable and unencrypted gives 6, and unreliable and encrypted gives 7.
            ushort options = 0;
            if (!isReliable) {
                options |= 2;
                options |= 4;
            }
            if (isEncrypt) {
                options |= 1;
            }

            // Login and host-id requests are tagged with MessageId(), while the two RPC sends use
            // GetTypeId().
            Mrs.mrs_write_record(s_pRoomModule, options, request.MessageId(), buffer.GetData(), buffer.GetDataLen());
        }

        public static void Send_Room_UpdateHostId(bool isReliable, bool isEncrypt, ref Messages.AmountRecord request)
        {
            Protocol2.Buffer buffer = new Protocol2.Buffer(1024);
            if (!request.Write(ref buffer)) {
                return;
            }

            ushort options = 0;
            if (!isReliable) {
                options |= 2;
                options |= 4;
            }
            if (isEncrypt) {
                options |= 1;
            }

            Mrs.mrs_write_record(s_pRoomModule, options, request.MessageId(), buffer.GetData(), buffer.GetDataLen());
        }

        /// <summary>
        /// Same flow as Send_Room_LoginPlayer, except that the record id comes from GetTypeId().
        /// </summary>
        public static void Send_Room_RPC(bool isReliable, bool isEncrypt, ref Messages.SyncPacket request)
        {
            Protocol2.Buffer buffer = new Protocol2.Buffer(1024);
            if (!request.Write(ref buffer)) {
                return;
            }

            ushort options = 0;
            if (!isReliable) {
                options |= 2;
                options |= 4;
            }
            if (isEncrypt) {
                options |= 1;
            }

            Mrs.mrs_write_record(s_pRoomModule, options, request.GetTypeId(), buffer.GetData(), buffer.GetDataLen());
        }

        /// <summary>
        /// Sends a batch request under the same option rules, again using GetTypeId() for the
        /// record id.
        /// </summary>
        public static void Send_Room_RPCBuffer(bool isReliable, bool isEncrypt, ref Messages.SyncPacketBatch request)
        {
            Protocol2.Buffer buffer = new Protocol2.Buffer(1024);
            if (!request.Write(ref buffer)) {
                return;
            }

            ushort options = 0;
            if (!isReliable) {
                options |= 2;
                options |= 4;
            }
            if (isEncrypt) {
                options |= 1;
            }

            Mrs.mrs_write_record(s_pRoomModule, options, request.GetTypeId(), buffer.GetData(), buffer.GetDataLen());
        }

        [AOT.MonoPInvokeCallback(typeof(Mrs.MrsConnectCallback))]
        private static void OnConnectCallback(IntPtr pQuanovelRoom, IntPtr connection_data)
        {
            // Sets the connection's maximum read buffer size to uint.MaxValue before key exchange
            // and before any record arrives.
            Mrs.mrs_connection_set_readbuf_max_size(pQuanovelRoom, uint.MaxValue);

            // The log line follows the configured HostProtocol, not the type passed to Connect.
            if (NormerelNetworkSettings.NormerelServerSettings.HostProtocol == ConnectionProtocol.TCP) {
                QuanovelLogger.MRSEXT_LOG_DEBUG("TCP connect succeeded to quanovel_room_server.");
            } else if (NormerelNetworkSettings.NormerelServerSettings.HostProtocol == ConnectionProtocol.UDP) {
                QuanovelLogger.MRSEXT_LOG_DEBUG("UDP connect succeeded to quanovel_room_server.");
            }

            // Every connection gets an ECDH cipher and a key exchange; the room handle stays zero
            // until OnKeyExchange runs.
            Mrs.mrs_set_cipher(pQuanovelRoom, Mrs.mrs_cipher_create(Mrs.MrsCipherType.ECDH));
            Mrs.mrs_key_exchange(pQuanovelRoom, new Mrs.MrsKeyExchangeCallback(OnKeyExchange));
        }

        [AOT.MonoPInvokeCallback(typeof(Mrs.MrsKeyExchangeCallback))]
        private static void OnKeyExchange(IntPtr pQuanovelRoom, IntPtr connection_data)
        {
            QuanovelLogger.MRSEXT_LOG_DEBUG("Key exchange succeeded to quanovel_room_server.");
            // The handle is stored before login is requested, so the login send goes out on the
            // live connection.
            s_pRoomModule = pQuanovelRoom;

            s_Client.SendRoomLogin();
        }

        [AOT.MonoPInvokeCallback(typeof(Mrs.MrsDisconnectCallback))]
        private static void OnDisconnectCallback(IntPtr pQuanovelRoom, IntPtr connection_data)
        {
            QuanovelLogger.MRSEXT_LOG_DEBUG("Disconected from quanovel_room_server.");
            // Connect sets this flag and PrepareTrustedDisconnect clears it, so this branch marks
            // drops that the caller did not prepare for.
            if (isUntrustedDisconnect) {
                QuanovelLogger.MRSEXT_LOG_ERR("Internal ERROR from quanovel_room_server. (perhaps server down.)");
            }

            // The client core is notified before the handle is closed; Disconnect then clears the
            // untrusted flag and the handle.
            s_Client.OnRoomServerDisconnected();
            Disconnect();
        }

        [AOT.MonoPInvokeCallback(typeof(Mrs.MrsErrorCallback))]
        private static void OnErrorCallback(IntPtr pQuanovelRoom, IntPtr connection_data, Mrs.MrsConnectionError status)
        {
            // The status is logged together with the library's text for it before any state
            // changes.
            QuanovelLogger.MRSEXT_LOG_ERR("Error from quanovel_room_server. status={0}({1})", status, Mrs.ToString(Mrs.mrs_get_connection_error_string(status)));

            // Every error is treated as a lost connection: the client core is told and the handles
            // are cleared before the specific cause is reported.
            s_Client.OnRoomServerDisconnected();
            Disconnect();

            // PEER_CONNECTION_HARD_LIMIT_OVER is reported only through OnMaxConnectionsReached;
            // every other status goes to OnConnectionFailed.
            switch (status) {
            case Mrs.MrsConnectionError.PEER_CONNECTION_HARD_LIMIT_OVER:
                {
                    s_Client.OnMaxConnectionsReached();
                    break;
                }
            default:
                {
                    // Defaults to ExceptionOnConnect; only KEEPALIVE_TIMEOUT maps to
                    // TimeoutDisconnect.
                    PelnoTia.DisconnectCause error = DisconnectCause.ExceptionOnConnect;
                    switch (status) {
                    case Mrs.MrsConnectionError.KEEPALIVE_TIMEOUT:
                        {
                            error = DisconnectCause.TimeoutDisconnect;
                            break;
                        }
                    }
                    s_Client.OnConnectionFailed(error);
                    break;
                }
            }

            return;
        }

        [AOT.MonoPInvokeCallback(typeof(Mrs.MrsReadRecordCallback))]
        private static void OnReadRecordCallback(IntPtr pQuanovelRoom, IntPtr connection_data, uint seqnum, ushort options, ushort payload_type, IntPtr payload, uint payload_len)
        {
            // The native payload is copied into a managed buffer first, and the using block
            // disposes that buffer on every exit, including the early returns after a failed
            // decode.
            using (Protocol2.Buffer payload_buf = new Protocol2.Buffer(1024)) {
                if (!payload_buf.Write(Mrs.ToBytes(payload, payload_len), payload_len)) {
                    return;
                }

                Protocol2.Buffer buf = payload_buf;
                // Payload types 4005 to 4019 are routed to their decoders and handlers; any other
                // type is logged as an error and dropped.
                switch (payload_type) {
                case 4005:
                    {
                        QuanovelLogger.MRSEXT_LOG_DEBUG("Receive from quanovel_room_server (player login result).");
                        // A record that fails to parse is dropped without notifying the client core.
                        if (!s_RoomLoginPlayerResponse.Read(ref buf)) {
                            return;
                        }
                        s_Client.HandleRoomLoginResponse(ref s_RoomLoginPlayerResponse);
                        break;
                    }
                case 4007:
                    {
                        QuanovelLogger.MRSEXT_LOG_DEBUG("Receive from quanovel_room_server (joined another player).");
                        if (!s_RoomJoinedPlayerResponse.Read(ref buf)) {
                            return;
                        }
                        s_Client.HandlePlayerJoined(ref s_RoomJoinedPlayerResponse);
                        break;
                    }
                case 4009:
                    {
                        QuanovelLogger.MRSEXT_LOG_DEBUG("Receive from quanovel_room_server (left another player).");
                        if (!s_RoomLeftPlayerResponse.Read(ref buf)) {
                            return;
                        }
                        s_Client.HandlePlayerLeft(ref s_RoomLeftPlayerResponse);
                        break;
                    }
                case 4011:
                    {
                        QuanovelLogger.MRSEXT_LOG_DEBUG("Receive from quanovel_room_server (update host id).");
                        if (!s_RoomUpdateHostIdResponse.Read(ref buf)) {
                            return;
                        }
                        s_Client.HandleHostIdUpdate(ref s_RoomUpdateHostIdResponse);
                        break;
                    }
                case 4013:
                    {
                        QuanovelLogger.MRSEXT_LOG_DEBUG("Receive from quanovel_room_server (RPC).");
                        if (!s_RoomRPCResponse.Read(ref buf)) {
                            return;
                        }
                        s_Client.HandleIncomingMessage(ref s_RoomRPCResponse);
                        break;
                    }
                case 4015:
                    {
                        QuanovelLogger.MRSEXT_LOG_DEBUG("Receive from quanovel_room_server (RPC buffer).");
                        if (!s_RoomRPCBufferResponse.Read(ref buf)) {
                            return;
                        }
                        s_Client.HandleRpcBuffer(ref s_RoomRPCBufferResponse);
                        break;
                    }
                case 4017:
                    {
                        QuanovelLogger.MRSEXT_LOG_DEBUG("Receive from quanovel_room_server (SVC_INSTANTIATE).");
                        if (!s_RoomServerInstantiateSceneObjectRequest.Read(ref buf)) {
                            return;
                        }
                        s_Client.HandleSceneInstantiate(ref s_RoomServerInstantiateSceneObjectRequest);
                        break;
                    }
                case 4018:
                    {
                        QuanovelLogger.MRSEXT_LOG_DEBUG("Receive from quanovel_room_server (SVC_DESTROY).");
                        if (!s_RoomServerDestroySceneObjectRequest.Read(ref buf)) {
                            return;
                        }
                        s_Client.HandleSceneDestroy(ref s_RoomServerDestroySceneObjectRequest);
                        break;
                    }
                case 4019:
                    {
                        QuanovelLogger.MRSEXT_LOG_DEBUG("Receive from quanovel_room_server (SVC_RPC).");
                        if (!s_RoomServerRPCRequest.Read(ref buf)) {
                            return;
                        }
                        s_Client.HandleRemoteRpc(ref s_RoomServerRPCRequest);
                        break;
                    }
                default:
                    {
                        QuanovelLogger.MRSEXT_LOG_ERR("Invalid receive from quanovel_room_server. payload_type={0}.", payload_type);
                        break;
                    }
                }
            }
        }
    }
}
