/*
 * Drives one client connection to the proxy server through the Mrs native library. Initialize must
 * supply the client object before Connect, because the callbacks report back to it. Connect opens
 * the link and registers callbacks; OnConnectCallback then installs an ECDH cipher and starts key
 * exchange, and OnKeyExchange stores the usable handle and asks the client to send the proxy
 * authentication check. Send_ methods serialize a request where one is given, pack reliability and
 * encryption into an options word and write one record, while OnReadRecordCallback decodes
 * incoming records by payload type for the matching client handler. The disconnect and error
 * callbacks return the client to idle and clear the handles.
 */
using System;
using PelnoTia;
using PelnoTia.Definitions;
using App.Session;
using Messages;

namespace quanovel
{
    /// <summary>
    /// All state is static, so the class serves a single proxy connection per process.
    /// </summary>
    internal class QuanovelClientSessionToProxyServer
    {
        #region Private Variables

        /// <summary>
        /// True from a successful Connect until Disconnect runs, so a disconnect reported while it
        /// is still true was not requested through Disconnect and is logged as an error in
        /// OnDisconnectCallback.
        /// </summary>
        private static bool                         isUntrustedDisconnect = false;

        /// <summary>
        /// Receiver of events and decoded responses from the callbacks, set by Initialize.
        /// </summary>
        private static MrsClientBase                s_Client = null;
        /// <summary>
        /// Handle returned by mrs_connect; callbacks are registered on it and Disconnect closes it,
        /// while IntPtr.Zero marks that no connection is open.
        /// </summary>
        private static IntPtr                       s_pConnectModule      = IntPtr.Zero;
        /// <summary>
        /// Handle given to the key exchange callback; every send writes to it, so sends before the
        /// key exchange finishes, or after Disconnect, go to IntPtr.Zero.
        /// </summary>
        private static IntPtr                       s_pProxyModule        = IntPtr.Zero;

        /// <summary>
        /// One reusable instance per response type: every record of that type is read into the same
        /// object and then passed by ref to the client handler, so a handler sees the latest
        /// decoded record in it.
        /// </summary>
        private static TimedHeaderMessage       s_ProxyCheckResponse           = new TimedHeaderMessage();
        private static ChecksumMessage          s_MasterCheckResponse          = new ChecksumMessage();
        private static ItemListMessage          s_MasterLobbyForceJoinResponse = new ItemListMessage();
        private static FlaggedHeaderMessage     s_MasterLobbyUpdateResponse    = new FlaggedHeaderMessage();
        private static NumberedMessage          s_MasterRoomCreateResponse     = new NumberedMessage();
        private static NumberedIdMessage        s_MasterRoomForceJoinResponse  = new NumberedIdMessage();
        private static NumberedAnchorMessage    s_MasterRoomJoinResponse       = new NumberedAnchorMessage();
        private static TimedEvent               s_MasterRoomRandomJoinResponse = new TimedEvent();
        private static BatchRecord              s_MasterRoomLeaveResponse      = new BatchRecord();
        private static LevelByte                s_MasterRoomUpdateMaxPlayersResponse = new LevelByte();
        private static FlagByte                 s_MasterRoomUpdateIsVisibleResponse = new FlagByte();
        private static RankByte                 s_MasterRoomUpdateIsOpenResponse = new RankByte();
        private static EquipSlots               s_MasterRoomUpdateRoomParametersResponse = new EquipSlots();
        private static TaggedEntry              s_MasterRoomUpdateResponse = new TaggedEntry();
        private static BigEntryList             s_MasterSearchPlayersResponse = new BigEntryList();
        private static ZoneInfo                 s_MasterStatsUpdateResponse = new ZoneInfo();

        #endregion Private Variables
        #region Public Methods

        // -------------------------------------------
        // Methods for communicate to quanovel_proxy_server
        // -------------------------------------------

        public static void Initialize(MrsClientBase client)
        {
            s_Client = client;
        }

        /// <summary>
        /// Returns true only when the native connect call produced a handle and the callbacks were
        /// bound; how the handshake goes is reported later through the callbacks.
        /// </summary>
        public static bool Connect(Mrs.MrsConnectionType type, string host, UInt16 port)
        {
            // The wait time comes from the shared server settings rather than from a parameter.
            s_pConnectModule = Mrs.mrs_connect(type, host, port, NormerelNetworkSettings.NormerelServerSettings.ServerConnectWaitTime);

            // A zero handle means the attempt failed; the last library error is logged, no
            // callbacks are registered and isUntrustedDisconnect stays unchanged.
            if(s_pConnectModule == IntPtr.Zero) {
                if(type == Mrs.MrsConnectionType.TCP) {
                    QuanovelLogger.MRSEXT_LOG_ERR("TCP connection failed to quanovel_proxy_server. last error={0}", Mrs.mrs_get_last_error());
                }
                else if(type == Mrs.MrsConnectionType.UDP) {
                    QuanovelLogger.MRSEXT_LOG_ERR("UDP connection failed to quanovel_proxy_server. last error={0}", Mrs.mrs_get_last_error());
                }
                else {
                    // Reached when the handle is zero and the type is neither TCP nor UDP.
                    QuanovelLogger.MRSEXT_LOG_ERR("Invalid connect protocol to quanovel_proxy_server. type={0}", type.ToString());
                }
                return false;
            }

            // All four callbacks are bound to the connect handle; the connect callback continues
            // with encryption setup, and received records arrive in OnReadRecordCallback.
            Mrs.mrs_set_connect_callback(s_pConnectModule, OnConnectCallback);
            Mrs.mrs_set_disconnect_callback(s_pConnectModule, OnDisconnectCallback);
            Mrs.mrs_set_error_callback(s_pConnectModule, OnErrorCallback);
            Mrs.mrs_set_read_record_callback(s_pConnectModule, OnReadRecordCallback);

            if(type == Mrs.MrsConnectionType.TCP) {
                QuanovelLogger.MRSEXT_LOG_INFO("TCP connect start to quanovel_proxy_server.");
            }
            else if(type == Mrs.MrsConnectionType.UDP) {
                QuanovelLogger.MRSEXT_LOG_INFO("UDP connect start to quanovel_proxy_server.");
            }

            // Set only on this success path, so from here on a disconnect not requested through
            // Disconnect is logged as an error.
            isUntrustedDisconnect = true;
            return true;
        }

        /// <summary>
        /// Calling it again does nothing beyond re-clearing fields, because the connect handle is
        /// zeroed after closing.
        /// </summary>
        public static void Disconnect()
        {
            // Cleared before closing so that a disconnect reported for this close is not treated
            // as unexpected.
            isUntrustedDisconnect = false;
            if (IntPtr.Zero != s_pConnectModule) {
                Mrs.mrs_close(s_pConnectModule);
                s_pConnectModule = IntPtr.Zero;
            }
            // The proxy handle is zeroed without a separate close call; only the connect handle is
            // passed to mrs_close.
            s_pProxyModule = IntPtr.Zero;
        }


        public static void Update()
        {
        }

        // Proxy_Check: request quanovel_proxy_server's authentication.
        public static void Send_Proxy_Check(bool isReliable, bool isEncrypt, ref LabeledBlock request)
        {
            // Each request is serialized into a fresh buffer created with size 1024.
            Protocol2.Buffer buffer = new Protocol2.Buffer(1024);

            // If serialization fails the method returns without sending anything and without
            // reporting the failure to the caller.
            if(!request.Write(ref buffer)) {
                return;
            }

            // Options start at zero: an unreliable send adds 0x02 and 0x04, and encryption adds
            // 0x01, so reliable plain is 0x0000, reliable encrypted 0x0001, unreliable plain
            // 0x0006 and unreliable encrypted 0x0007. Every Send_ method below builds the word the
            // same way.
            UInt16 options = 0;
            if(!isReliable) {
                options |= 0x02;
                options |= 0x04;
            }

            if(isEncrypt) {
                options |= 0x01;
            }

            // The opcode comes from the request's OpcodeId property; the record goes to
            // s_pProxyModule, not to the connect handle.
            Mrs.mrs_write_record(s_pProxyModule, options, request.OpcodeId, buffer.GetData(), buffer.GetDataLen());
        }

        // Master_Check: request quanovel_master_server's authentication.
        public static void Send_Master_Check(bool isReliable, bool isEncrypt, ref QuadMessage request)
        {
            // Same serialize, options and write steps as Send_Proxy_Check, with the master-check
            // request type.
            Protocol2.Buffer buffer = new Protocol2.Buffer(1024);

            if(!request.Write(ref buffer)) {
                return;
            }

            UInt16 options = 0;
            if(!isReliable) {
                options |= 0x02;
                options |= 0x04;
            }

            if(isEncrypt) {
                options |= 0x01;
            }

            // Opcode taken from request.GetOpcode(), as in the lobby join and room create and join
            // sends below.
            Mrs.mrs_write_record(s_pProxyModule, options, request.GetOpcode(), buffer.GetData(), buffer.GetDataLen());
        }

        // Master_Lobby_ForceJoin: connect this client to lobby.
        public static void Send_Master_Lobby_ForceJoin(bool isReliable, bool isEncrypt, ref PayloadMessage request)
        {
            // Built like Send_Master_Check; only the request type differs.
            Protocol2.Buffer buffer = new Protocol2.Buffer(1024);

            if(!request.Write(ref buffer)) {
                return;
            }

            UInt16 options = 0;
            if(!isReliable) {
                options |= 0x02;
                options |= 0x04;
            }

            if(isEncrypt) {
                options |= 0x01;
            }

            Mrs.mrs_write_record(s_pProxyModule, options, request.GetOpcode(), buffer.GetData(), buffer.GetDataLen());
        }

        // Master_Lobby_Leave: leave lobby.
        public static void Send_Master_Lobby_Leave(bool isReliable, bool isEncrypt)
        {
            // No request object is taken, so there is no buffer and no serialization step that
            // could fail.
            UInt16 options = 0;
            if(!isReliable) {
                options |= 0x02;
                options |= 0x04;
            }

            if(isEncrypt) {
                options |= 0x01;
            }

            // Sends fixed opcode 2010 with an empty payload (null data, length 0).
            Mrs.mrs_write_record(s_pProxyModule, options, 2010, null, 0);
        }

        // Master_Room_Create: create room and connect this client to room.
        public static void Send_Master_Room_Create(bool isReliable, bool isEncrypt, ref TripleFlagMessage request)
        {
            // Room creation request, written with the opcode the request object reports.
            Protocol2.Buffer buffer = new Protocol2.Buffer(1024);

            if(!request.Write(ref buffer)) {
                return;
            }

            UInt16 options = 0;
            if(!isReliable) {
                options |= 0x02;
                options |= 0x04;
            }

            if(isEncrypt) {
                options |= 0x01;
            }

            Mrs.mrs_write_record(s_pProxyModule, options, request.GetOpcode(), buffer.GetData(), buffer.GetDataLen());
        }

        // Master_Room_Join: connect to room.
        public static void Send_Master_Room_Join(bool isReliable, bool isEncrypt, ref FlagHeaderMessage request)
        {
            // Room join request, serialized and flagged like the create request above.
            Protocol2.Buffer buffer = new Protocol2.Buffer(1024);

            if(!request.Write(ref buffer)) {
                return;
            }

            UInt16 options = 0;
            if(!isReliable) {
                options |= 0x02;
                options |= 0x04;
            }

            if(isEncrypt) {
                options |= 0x01;
            }

            Mrs.mrs_write_record(s_pProxyModule, options, request.GetOpcode(), buffer.GetData(), buffer.GetDataLen());
        }

        // Master_Room_ForceJoin: connect to room.
        public static void Send_Master_Room_ForceJoin(bool isReliable, bool isEncrypt, ref FlaggedBodyMessage request)
        {
            // Force-join variant; options are built as in every other send, so isReliable false
            // yields bits 0x06.
            Protocol2.Buffer buffer = new Protocol2.Buffer(1024);

            if(!request.Write(ref buffer)) {
                return;
            }

            UInt16 options = 0;
            if(!isReliable) {
                options |= 0x02;
                options |= 0x04;
            }

            if(isEncrypt) {
                options |= 0x01;
            }

            Mrs.mrs_write_record(s_pProxyModule, options, request.GetOpcode(), buffer.GetData(), buffer.GetDataLen());
        }

        // Master_Room_RandomJoin: connect to random room.
        public static void Send_Master_Room_RandomJoin(bool isReliable, bool isEncrypt, ref ItemSlotSet request)
        {
            // Random-join request; from here on the opcode comes from request.MessageId() instead
            // of GetOpcode().
            Protocol2.Buffer buffer = new Protocol2.Buffer(1024);

            if(!request.Write(ref buffer)) {
                return;
            }

            UInt16 options = 0;
            if(!isReliable) {
                options |= 0x02;
                options |= 0x04;
            }

            if(isEncrypt) {
                options |= 0x01;
            }

            Mrs.mrs_write_record(s_pProxyModule, options, request.MessageId(), buffer.GetData(), buffer.GetDataLen());
        }

        // Master_SearchPlayers: search players.
        public static void Send_Master_SearchPlayers(bool isReliable, bool isEncrypt, ref BigTagList request)
        {
            // Player search request, following the same 1024-size buffer pattern.
            Protocol2.Buffer buffer = new Protocol2.Buffer(1024);

            if(!request.Write(ref buffer)) {
                return;
            }

            UInt16 options = 0;
            if(!isReliable) {
                options |= 0x02;
                options |= 0x04;
            }

            if(isEncrypt) {
                options |= 0x01;
            }

            Mrs.mrs_write_record(s_pProxyModule, options, request.MessageId(), buffer.GetData(), buffer.GetDataLen());
        }

        // Master_Room_UpdateMaxPlayers: Change the maximum number of room users.
        public static void Send_Master_Room_UpdateMaxPlayers(bool isReliable, bool isEncrypt, ref StatusByte request)
        {
            // The method returns once the record is handed to mrs_write_record; it does not wait
            // for any reply.
            Protocol2.Buffer buffer = new Protocol2.Buffer(1024);

            if(!request.Write(ref buffer)) {
                return;
            }

            UInt16 options = 0;
            if(!isReliable) {
                options |= 0x02;
                options |= 0x04;
            }

            if(isEncrypt) {
                options |= 0x01;
            }

            Mrs.mrs_write_record(s_pProxyModule, options, request.MessageId(), buffer.GetData(), buffer.GetDataLen());
        }

        // Master_Room_UpdateIsVisible: Change the visible flag of the room.
        public static void Send_Master_Room_UpdateIsVisible(bool isReliable, bool isEncrypt, ref ModeByte request)
        {
            // Visibility change request, sent with the opcode from MessageId().
            Protocol2.Buffer buffer = new Protocol2.Buffer(1024);

            if(!request.Write(ref buffer)) {
                return;
            }

            UInt16 options = 0;
            if(!isReliable) {
                options |= 0x02;
                options |= 0x04;
            }

            if(isEncrypt) {
                options |= 0x01;
            }

            Mrs.mrs_write_record(s_pProxyModule, options, request.MessageId(), buffer.GetData(), buffer.GetDataLen());
        }

        // Master_Room_UpdateIsOpen: Change the open flag of the room.
        public static void Send_Master_Room_UpdateIsOpen(bool isReliable, bool isEncrypt, ref CountByte request)
        {
            // Open-flag change request, built the same way as the visibility change.
            Protocol2.Buffer buffer = new Protocol2.Buffer(1024);

            if(!request.Write(ref buffer)) {
                return;
            }

            UInt16 options = 0;
            if(!isReliable) {
                options |= 0x02;
                options |= 0x04;
            }

            if(isEncrypt) {
                options |= 0x01;
            }

            Mrs.mrs_write_record(s_pProxyModule, options, request.MessageId(), buffer.GetData(), buffer.GetDataLen());
        }

        // Master_Room_UpdateRoomParameters: Change the room parameter.
        public static void Send_Master_Room_UpdateRoomParameters(bool isReliable, bool isEncrypt, ref SlotList request)
        {
            // Room parameter change request; a false return from request.Write cancels the send.
            Protocol2.Buffer buffer = new Protocol2.Buffer(1024);

            if(!request.Write(ref buffer)) {
                return;
            }

            UInt16 options = 0;
            if(!isReliable) {
                options |= 0x02;
                options |= 0x04;
            }

            if(isEncrypt) {
                options |= 0x01;
            }

            Mrs.mrs_write_record(s_pProxyModule, options, request.MessageId(), buffer.GetData(), buffer.GetDataLen());
        }

        // Master_Room_UpdateLobbyParameters
        public static void Send_Master_Room_UpdateLobbyParameters(bool isReliable, bool isEncrypt, ref TagList request)
        {
            // Lobby parameter request, also keyed by MessageId().
            Protocol2.Buffer buffer = new Protocol2.Buffer(1024);

            if(!request.Write(ref buffer)) {
                return;
            }

            UInt16 options = 0;
            if(!isReliable) {
                options |= 0x02;
                options |= 0x04;
            }

            if(isEncrypt) {
                options |= 0x01;
            }

            Mrs.mrs_write_record(s_pProxyModule, options, request.MessageId(), buffer.GetData(), buffer.GetDataLen());
        }

        // Master_Room_Leave: leave room.
        public static void Send_Master_Room_Leave(bool isReliable, bool isEncrypt)
        {
            // Like Send_Master_Lobby_Leave, sends no payload and cannot fail before the write.
            UInt16 options = 0;
            if(!isReliable) {
                options |= 0x02;
                options |= 0x04;
            }

            if(isEncrypt) {
                options |= 0x01;
            }

            // Fixed opcode 2021 with null data and length 0.
            Mrs.mrs_write_record(s_pProxyModule, options, 2021, null, 0);
        }


        #endregion Public Methods
        #region Private Methods

        /// <summary>
        /// The attribute lets the native library invoke this static method when the code is
        /// compiled ahead of time; the same applies to the other callbacks below.
        /// </summary>
        [AOT.MonoPInvokeCallback(typeof(Mrs.MrsConnectCallback))]
        private static void OnConnectCallback(IntPtr pQuanovelProxy, IntPtr connection_data)
        {
            // The read buffer size cap is set to UInt32.MaxValue, so incoming records are not held
            // to a smaller size by this setting.
            Mrs.mrs_connection_set_readbuf_max_size(pQuanovelProxy, UInt32.MaxValue);

            // The log message follows the configured HostProtocol, not the type passed to Connect;
            // for any other protocol nothing is logged.
            if(NormerelNetworkSettings.NormerelServerSettings.HostProtocol == ConnectionProtocol.TCP) {
                QuanovelLogger.MRSEXT_LOG_DEBUG("TCP connect succeeded to quanovel_proxy_server.");
            }
            else if(NormerelNetworkSettings.NormerelServerSettings.HostProtocol == ConnectionProtocol.UDP) {
                QuanovelLogger.MRSEXT_LOG_DEBUG("UDP connect succeeded to quanovel_proxy_server.");
            }

            // An ECDH cipher is attached and key exchange started; OnKeyExchange runs when the
            // exchange succeeds.
            Mrs.mrs_set_cipher(pQuanovelProxy, Mrs.mrs_cipher_create(Mrs.MrsCipherType.ECDH));
            Mrs.mrs_key_exchange(pQuanovelProxy, OnKeyExchange);
        }

        [AOT.MonoPInvokeCallback(typeof(Mrs.MrsKeyExchangeCallback))]
        private static void OnKeyExchange(IntPtr pQuanovelProxy, IntPtr connection_data)
        {
            QuanovelLogger.MRSEXT_LOG_DEBUG("Key exchange succeeded to quanovel_proxy_server.");
            // The handle is stored before the client is asked to send, because every Send_ method
            // writes to s_pProxyModule.
            s_pProxyModule = pQuanovelProxy;

            // Starts authentication on the now-encrypted connection.
            s_Client.SendProxyAuthCheck();
        }

        [AOT.MonoPInvokeCallback(typeof(Mrs.MrsDisconnectCallback))]
        private static void OnDisconnectCallback(IntPtr pQuanovelProxy, IntPtr connection_data)
        {
            QuanovelLogger.MRSEXT_LOG_DEBUG("Disconnected from quanovel_proxy_server.");

            // Still true only when Disconnect was not called since Connect, so a drop not
            // requested through Disconnect is flagged as an error.
            if(isUntrustedDisconnect)
            {
                QuanovelLogger.MRSEXT_LOG_ERR("Internal ERROR from quanovel_proxy_server. (perhaps server down.)");
            }

            // The client is set to idle before Disconnect closes the handle and clears both
            // handles and the flag.
            s_Client.Change_Master_State_to_Idle();
            Disconnect();
        }

        [AOT.MonoPInvokeCallback(typeof(Mrs.MrsErrorCallback))]
        private static void OnErrorCallback(IntPtr pQuanovelProxy, IntPtr connection_data, Mrs.MrsConnectionError status)
        {
            // Logs the status together with the library's text for it, converted with
            // Mrs.ToString.
            QuanovelLogger.MRSEXT_LOG_ERR("Error from quanovel_proxy_server. status={0}({1})", status, Mrs.ToString(Mrs.mrs_get_connection_error_string(status)));
            // Every error tears the connection down first, then reports the cause to the client.
            s_Client.Change_Master_State_to_Idle();
            Disconnect();

            // The hard connection limit case goes to OnMaxConnectionsReached instead of
            // OnConnectionFailed.
            if(status == Mrs.MrsConnectionError.PEER_CONNECTION_HARD_LIMIT_OVER) {

                // サーバーの混雑によるエラーの場合
                s_Client.OnMaxConnectionsReached();

            } else {
                // Default cause for every other status; only KEEPALIVE_TIMEOUT is mapped
                // differently. For example, KEEPALIVE_TIMEOUT leads to
                // OnConnectionFailed(TimeoutDisconnect), while any other non-limit status leads to
                // OnConnectionFailed(ExceptionOnConnect).
                DisconnectCause tmpCause = DisconnectCause.ExceptionOnConnect;
                switch (status) {

                    // ネットワーク断絶タイムアウトエラー
                    case Mrs.MrsConnectionError.KEEPALIVE_TIMEOUT:
                    tmpCause = DisconnectCause.TimeoutDisconnect;
                    break;
                }

                // Called only on the non-limit path, after the connection has already been torn
                // down above.
                s_Client.OnConnectionFailed(tmpCause);
            }
        }

        /// <summary>
        /// Receives one record per call; payload_type selects how the payload is decoded and which
        /// client handler gets it.
        /// </summary>
        [AOT.MonoPInvokeCallback(typeof(Mrs.MrsReadRecordCallback))]
        private static void OnReadRecordCallback(IntPtr pQuanovelProxy, IntPtr connection_data,
            UInt32 seqnum, UInt16 options, UInt16 payload_type, IntPtr payload, UInt32 payload_len)
        {
            // The payload is copied into a buffer created with size 1024 and disposed when the
            // method leaves the using block, including on the early returns.
            using (Protocol2.Buffer buffer = new Protocol2.Buffer(1024)) {

                // The payload converted by Mrs.ToBytes is written with payload_len; if Write
                // returns false the record is dropped without logging.
                if(!buffer.Write(Mrs.ToBytes(payload, payload_len), payload_len)) {
                    return;
                }

                // A variable declared in a using statement is read-only in C# and cannot be passed
                // by ref, so the Read calls below take this local copy instead.
                Protocol2.Buffer readBuffer = buffer;

                #region Proxy server receive callbacks.

                // Each case logs, decodes into its reusable response field and passes it by ref to
                // one client handler; a failed Read returns without calling the handler.
                switch (payload_type) {
                    case 2005:
                    QuanovelLogger.MRSEXT_LOG_DEBUG("Received from quanovel_proxy_server (result of quanovel_proxy_server's authentication).");

                    if(!s_ProxyCheckResponse.Read(ref readBuffer)) {
                        return;
                    }
                    // The proxy check result goes to HandleCustomAuthResponse, while type 2007
                    // below goes to HandleAuthResponse.
                    s_Client.HandleCustomAuthResponse(ref s_ProxyCheckResponse);
                    break;

                    case 2007:
                    QuanovelLogger.MRSEXT_LOG_DEBUG("Received from quanovel_proxy_server (result of quanovel_master_server's authentication).");

                    if(!s_MasterCheckResponse.Read(ref readBuffer)) {
                        return;
                    }
                    s_Client.HandleAuthResponse(ref s_MasterCheckResponse);
                    break;

                    case 2009:
                    QuanovelLogger.MRSEXT_LOG_DEBUG("Received from quanovel_proxy_server (result of force join lobby).");

                    if(!s_MasterLobbyForceJoinResponse.Read(ref readBuffer)) {
                        return;
                    }
                    s_Client.HandleLobbyJoinResponse(ref s_MasterLobbyForceJoinResponse);
                    break;

                    case 2012:
                    QuanovelLogger.MRSEXT_LOG_DEBUG("Received from quanovel_proxy_server (update lobby stats).");

                    if(!s_MasterLobbyUpdateResponse.Read(ref readBuffer)) {
                        return;
                    }
                    s_Client.HandleLobbyStatsUpdate(ref s_MasterLobbyUpdateResponse);
                    break;

                    case 2014:
                    QuanovelLogger.MRSEXT_LOG_DEBUG("Received from quanovel_proxy_server (result of create room).");

                    if(!s_MasterRoomCreateResponse.Read(ref readBuffer)) {
                        return;
                    }
                    s_Client.HandleRoomCreateResponse(ref s_MasterRoomCreateResponse);
                    break;

                    case 2016:
                    QuanovelLogger.MRSEXT_LOG_DEBUG("Received from quanovel_proxy_server (result of force join room).");

                    if(!s_MasterRoomForceJoinResponse.Read(ref readBuffer)) {
                        return;
                    }
                    s_Client.HandleRoomForceJoinResponse(ref s_MasterRoomForceJoinResponse);
                    break;

                    case 2018:
                    QuanovelLogger.MRSEXT_LOG_DEBUG("Received from quanovel_proxy_server (result of join room).");

                    if(!s_MasterRoomJoinResponse.Read(ref readBuffer)) {
                        return;
                    }
                    s_Client.HandleRoomJoinResponse(ref s_MasterRoomJoinResponse);
                    break;

                    case 2020:
                    QuanovelLogger.MRSEXT_LOG_DEBUG("Received from quanovel_proxy_server (result of random join room).");

                    if(!s_MasterRoomRandomJoinResponse.Read(ref readBuffer)) {
                        return;
                    }
                    s_Client.HandleRoomRandomJoinResponse(ref s_MasterRoomRandomJoinResponse);
                    break;

                    case 2022:
                    QuanovelLogger.MRSEXT_LOG_DEBUG("Received from quanovel_proxy_server (result of left room).");

                    if(!s_MasterRoomLeaveResponse.Read(ref readBuffer)) {
                        return;
                    }
                    s_Client.HandleRoomLeaveResponse(ref s_MasterRoomLeaveResponse);
                    break;

                    case 2024:
                    QuanovelLogger.MRSEXT_LOG_DEBUG("Received from quanovel_proxy_server (update room max player info).");

                    if(!s_MasterRoomUpdateMaxPlayersResponse.Read(ref readBuffer)) {
                        return;
                    }
                    s_Client.HandleRoomMaxPlayersUpdate(ref s_MasterRoomUpdateMaxPlayersResponse);
                    break;

                    case 2026:
                    QuanovelLogger.MRSEXT_LOG_DEBUG("Received from quanovel_proxy_server (update room visible flag).");

                    if(!s_MasterRoomUpdateIsVisibleResponse.Read(ref readBuffer)) {
                        return;
                    }
                    s_Client.HandleRoomIsVisibleUpdate(ref s_MasterRoomUpdateIsVisibleResponse);
                    break;

                    case 2028:
                    QuanovelLogger.MRSEXT_LOG_DEBUG("Received from quanovel_proxy_server (update room open flag).");

                    if(!s_MasterRoomUpdateIsOpenResponse.Read(ref readBuffer)) {
                        return;
                    }
                    s_Client.HandleRoomIsOpenUpdate(ref s_MasterRoomUpdateIsOpenResponse);
                    break;

                    case 2030:
                    QuanovelLogger.MRSEXT_LOG_DEBUG("Received from quanovel_proxy_server (update room parameter).");

                    if(!s_MasterRoomUpdateRoomParametersResponse.Read(ref readBuffer)) {
                        return;
                    }
                    s_Client.HandleHashtableUpdate(ref s_MasterRoomUpdateRoomParametersResponse);
                    break;

                    case 2033:
                    QuanovelLogger.MRSEXT_LOG_DEBUG("Received from quanovel_proxy_server (update room info).");

                    if(!s_MasterRoomUpdateResponse.Read(ref readBuffer)) {
                        return;
                    }
                    s_Client.HandleRoomUpdate(ref s_MasterRoomUpdateResponse);
                    break;

                    case 2035:
                    QuanovelLogger.MRSEXT_LOG_DEBUG("Received from quanovel_proxy_server (result of search player).");

                    if(!s_MasterSearchPlayersResponse.Read(ref readBuffer)) {
                        return;
                    }
                    s_Client.HandlePlayerSearchResults(ref s_MasterSearchPlayersResponse);
                    break;

                    case 2037:
                    QuanovelLogger.MRSEXT_LOG_DEBUG("Received from quanovel_proxy_server (quanovel_master_server's stats info).");

                    if(!s_MasterStatsUpdateResponse.Read(ref readBuffer)) {
                        return;
                    }
                    s_Client.HandleMasterInfo(ref s_MasterStatsUpdateResponse);
                    break;

                    // Unknown payload types are logged with their number and otherwise ignored.
                    default:
                        QuanovelLogger.MRSEXT_LOG_ERR("Invalid receive from quanovel_proxy_server. payload_type={0}.", payload_type);
                    break;

                }; // end switch

                #endregion // Proxy server receive callbacks.
            }
        }

        #endregion Private Methods
    };

} // namespace quanovel
