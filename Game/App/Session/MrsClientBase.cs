/*
 * Drives a client's session through a chain of servers and turns server replies into callbacks and
 * broadcast messages for the game. ConnectToResolverServer stores the app credentials and opens
 * the resolver link. The resolver reply opens the proxy link, the custom-auth reply supplies a
 * session id for the master check, and the master reply stores the server timestamp and then
 * either joins a lobby or announces the connection. Room requests go to the master through the
 * proxy; a successful reply records the operation in currentOperation and connects to the room
 * server, whose login reply is reported under that operation's code. Outgoing RPCs are written as
 * a leading payload-kind byte plus counted values and are either sent at once or held in four
 * queues until FlushRpcQueues; HandleIncomingMessage reads the same layouts back. ResetState has
 * to run before any queueing, because the constructor leaves the queues null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using App.Session;
using quanovel;
using Protocol2;
using Messages;
using Protocol.Messages;
using System.Runtime.InteropServices;

//------------------------------------------------------------------------
//------------------------------------------------------------------------
namespace App.Session
{
	/// <summary>
	/// Subclasses supply the abstract hooks below. Every server reply this class handles ends
	/// either in one of those hooks or in a MessageDispatcher broadcast.
	/// </summary>
	abstract class MrsClientBase : PelnoTia.MonoBehaviour {
		/// <summary>
		/// These hooks are the only way results leave the class, apart from broadcasts.
		/// DispatchMethods carries operation results with a code, and DispatchMessage carries coded
		/// parameter dictionaries. The three Received methods get RPCs decoded by
		/// HandleIncomingMessage and HandleRemoteRpc. CloseConnection follows a failed connect,
		/// OnStatusChanged follows a successful master check, and OnHostChanged is called whenever
		/// a room record arrives.
		/// </summary>
		public abstract void CloseConnection();
		public abstract void OnStatusChanged( PelnoTia.Definitions.StatusCode statusCode );
		public abstract void OnBinaryRpcReceived( int viewId, object[] args, byte[] binary );
		public abstract void OnRpcReceived( byte messageType, object[] args );
		public abstract void OnHashtableRpcReceived( object[] args, PelnoTia.NormerelPlayer sender, int bodySize, short sequence );
		public abstract void DispatchMessage( PelnoTia.Definitions.MessageData message );
		public abstract void DispatchMethods( quanovel.MrsMethods methods );
		public abstract void OnHostChanged( int hostId );

		/// <summary>
		/// Set by ConnectToResolverServer and read back by SendMasterCheck. authParameters is also
		/// turned into entries for the custom-auth request.
		/// </summary>
		private string appId;
		private string appVersion;
		private string clientName;
		private Hashtable authParameters;
		/// <summary>
		/// Chosen from the host protocol setting at connect time and reused for every room-server
		/// connection. Any value but TCP makes the create and join requests set their transport
		/// flag byte to 1.
		/// </summary>
		private Mrs.MrsConnectionType connectionType;
		private string serverAddress;
		/// <summary>
		/// Comes from the custom-auth reply through SendMasterCheck. Together with serverTimestamp
		/// from the master reply, it makes up the room login.
		/// </summary>
		private ulong sessionId;
		private uint serverTimestamp;
		/// <summary>
		/// Set when the room login succeeds, and stamped into every outgoing RPC packet and into
		/// the host-id update.
		/// </summary>
		private ulong roomId;
		/// <summary>
		/// Holds the scene name recorded by LeaveRoomToLevel or OnRoomServerDisconnected.
		/// OnRoomServerDisconnected compares it with the current scene to decide whether to run the
		/// lobby step again.
		/// </summary>
		private string loadedLevelName;
		/// <summary>
		/// One queue for each reliability and ordering pair. QueueOrSendRpc fills them when
		/// buffering is requested and FlushRpcQueues empties them; they stay null until ResetState
		/// creates them.
		/// </summary>
		private List<SyncPacket> reliableOrderedRpcs;
		private List<SyncPacket> unreliableOrderedRpcs;
		private List<SyncPacket> reliableUnorderedRpcs;
		private List<SyncPacket> unreliableUnorderedRpcs;
		/// <summary>
		/// The request id and the join flag are only stored and returned through their accessors;
		/// no method of this class uses them for its own decisions.
		/// </summary>
		private int pendingRequestId;
		private bool joinPending;
		private PelnoTia.Definitions.PeerStateValue peerState;
		/// <summary>
		/// Records which operation a room reply started: CreateRoom, JoinRoom or JoinRandomRoom
		/// from the create and join replies, and LeaveRoom or LeaveLobby from the disconnect
		/// helpers. Its numeric value is the method code in SendRoomJoined and the failure code in
		/// HandleRoomLoginResponse, and OnRoomServerDisconnected branches on it.
		/// </summary>
		private OptionKind currentOperation;

		//-------------------------------------------------------------
		protected MrsClientBase() {
		}
		//-------------------------------------------------------------
		protected internal string GetServerAddress() {
			return this.serverAddress;
		}
		//-------------------------------------------------------------
		protected internal int GetServerTimeMs() {
			// Measures milliseconds since the Unix epoch from UTC, so the local time zone plays no
			// part.
			TimeSpan ts = DateTime.UtcNow - new DateTime( 1970, 1, 1 );
			// The double is cut to a long and then to an int with no range check, so only the low
			// 32 bits survive. Any count above int.MaxValue (2,147,483,647 ms, about 24.8 days)
			// wraps, and every epoch time after early 1970 is above it, so the result can be
			// negative.
			return (int)(long)ts.TotalMilliseconds;
		}
		//-------------------------------------------------------------
		protected internal ulong GetSessionId() {
			return this.sessionId;
		}
		//-------------------------------------------------------------
		protected internal uint GetServerTimestamp() {
		  return this.serverTimestamp;
		}
		//-------------------------------------------------------------
		protected internal ulong GetRoomId() {
		  return this.roomId;
		}
		//-------------------------------------------------------------
		protected internal int GetPendingRequestId() {
			return this.pendingRequestId;
		}
		//-------------------------------------------------------------
		protected internal void SetPendingRequestId( int requestId ) {
			this.pendingRequestId = requestId;
		}
		//-------------------------------------------------------------
        protected internal bool IsJoinPending() {
            return this.joinPending;
        }
		//-------------------------------------------------------------
        protected internal void SetJoinPending( bool pending ) {
            this.joinPending = pending;
        }
		//-------------------------------------------------------------
        protected internal PelnoTia.Definitions.PeerStateValue GetPeerState() {
            return this.peerState;
        }
		//-------------------------------------------------------------
        internal void SetPeerState( PelnoTia.Definitions.PeerStateValue state ) {
            this.peerState = state;
        }
		//-------------------------------------------------------------
		internal void Change_Master_State_to_Idle() {
			// The master link is gone: the peer is idle and out of any room, and the game is told.
			this.peerState = PelnoTia.Definitions.PeerStateValue.Disconnected;
			this.currentOperation = OptionKind.None;
			// The LeaveRoom method is dispatched without a return code. The disconnect broadcast
			// follows it, so listeners see the room left before they hear of the server loss.
			quanovel.MrsMethods methods = new quanovel.MrsMethods();
			methods.SetCode( (byte)OptionKind.LeaveRoom );
			this.DispatchMethods( methods );
			MessageDispatcher.Broadcast( PelnoTia.NormerelNetworkingMessage.OnDisconnectedFromServer );
		}
		//-------------------------------------------------------------
		protected internal void SendResponseCode( byte code, short result ) {
			// The factory builds an error message from the operation code and the short result.
			// Every failure path below therefore reaches listeners through DispatchMessage, not
			// DispatchMethods.
			this.DispatchMessage( ErrorMessageFactory.Create( code, result ) );
		}
		//-------------------------------------------------------------
		protected internal void ResetState() {
			// Returns every field to its empty or zero value and gives the four RPC queues fresh
			// lists, which drops any packets still buffered. The constructor does none of this, so
			// this call must come before the first buffered RPC or flush.
			this.appId = string.Empty;
			this.appVersion = string.Empty;
			this.clientName = string.Empty;
			this.authParameters = new Hashtable();
			this.connectionType = Mrs.MrsConnectionType.NONE;
			this.serverAddress = string.Empty;
			this.sessionId = 0;
			this.serverTimestamp = 0;
			this.roomId = 0;
			this.loadedLevelName = string.Empty;
			this.reliableOrderedRpcs = new List<SyncPacket>();
			this.unreliableOrderedRpcs = new List<SyncPacket>();
			this.reliableUnorderedRpcs = new List<SyncPacket>();
			this.unreliableUnorderedRpcs = new List<SyncPacket>();
			this.pendingRequestId = 0;
			this.joinPending = false;
            this.peerState = PelnoTia.Definitions.PeerStateValue.Disconnected;
			this.currentOperation = OptionKind.None;
		}
		//-------------------------------------------------------------
		public bool ConnectToResolverServer( string host, ushort port, string appIdVal, string appVersionVal, string clientNameVal, Hashtable authParametersVal ) {
			// The app id, version, client name and auth table are only stored here.
			// SendProxyAuthCheck and SendMasterCheck send them later, once the proxy link exists.
			this.appId = appIdVal;
			this.appVersion = appVersionVal;
			this.clientName = clientNameVal;
			this.authParameters = authParametersVal;

			// TCP maps to TCP and UDP maps to UDP. Any other value leaves connectionType
			// unchanged, which after ResetState is NONE.
			if( PelnoTia.NormerelNetworkSettings.NormerelServerSettings.HostProtocol == PelnoTia.Definitions.ConnectionProtocol.TCP ) {
				this.connectionType = Mrs.MrsConnectionType.TCP;
			} else if( PelnoTia.NormerelNetworkSettings.NormerelServerSettings.HostProtocol == PelnoTia.Definitions.ConnectionProtocol.UDP ) {
				this.connectionType = Mrs.MrsConnectionType.UDP;
			}

			// Connect only opens the resolver link; the proxy address arrives later in
			// HandleProxyTcpConnect or HandleProxyUdpConnect. On a false return the failure is
			// broadcast and the peer stays Disconnected. On success the peer is Connecting, not
			// yet Connected.
			if( false == quanovel.QuanovelClientSessionToResolverServer.Connect( this.connectionType, host, port ) ) {
				MessageDispatcher.Broadcast( PelnoTia.NormerelNetworkingMessage.OnConnectToServerFailed, PelnoTia.DisconnectCause.ExceptionOnConnect );
                this.peerState = PelnoTia.Definitions.PeerStateValue.Disconnected;
				return false;
			}
            this.peerState = PelnoTia.Definitions.PeerStateValue.Connecting;
			return true;
		}
		//-------------------------------------------------------------
		public void OnConnectionFailed( PelnoTia.DisconnectCause cause ) {
			MessageDispatcher.Broadcast( PelnoTia.NormerelNetworkingMessage.OnConnectionFail, cause );
			CloseConnection();
		}
		//-------------------------------------------------------------
		public void OnMaxConnectionsReached() {
			MessageDispatcher.Broadcast( PelnoTia.NormerelNetworkingMessage.OnNormerelMaxConnectionReached, PelnoTia.DisconnectCause.ExceptionOnConnect );
			CloseConnection();
		}
		//-------------------------------------------------------------
		public void SendProxyAuthCheck() {
			// The block starts with default values, so any field that a case does not set goes out
			// at its default.
			LabeledBlock authCheck = new LabeledBlock();

			// The auth settings decide which flags and fields are sent. With None only CustomAuth is
			// set. WebServer_AppointClient also sends the auth server address, while
			// WebServer_AppointServer leaves the header empty. Any other setting sends an empty
			// block.
			switch( PelnoTia.NormerelNetworkSettings.NormerelServerSettings.CustomAuthType ) {
				case PelnoTia.ServerSettings.CustomAuthenticationType.None:
					authCheck.CustomAuth = 0;
					break;
				case PelnoTia.ServerSettings.CustomAuthenticationType.WebServer_AppointClient:
					// AppointClient 1 is paired with the auth server address in Header. The
					// IgnoreError byte is 1 exactly when CustomAuth_IgnoreError is set, and the
					// same rule holds in the AppointServer case.
					authCheck.CustomAuth = 1;
					authCheck.AppointClient = 1;
					authCheck.Header = new WireString( PelnoTia.NormerelNetworkSettings.NormerelServerSettings.CustomAuthServerAddress );
					authCheck.IgnoreError = !PelnoTia.NormerelNetworkSettings.NormerelServerSettings.CustomAuth_IgnoreError ? (byte)0 : (byte)1;
					if( authParameters != null ) {
						// The auth table is passed by reference and converted to entries.
						// EntryCount is that array's length cut to ushort, so more than 65,535
						// entries would wrap the count.
						authCheck.Entries = ParameterSerializer.ToEntries( ref this.authParameters );
						authCheck.EntryCount = (ushort)authCheck.Entries.Length;
					}
					break;
				case PelnoTia.ServerSettings.CustomAuthenticationType.WebServer_AppointServer:
					authCheck.CustomAuth = 1;
					authCheck.AppointClient = 0;
					authCheck.IgnoreError = !PelnoTia.NormerelNetworkSettings.NormerelServerSettings.CustomAuth_IgnoreError ? (byte)0 : (byte)1;
					if( authParameters != null ) {
						authCheck.Entries = ParameterSerializer.ToEntries( ref this.authParameters );
						authCheck.EntryCount = (ushort)authCheck.Entries.Length;
					}
					break;
			}
			quanovel.QuanovelClientSessionToProxyServer.Send_Proxy_Check( true, true, ref authCheck );
		}
		//-------------------------------------------------------------
		private void SendMasterCheck( ulong sessionIdVal ) {
			// The session id from the custom-auth reply is stored before the check is built, so
			// SendRoomLogin can send it later.
			this.sessionId = sessionIdVal;
			QuadMessage masterCheck = new QuadMessage();
			// The four strings go out in a fixed order: app id, version, client name, then the
			// session status text.
			masterCheck.First = new WireString( appId );
			masterCheck.Second = new WireString( appVersion );
			masterCheck.Third = new WireString( clientName );
			masterCheck.Fourth = new WireString( SessionState.StatusText );
			// This is the stored timestamp, and HandleMasterConnected only sets it after this
			// check has succeeded. On the first connect after ResetState it is therefore 0.
			masterCheck.Id = GetServerTimestamp();
			// The flag is 1 exactly when EnableGetLobbyData is set.
			masterCheck.Flag = !PelnoTia.NormerelNetwork.EnableGetLobbyData ? (byte)0 : (byte)1;
			quanovel.QuanovelClientSessionToProxyServer.Send_Master_Check( true, true, ref masterCheck );
		}
		//-------------------------------------------------------------
		private void HandleMasterConnected( uint timestamp ) {
            // Connected is set and the timestamp stored before the lobby step, so a lobby request
            // and the later room login both see them.
            this.peerState = PelnoTia.Definitions.PeerStateValue.Connected;
            this.serverTimestamp = timestamp;
			// With autoJoinLobby the connect broadcast is not sent here; listeners hear
			// OnJoinedLobby instead, once the lobby reply succeeds.
			if( PelnoTia.NormerelNetwork.autoJoinLobby ) {
				this.SendMasterLobbyForceJoin( PelnoTia.NormerelNetwork.lobby.Name, PelnoTia.NormerelNetwork.lobby.Kind );
			} else {
				MessageDispatcher.Broadcast( PelnoTia.NormerelNetworkingMessage.OnConnectedToServer );
			}
		}
		//-------------------------------------------------------------
		public void SendRoomLogin() {
			// The login pairs the master timestamp with the session id. It identifies the player
			// only after both HandleCustomAuthResponse and HandleAuthResponse have run.
			ValueRecord login = new ValueRecord();
			login.Value = GetServerTimestamp();
			login.Serial = this.GetSessionId();
			quanovel.QuanovelClientSessionToRoomServer.Send_Room_LoginPlayer( true, true, ref login );
		}
		//-------------------------------------------------------------
		public void OnRoomServerDisconnected() {
			// LeaveRoom means DisconnectFromRoomServer closed the room link on purpose. Any other
			// operation, including CreateRoom or a join, takes the else branch and starts a leave
			// through the master.
			if( currentOperation == OptionKind.LeaveRoom ) {
				quanovel.MrsMethods methods = new quanovel.MrsMethods();
				methods.SetCode( (byte)OptionKind.LeaveRoom );
				this.DispatchMethods( methods );
				// If the stored scene name equals the current one, the leave counts as done and
				// there is no lobby step. LeaveRoomToLevel records the scene before it asks to
				// leave, so after a leave it started, the lobby step runs only if the scene
				// changed in between. Leaving from scene A and loading B first gives B != A, so B
				// is stored and the lobby step runs.
				if( loadedLevelName == UnityEngine.Application.loadedLevelName ) {
					return;
				}

				loadedLevelName = UnityEngine.Application.loadedLevelName;
				if( PelnoTia.NormerelNetwork.autoJoinLobby ) {
					this.SendMasterLobbyForceJoin( PelnoTia.NormerelNetwork.lobby.Name, PelnoTia.NormerelNetwork.lobby.Kind );
				} else {
					MessageDispatcher.Broadcast( PelnoTia.NormerelNetworkingMessage.OnConnectedToServer );
				}
			} else {
				this.LeaveRoomToLevel();
			}
		}
		//-------------------------------------------------------------
		protected internal void SendMasterLobbyForceJoin( string lobbyName, PelnoTia.LobbyKind lobbyKind ) {
			PayloadMessage forceJoin = new PayloadMessage();
			forceJoin.Payload.Text = new WireString( lobbyName );
			// The lobby kind maps to a flag byte: Query is 2, Random is 3, and every other kind is
			// 0. SendCreateRoom, SendForceJoinRoom and SendRandomJoinRoom use the same mapping.
			if( lobbyKind == PelnoTia.LobbyKind.Query ) {
				forceJoin.Payload.Flag = 2;
			} else if( lobbyKind == PelnoTia.LobbyKind.Random ) {
				forceJoin.Payload.Flag = 3;
            } else {
				forceJoin.Payload.Flag = 0;
			}
			quanovel.QuanovelClientSessionToProxyServer.Send_Master_Lobby_ForceJoin( true, true, ref forceJoin );
		}
		//-------------------------------------------------------------
		protected internal void OnJoinedLobby() {
			// The broadcast goes out before the JoinLobby method result, so global listeners hear
			// of the lobby first.
			MessageDispatcher.Broadcast( PelnoTia.NormerelNetworkingMessage.OnJoinedLobby );
			quanovel.MrsMethods methods = new quanovel.MrsMethods();
			methods.SetCode( (byte)OptionKind.JoinLobby );
			this.DispatchMethods( methods );
		}
		//-------------------------------------------------------------
		protected internal void SendLobbyStatistics( StringWithHeaderInts lobbyData, bool getLobbyData ) {
			// Code 224 carries one lobby's statistics: 213 is the name, 212 the mode, 229 the end
			// index, 228 the start index and 239 the lobby-data flag. The values are copied from
			// the record without any checks.
			PelnoTia.Definitions.MessageData methodParameters = new PelnoTia.Definitions.MessageData();
			methodParameters.Code = 224;
			methodParameters.Parameters = new Dictionary<byte, object>();
			methodParameters.Parameters.Add( (byte)213, lobbyData.Name.Value );
			methodParameters.Parameters.Add( (byte)212, lobbyData.Mode );
			methodParameters.Parameters.Add( (byte)229, lobbyData.EndIndex );
			methodParameters.Parameters.Add( (byte)228, lobbyData.StartIndex );
			methodParameters.Parameters.Add( (byte)239, getLobbyData );
			this.DispatchMessage( methodParameters );
		}
		//-------------------------------------------------------------
		protected internal void SendRoomList( SimpleRecordBlock[] rooms, uint roomCount ) {
			Hashtable roomTable = new Hashtable();
			// roomCount bounds the loop, not rooms.Length, so a count above the array length
			// throws IndexOutOfRangeException.
			for( uint i=0; i<roomCount; ++i ) {
				SimpleRecordBlock room = rooms[i];
				// Each room's own properties are converted first, then the fixed keys are added:
				// 255 max players, 254 visible, 253 open, 252 player count as an int, and 248 host
				// id. Hashtable.Add throws ArgumentException on an existing key. That happens if a
				// property table already holds one of these keys, or if two rooms share a name in
				// roomTable.
				Hashtable roomsHashTable = ParameterSerializer.ToHashtable( ref room.Groups, room.GroupCount );
				roomsHashTable.Add( (byte)255, room.MaxPlayers );
				roomsHashTable.Add( (byte)254, 0 != room.IsVisible );
				roomsHashTable.Add( (byte)253, 0 != room.IsOpen );
				roomsHashTable.Add( (byte)252, (int)room.SlotCount );
				roomsHashTable.Add( (byte)248, room.HostId );
				roomTable.Add( room.Header.Value, roomsHashTable );
			}
			PelnoTia.Definitions.MessageData methodParameters = new PelnoTia.Definitions.MessageData();
			// Code 230 carries the whole list under key 222, keyed by room name.
			methodParameters.Code = 230;
			methodParameters.Parameters = new Dictionary<byte, object>();
			methodParameters.Parameters.Add( (byte)222, roomTable );
			this.DispatchMessage( methodParameters );
		}
		//-------------------------------------------------------------
		protected internal void LeaveLobby() {
			// The master is told first, then the room link is dropped and LeaveLobby is reported,
			// without waiting for any reply.
			quanovel.QuanovelClientSessionToProxyServer.Send_Master_Lobby_Leave( true, true );
			this.DisconnectFromRoom();
		}
		//-------------------------------------------------------------
		protected internal void DisconnectFromRoom() {
			// currentOperation becomes LeaveLobby before the disconnect, so a following
			// OnRoomServerDisconnected takes its else branch and calls LeaveRoomToLevel.
			this.currentOperation = OptionKind.LeaveLobby;
			quanovel.QuanovelClientSessionToRoomServer.Disconnect();
			quanovel.MrsMethods methods = new quanovel.MrsMethods();
			methods.SetCode( (byte)OptionKind.LeaveLobby );
			this.DispatchMethods( methods );
		}
		//-------------------------------------------------------------
		protected internal void SendCreateRoom( string roomName, byte maxPlayers, bool isVisible, bool isOpen, PelnoTia.LobbyInfo lobbyInfo, Hashtable roomParameters, string[] lobbyParameters ) {
			// A null or empty name is replaced by a new GUID string, so every create request
			// carries a name. SendForceJoinRoom has no such fallback.
			if( (roomName == null) || (string.Empty == roomName) ) {
				roomName = System.Guid.NewGuid().ToString();
			}
			if( lobbyInfo == null ) {
				lobbyInfo = new PelnoTia.LobbyInfo( string.Empty, 0 );
			}
			TripleFlagMessage createRoom = new TripleFlagMessage();
			// The flag is 0 only for TCP; UDP and an unset NONE type both send 1. The join and
			// random-join requests use the same rule.
			createRoom.Flag = this.connectionType != Mrs.MrsConnectionType.TCP ? (byte)1 : (byte)0;
			createRoom.Header.Title = new WireString( roomName );
			createRoom.Header.Kind = maxPlayers;
			createRoom.Header.Level = !isVisible ? (byte)0 : (byte)1;
			createRoom.Header.Flags = !isOpen ? (byte)0 : (byte)1;
			// roomParameters and lobbyParameters are passed by reference to the converters. Each
			// count is the resulting array's length cut to ushort.
			createRoom.Header.Entries = ParameterSerializer.ToEntries( ref roomParameters );
			createRoom.Header.EntryCount = (ushort)createRoom.Header.Entries.Length;
			createRoom.Header.Labels = NamedElementConverter.CreateElements( ref lobbyParameters );
			createRoom.Header.LabelCount = (ushort)createRoom.Header.Labels.Length;
			createRoom.Body.Text = new WireString( lobbyInfo.Name );
			createRoom.Body.Flag = 0;
			if( lobbyInfo.Kind == PelnoTia.LobbyKind.Query ) {
				createRoom.Body.Flag = 2;
			} else if( lobbyInfo.Kind == PelnoTia.LobbyKind.Random ) {
				createRoom.Body.Flag = 3;
			}
			quanovel.QuanovelClientSessionToProxyServer.Send_Master_Room_Create( true, true, ref createRoom );
		}
		//-------------------------------------------------------------
		protected internal void SendJoinRoom( string roomName ) {
			FlagHeaderMessage joinRoom = new FlagHeaderMessage();
			// Only the transport flag and the room name go out; the room must already exist under
			// that name for the join reply to succeed.
			joinRoom.Flag = this.connectionType != Mrs.MrsConnectionType.TCP ? (byte)1 : (byte)0;
			joinRoom.Header = new WireString( roomName );
			quanovel.QuanovelClientSessionToProxyServer.Send_Master_Room_Join( true, true, ref joinRoom );
		}
		//-------------------------------------------------------------
		protected internal void SendForceJoinRoom( string roomName, byte maxPlayers, bool isVisible, bool isOpen, PelnoTia.LobbyInfo lobbyInfo, Hashtable roomParameters, string[] lobbyParameters ) {
			// Unlike SendCreateRoom, the room name is sent as given, with no GUID fallback.
			if( lobbyInfo == null ) {
				lobbyInfo = new PelnoTia.LobbyInfo( string.Empty, 0 );
			}
			FlaggedBodyMessage forceJoin = new FlaggedBodyMessage();
			forceJoin.Flag = this.connectionType != Mrs.MrsConnectionType.TCP ? (byte)1 : (byte)0;
			forceJoin.Header.Title = new WireString( roomName );
			forceJoin.Header.Kind = maxPlayers;
			forceJoin.Header.Level = !isVisible ? (byte)0 : (byte)1;
			forceJoin.Header.Flags = !isOpen ? (byte)0 : (byte)1;
			forceJoin.Header.Entries = ParameterSerializer.ToEntries( ref roomParameters );
			forceJoin.Header.EntryCount = (ushort)forceJoin.Header.Entries.Length;
			forceJoin.Header.Labels = NamedElementConverter.CreateElements( ref lobbyParameters );
			forceJoin.Header.LabelCount = (ushort)forceJoin.Header.Labels.Length;
			forceJoin.Body.Text = new WireString( lobbyInfo.Name );
			forceJoin.Body.Flag = 0;
			if( lobbyInfo.Kind == PelnoTia.LobbyKind.Query ) {
				forceJoin.Body.Flag = 2;
			} else if( lobbyInfo.Kind == PelnoTia.LobbyKind.Random ) {
				forceJoin.Body.Flag = 3;
			}
			quanovel.QuanovelClientSessionToProxyServer.Send_Master_Room_ForceJoin( true, true, ref forceJoin );
		}
		//-------------------------------------------------------------
		protected internal void SendRandomJoinRoom( byte maxPlayers, PelnoTia.Definitions.MatchmakingMode matchmakingMode, PelnoTia.LobbyInfo lobbyInfo, string queryText, Hashtable roomParameters ) {
			// Null room parameters, lobby and query text are all replaced, so the request always
			// has a lobby name, a query string and an entry array, even if they are empty.
			if( null == roomParameters ) {
				roomParameters = new Hashtable();
			}

			if( null == lobbyInfo ) {
				lobbyInfo = new PelnoTia.LobbyInfo( string.Empty, 0 );
			}

			if( null == queryText ) {
				queryText = string.Empty;
			}

			ItemSlotSet randomJoin = new ItemSlotSet();
			randomJoin.PrimaryFlag = this.connectionType != Mrs.MrsConnectionType.TCP ? (byte)1 : (byte)0;
			// maxPlayers and the numeric value of the matchmaking mode fill the second and third
			// flag bytes.
			randomJoin.SecondaryFlag = maxPlayers;
			randomJoin.TertiaryFlag = (byte)matchmakingMode;
			randomJoin.Header.Text = new WireString( lobbyInfo.Name );
			randomJoin.Header.Flag = 0;
			if( lobbyInfo.Kind == PelnoTia.LobbyKind.Query ) {
				randomJoin.Header.Flag = 2;
			} else if( lobbyInfo.Kind == PelnoTia.LobbyKind.Random ) {
				randomJoin.Header.Flag = 3;
			}
			randomJoin.Stats = new WireString( queryText );
			randomJoin.Slots = ParameterSerializer.ToEntries( ref roomParameters );
			randomJoin.SlotCount = (ushort)randomJoin.Slots.Length;

			quanovel.QuanovelClientSessionToProxyServer.Send_Master_Room_RandomJoin( true, true, ref randomJoin );
		}
		//-------------------------------------------------------------
		protected internal void SendRoomJoined( RecordBlock roomData, ulong roomIdVal, int playerId ) {
			// The room id is stored first, so any RPC that a listener sends while handling the
			// dispatches below already carries the new room.
			this.roomId = roomIdVal;
			quanovel.MrsMethods mrsMethods = new quanovel.MrsMethods();
			// The current operation is used as the method code. Its value depends on which room
			// response set it: CreateRoom, JoinRoom or JoinRandomRoom.
			mrsMethods.SetCode( (byte)this.currentOperation );
			mrsMethods.SetReturnCode( 0 );
			// The parameters carry the name, the max players, this player's id, visibility and
			// openness as bools, the room properties as a hashtable, and the lobby parameters as
			// names.
			mrsMethods.GetParameters()[ResponseKey.RoomName] = roomData.Header.Value;
			mrsMethods.GetParameters()[ResponseKey.MaxPlayers] = roomData.MaxPlayers;
			mrsMethods.GetParameters()[ResponseKey.PlayerId] = playerId;
			mrsMethods.GetParameters()[ResponseKey.IsVisible] = (0 != roomData.IsVisible);
			mrsMethods.GetParameters()[ResponseKey.IsOpen] = (0 != roomData.IsOpen);
			mrsMethods.GetParameters()[ResponseKey.RoomParameters] = ParameterSerializer.ToHashtable( ref roomData.Groups, roomData.GroupCount );
			mrsMethods.GetParameters()[ResponseKey.LobbyParameters] = NamedElementConverter.GetNames( ref roomData.Tags, roomData.TagCount );
			this.DispatchMethods( mrsMethods );

			// The order is fixed: first the joined result, then the host change, then one
			// player-joined message per occupied slot. Listeners know the room before they learn
			// its host and players.
			this.SendHostChanged( roomData );

			// SlotCount bounds the loop; with 3 slots, Slots[0] to Slots[2] are each reported
			// once.
			for( ushort i = 0; i < roomData.SlotCount; ++i ) {
				this.SendPlayerJoined( roomData.Slots[ i ] );
			}
		}
		//-------------------------------------------------------------
		protected internal void SendHostChanged( RecordBlock roomData ) {
			this.OnHostChanged( roomData.HostId );
		}
		//-------------------------------------------------------------
		protected internal void SendPlayerJoined( IntWithString player ) {
			PelnoTia.Definitions.MessageData message = new PelnoTia.Definitions.MessageData();
			// Code 255 marks a player joining. Key 254 holds the player id, and 249 holds a table
			// whose key 255 holds the player's label.
			message.Code = 255;
			message.Parameters = new Dictionary<byte, object>();
			message.Parameters.Add( (byte)254, player.Id );
			Hashtable playerListTable = new Hashtable();
			playerListTable.Add( (byte)255, player.Label.Value );
			message.Parameters.Add( (byte)249, playerListTable );
			this.DispatchMessage( message );
		}
		//-------------------------------------------------------------
		protected internal void SendRoomListUpdate( SimpleRecordBlock room, bool removed ) {
			Hashtable methodParameterTables = new Hashtable();
			Hashtable roomTable;
			// A removed room is sent as a table holding only 251 = true. The room's name still
			// keys it, so listeners can drop it by name.
			if( removed ) {
				roomTable = new Hashtable();
				roomTable.Add( (byte)251, removed );
			} else {
				// A live room gets the same keys as in SendRoomList.
				roomTable = ParameterSerializer.ToHashtable( ref room.Groups, room.GroupCount );
				roomTable.Add( (byte)255, room.MaxPlayers );
				roomTable.Add( (byte)254, 0 != room.IsVisible );
				roomTable.Add( (byte)253, 0 != room.IsOpen );
				roomTable.Add( (byte)252, (int)room.SlotCount );
				roomTable.Add( (byte)248, room.HostId );
			}
			methodParameterTables.Add( room.Header.Value, roomTable );
			PelnoTia.Definitions.MessageData message = new PelnoTia.Definitions.MessageData();
			// Code 229 wraps the single room under key 222, the same shape HandleRoomLeaveResponse
			// builds for the room being left.
			message.Code = 229;
			message.Parameters = new Dictionary<byte, object>();
			message.Parameters.Add( (byte)222, methodParameterTables );
			this.DispatchMessage( message );
		}
		//-------------------------------------------------------------
		protected internal void SendPlayerSearch( string[] playerNames ) {
			BigTagList search = new BigTagList();
			// The tag count is the name array's length cut to ushort; a null array throws here.
			search.TagCount = (ushort)playerNames.Length;
			for( ushort i=0; i<search.TagCount; ++i ) {
				search.Tags[i].Value = playerNames[i];
			}
			quanovel.QuanovelClientSessionToProxyServer.Send_Master_SearchPlayers( true, true, ref search );
		}

		//-------------------------------------------------------------
		protected internal void SendUpdateMaxPlayers( byte maxPlayers ) {
			StatusByte update = new StatusByte();
			// Each of these room updates is a one-byte message; visibility and openness go out as
			// 0 or 1.
			update.StatusCode = maxPlayers;
			quanovel.QuanovelClientSessionToProxyServer.Send_Master_Room_UpdateMaxPlayers( true, true, ref update );
		}
		//-------------------------------------------------------------
		protected internal void SendUpdateIsVisible( bool isVisible ) {
			ModeByte update = new ModeByte();
			update.Mode = !isVisible ? (byte)0 : (byte)1;
			quanovel.QuanovelClientSessionToProxyServer.Send_Master_Room_UpdateIsVisible( true, true, ref update );
		}

		//-------------------------------------------------------------
		protected internal void SendUpdateIsOpen( bool isOpen ) {
			CountByte update = new CountByte();
			update.Count = !isOpen ? (byte)0 : (byte)1;
			quanovel.QuanovelClientSessionToProxyServer.Send_Master_Room_UpdateIsOpen( true, true, ref update );
		}

		//-------------------------------------------------------------
		protected internal void SendUpdateRoomParameters( Hashtable roomParameters ) {
			SlotList update = new SlotList();
			update.Slots = ParameterSerializer.ToEntries( ref roomParameters );
			update.SlotCount = (ushort)update.Slots.Length;
			quanovel.QuanovelClientSessionToProxyServer.Send_Master_Room_UpdateRoomParameters( true, true, ref update );
		}
		//-------------------------------------------------------------
		protected internal void SendRoomPropertiesNotify( Hashtable properties ) {
			PelnoTia.Definitions.MessageData message = new PelnoTia.Definitions.MessageData();
			// Code 253 reports changed room properties under key 251, with key 253 set to 0. Every
			// property-update handler below ends here.
			message.Code = 253;
			message.Parameters = new Dictionary<byte, object>();
			message.Parameters.Add( (byte)251, properties );
			message.Parameters.Add( (byte)253, 0 );
			this.DispatchMessage( message );
		}
		//-------------------------------------------------------------
		protected internal void SendUpdateLobbyParameters( string[] lobbyParameters ) {
			TagList update = new TagList();
			update.Tags = NamedElementConverter.CreateElements( ref lobbyParameters );
			update.TagCount = (ushort)update.Tags.Length;
			quanovel.QuanovelClientSessionToProxyServer.Send_Master_Room_UpdateLobbyParameters( true, true, ref update );
		}
		//-------------------------------------------------------------
		protected internal void SendUpdateHostId( int hostId ) {
			AmountRecord update = new AmountRecord();
			// The stored room id travels in Amount and the new host id in Currency.
			update.Amount = roomId;
			update.Currency = hostId;
			quanovel.QuanovelClientSessionToRoomServer.Send_Room_UpdateHostId( true, true, ref update );
		}
		//-------------------------------------------------------------
		private void QueueOrSendRpc( bool buffered, byte targetType, int viewId, int[] targetIds, byte[] data, bool reliable, bool ordered ) {
			// With more than 255 target ids the RPC is logged and dropped, so nothing is sent or
			// queued.
			if( (ushort)targetIds.Length > 255 ) {
				quanovel.QuanovelLogger.MRSEXT_LOG_ERR( Private.PrivateClass.H(), targetIds.Length, (ushort)255 );
				return;
			}
			SyncPacket packet = new SyncPacket();
			// Timestamp holds the room id, not a time.
			packet.Timestamp = this.roomId;
			packet.Flags = targetType;
			packet.Value = viewId;
			packet.ItemCount = (ushort)targetIds.Length;
			// ItemCount comes from the target array, so a null array throws before the packet is
			// finished.
			for( ushort i =0; i<packet.ItemCount; ++i ) {
				packet.Items[i] = targetIds[i];
			}
			packet.Detail = new WireBytes( data );
			// Buffered packets go to the queue that matches their reliability and ordering, and
			// only FlushRpcQueues sends them. Unbuffered packets go straight to the room link with
			// the same two flags.
			if( buffered ) {
				if( reliable ) {
					if( ordered ) {
						this.reliableOrderedRpcs.Add( packet );
					} else {
						this.reliableUnorderedRpcs.Add( packet );
					}
				} else if( ordered ) {
					this.unreliableOrderedRpcs.Add( packet );
				} else {
					this.unreliableUnorderedRpcs.Add( packet );
				}
			} else {
				quanovel.QuanovelClientSessionToRoomServer.Send_Room_RPC( reliable, ordered, ref packet );
			}
		}
		//-------------------------------------------------------------
		private void QueueOrSendRpc( bool buffered, byte targetType, int viewId, int[] targetIds, IntPtr data, int dataLength, bool reliable, bool ordered ) {
			// The packet is built as in the byte-array overload, but the payload is dataLength
			// bytes read from the native pointer. SendBinaryRpc, SendRpcWithArgs and
			// SendRpcToPlayer come through here.
			SyncPacket packet = new SyncPacket();
			packet.Timestamp = this.roomId;
			packet.Flags = targetType;
			packet.Value = viewId;
			packet.ItemCount = (ushort)targetIds.Length;
			for( ushort i = 0; i < packet.ItemCount; ++i ) {
				packet.Items[ i ] = targetIds[ i ];
			}
			// WireBytes is built from the pointer while it is still valid; each caller frees that
			// memory as soon as this method returns.
			packet.Detail = new WireBytes( data, dataLength );
			if( buffered ) {
				if( reliable ) {
					if( ordered ) {
						this.reliableOrderedRpcs.Add( packet );
					} else {
						this.reliableUnorderedRpcs.Add( packet );
					}
				} else if( ordered ) {
					this.unreliableOrderedRpcs.Add( packet );
				} else {
					this.unreliableUnorderedRpcs.Add( packet );
				}
			} else {
				quanovel.QuanovelClientSessionToRoomServer.Send_Room_RPC( reliable, ordered, ref packet );
			}
		}
		//-------------------------------------------------------------
		protected internal void FlushRpcQueues() {
			// Queues flush in a fixed order: reliable ordered, reliable unordered, unreliable
			// ordered, then unreliable unordered, each sent with its own pair of flags.
			this.FlushRpcQueue( ref this.reliableOrderedRpcs, true, true );
			this.FlushRpcQueue( ref this.reliableUnorderedRpcs, true, false );
			this.FlushRpcQueue( ref this.unreliableOrderedRpcs, false, true );
			this.FlushRpcQueue( ref this.unreliableUnorderedRpcs, false, false );
		}
		//-------------------------------------------------------------
		private void FlushRpcQueue( ref List<SyncPacket> queue, bool reliable, bool ordered ) {
			// An empty queue sends nothing.
			if( 0 == queue.Count ) {
				return;
			}
			ushort count = 0;
			// Packets go out in batches of at most 255: 600 queued packets leave as 255, 255 and
			// 90. The same array is reused for every batch, and count goes back to 0 after each
			// full one.
			SyncPacket[] packets = new SyncPacket[ 255 ];
			for( int j = 0; j < queue.Count; ++j ) {
				packets[ count++ ] = queue[ j ];
				if( count >= 255 ) {
					SyncPacketBatch batch = new SyncPacketBatch( packets, count );
					quanovel.QuanovelClientSessionToRoomServer.Send_Room_RPCBuffer( reliable, ordered, ref batch );
					count = 0;
				}
			}
			if( count > 0 ) {
				SyncPacketBatch batch = new SyncPacketBatch( packets, count );
				quanovel.QuanovelClientSessionToRoomServer.Send_Room_RPCBuffer( reliable, ordered, ref batch );
			}
			// The queue is cleared once every batch has been handed to the room link. No send
			// result is read, so nothing stays queued for another try.
			queue.Clear();
		}
		//-------------------------------------------------------------
		protected internal void SendBinaryRpc( bool buffered, bool reliable, bool ordered, int viewId, PelnoTia.NormerelTargets targets, int[] targetIds, object[] args, byte[] binary ) {
			// Target mapping shared by three builders. All and Others send type 0 with this
			// player's id; AllViaServer and AllBufferedViaServer send type 0 with id 0. Host sends
			// type 2 with this player's id and no targets, and LimitedPlayer sends type 2 with the
			// caller's target ids. Any other target value leaves type 0, id 0 and a null target
			// array.
			byte convTargetType = 0;
			int convViewId = 0;
			int[] convTargetIdArray = null;

			switch( targets ) {
				case PelnoTia.NormerelTargets.All:
				case PelnoTia.NormerelTargets.Others:
					convTargetType = 0;
					convViewId = PelnoTia.NormerelNetwork.player.ID;
					convTargetIdArray = new int[ 0 ];
					break;
				case PelnoTia.NormerelTargets.AllViaServer:
				case PelnoTia.NormerelTargets.AllBufferedViaServer:
					convTargetType = 0;
					convViewId = 0;
					convTargetIdArray = new int[ 0 ];
					break;
				case PelnoTia.NormerelTargets.Host:
					convTargetType = 2;
					convViewId = PelnoTia.NormerelNetwork.player.ID;
					convTargetIdArray = new int[ 0 ];
					break;
				case PelnoTia.NormerelTargets.LimitedPlayer:
					convTargetType = 2;
					convViewId = PelnoTia.NormerelNetwork.player.ID;
					convTargetIdArray = targetIds;
					break;
			}

			// HandleIncomingMessage reads this layout back: the kind byte, the viewId argument
			// (not the mapped id) as an int32, the argument count as an int32, each argument as a
			// wire value, then the binary blob as counted bytes. Any failed write returns before
			// native memory is allocated, so the RPC is dropped with nothing to free.
			using( Protocol2.Buffer buf = new Protocol2.Buffer( 1024 ) ) {
				if( !buf.WriteUInt8( (byte)PayloadKind.BinaryRpc ) ) {
					return;
				}
				if( !buf.WriteInt32( viewId ) ) {
					return;
				}
				if( !buf.WriteInt32( args.Length ) ) {
					return;
				}
				// A using variable is read-only and cannot be passed by ref, so the argument
				// writes go through the local buf0.
				Protocol2.Buffer buf0 = buf;
				WireByteBlock[] param_array = ValueSerializer.ToWireValues( ref args );
				for( int i=0; i<param_array.Length; ++i ) {
					WireByteBlock param = param_array[i];
					if( false == param.Write( ref buf0 ) ) {
						return;
					}
				}
				WireBytes binaryVal = new WireBytes( binary );
				if( !binaryVal.Write( ref buf0 ) ) {
					return;
				}
				int lenVal = (int)buf.GetDataLen();

				// The payload is copied into unmanaged memory for the pointer overload. It is
				// freed right after the call returns, whether the packet was sent or queued.
				IntPtr nativeParamsPointer = Marshal.AllocHGlobal( lenVal );
				buf.GetData( nativeParamsPointer, lenVal );

				this.QueueOrSendRpc( buffered, convTargetType, convViewId, convTargetIdArray, nativeParamsPointer, lenVal, reliable, ordered );
				Marshal.FreeHGlobal( nativeParamsPointer );
			}
		}
		//-------------------------------------------------------------
		protected internal void SendRpcWithArgs( bool buffered, bool reliable, bool ordered, PelnoTia.NormerelTargets targets, int[] targetIds, byte messageType, params object[] args ) {
			byte convTargetType = 0;
			int convViewId = 0;
			int[] convTargetIdArray = null;

			switch( targets ) {
				case PelnoTia.NormerelTargets.All:
				case PelnoTia.NormerelTargets.Others:
					convTargetType = 0;
					convViewId = PelnoTia.NormerelNetwork.player.ID;
					convTargetIdArray = new int[ 0 ];
					break;
				case PelnoTia.NormerelTargets.AllViaServer:
				case PelnoTia.NormerelTargets.AllBufferedViaServer:
					convTargetType = 0;
					convViewId = 0;
					convTargetIdArray = new int[ 0 ];
					break;
				case PelnoTia.NormerelTargets.Host:
					convTargetType = 2;
					convViewId = PelnoTia.NormerelNetwork.player.ID;
					convTargetIdArray = new int[ 0 ];
					break;
				case PelnoTia.NormerelTargets.LimitedPlayer:
					convTargetType = 2;
					convViewId = PelnoTia.NormerelNetwork.player.ID;
					convTargetIdArray = targetIds;
					break;
			}

			using( Protocol2.Buffer buf = new Protocol2.Buffer( 1024 ) ) {
				// The layout is the kind byte, the message type byte, the argument count and the
				// arguments. Unlike SendBinaryRpc it has no view id, and HandleIncomingMessage
				// reads it back in this order.
				if( !buf.WriteUInt8( (byte)PayloadKind.RpcWithArgs ) ) {
					return;
				}
				if( !buf.WriteUInt8( messageType ) ) {
					return;
				}
				if( !buf.WriteInt32( args.Length ) ) {
					return;
				}
				Protocol2.Buffer buf0 = buf;
				WireByteBlock[] param_array = ValueSerializer.ToWireValues( ref args );
				for( int i = 0; i < param_array.Length; ++i ) {
					WireByteBlock param = param_array[ i ];
					if( false == param.Write( ref buf0 ) ) {
						return;
					}
				}
				int lenVal = (int)buf.GetDataLen();

				IntPtr nativeParamsPointer = Marshal.AllocHGlobal( lenVal );
				buf.GetData( nativeParamsPointer, lenVal );

				this.QueueOrSendRpc( buffered, convTargetType, convViewId, convTargetIdArray, nativeParamsPointer, lenVal, reliable, ordered );
				Marshal.FreeHGlobal( nativeParamsPointer );
			}
		}
		//-------------------------------------------------------------
		protected internal void SendRpcToPlayer( bool buffered, bool reliable, bool ordered, int viewId, int targetId, byte messageType, params object[] args ) {
			// Sends to exactly one player: target type 2, a one-element target array and the
			// caller's view id, with no target mapping. The payload layout matches
			// SendRpcWithArgs, so the receiver decodes both the same way.
			using( Protocol2.Buffer buf = new Protocol2.Buffer( 1024 ) ) {
				if( !buf.WriteUInt8( (byte)PayloadKind.RpcWithArgs ) ) {
					return;
				}
				if( !buf.WriteUInt8( messageType ) ) {
					return;
				}
				if( !buf.WriteInt32( args.Length ) ) {
					return;
				}
				Protocol2.Buffer buf0 = buf;
				WireByteBlock[] param_array = ValueSerializer.ToWireValues( ref args );
				for( int i = 0; i < param_array.Length; ++i ) {
					WireByteBlock param = param_array[ i ];
					if( false == param.Write( ref buf0 ) ) {
						return;
					}
				}
				int lenVal = (int)buf.GetDataLen();

				IntPtr nativeParamsPointer = Marshal.AllocHGlobal( lenVal );
				buf.GetData( nativeParamsPointer, lenVal );

				this.QueueOrSendRpc( buffered, 2, viewId, new int[]{ targetId }, nativeParamsPointer, lenVal, reliable, ordered );
				Marshal.FreeHGlobal( nativeParamsPointer );
            }
		}
		//-------------------------------------------------------------
		protected internal void SendRpcFromHashtable( bool buffered, bool reliable, bool ordered, int senderId, PelnoTia.NormerelTargets targets, int[] targetIds, Hashtable rpcTable ) {
			byte convTargetType = 0;
			int convViewId = 0;
			int[] convTargetIdArray = null;

			switch( targets ) {
				case PelnoTia.NormerelTargets.All:
				case PelnoTia.NormerelTargets.Others:
					convTargetType = 0;
					convViewId = PelnoTia.NormerelNetwork.player.ID;
					convTargetIdArray = new int[ 0 ];
					break;
				case PelnoTia.NormerelTargets.AllViaServer:
				case PelnoTia.NormerelTargets.AllBufferedViaServer:
					convTargetType = 0;
					convViewId = 0;
					convTargetIdArray = new int[ 0 ];
					break;
				case PelnoTia.NormerelTargets.Host:
					convTargetType = 2;
					convViewId = PelnoTia.NormerelNetwork.player.ID;
					convTargetIdArray = new int[ 0 ];
					break;
				case PelnoTia.NormerelTargets.LimitedPlayer:
					convTargetType = 2;
					convViewId = PelnoTia.NormerelNetwork.player.ID;
					convTargetIdArray = targetIds;
					break;
			}

			using Protocol2.Buffer buf = new Protocol2.Buffer( 1024 );
			// The layout is the kind byte, the sender id, rpcTable[(byte)0] as an int32,
			// rpcTable[(byte)1] as an int16, then Count - 2 as the RPC count.
			// HandleIncomingMessage reads the two header values back as the body size and the
			// sequence. The unboxing casts throw if those entries are missing or of another type.
			if( !buf.WriteUInt8( (byte)PayloadKind.HashtableRpc ) ) {
				return;
			}
			if( !buf.WriteInt32( senderId ) ) {
				return;
			}
			if( !buf.WriteInt32( (int)rpcTable[ (byte)0 ] ) ) {
				return;
			}
			if( !buf.WriteInt16( (short)rpcTable[ (byte)1 ] ) ) {
				return;
			}
			if( !buf.WriteInt32( (rpcTable.Count - 2) ) ) {
				return;
			}

			// The remaining entries are looked up by short keys 2 to Count - 1, while the header
			// uses byte keys; Hashtable keeps boxed byte and short keys apart. A table holding
			// bytes 0 and 1 and shorts 2, 3 and 4 has Count 5, writes an RPC count of 3 and walks
			// keys 2 to 4. Each entry must be an object array, and its length is written before
			// its values.
			for( ushort i = 2; i < rpcTable.Count; ) {
				object[] param_array = (object[])rpcTable[ (short)i ];
				if( false == buf.WriteInt32( param_array.Length ) ) {
					return;
				}
				Protocol2.Buffer buffer = buf;
				WireByteBlock[] param_tmp_array = ValueSerializer.ToWireValues( ref param_array );
				for( int j = 0; j < param_tmp_array.Length; ++j ) {
					WireByteBlock param = param_tmp_array[ j ];
					if( false == param.Write( ref buffer ) ) {
						return;
					}
				}
				++i;
			}

			// GetData passes the finished bytes to the byte-array overload, which applies the
			// 255-target limit.
			this.QueueOrSendRpc( buffered, convTargetType, convViewId, convTargetIdArray, buf.GetData(), reliable, ordered );
		}
		//-------------------------------------------------------------
		protected internal bool SendMessageDictionary( bool buffered, byte eventCode, Dictionary<byte, object> dic, bool reliable, bool ordered ) {
			byte convTargetType = 0;
			// The defaults are type 0, this player's id and no target ids. Key 246 can change
			// them: ReceiverGroup All gives id 0, Host gives type 2 with id 0, and any other group
			// keeps the defaults. The value under 246 must be a boxed byte, or the cast throws.
			int convViewId = PelnoTia.NormerelNetwork.player.ID;
			int[] convTargetIdArray = new int[ 0 ];
			if( true == dic.ContainsKey( (byte)246 ) ) {
				switch( (PelnoTia.Definitions.ReceiverGroup)(byte)dic[ (byte)246 ] ) {
					case PelnoTia.Definitions.ReceiverGroup.All:
						convViewId = 0;
						break;
					case PelnoTia.Definitions.ReceiverGroup.Host:
						convTargetType = 2;
						convViewId = 0;
						break;
				}
			}

			// The whole dictionary becomes the entry list, key 246 included.
			StringAndBlock[] param_array = ParameterSerializer.ToEntries( ref dic );

			using Protocol2.Buffer buf = new Protocol2.Buffer(1024);
			// The event code takes the leading byte, the place where the RPC builders put their
			// payload kind. HandleIncomingMessage sends any leading byte that is not one of those
			// kinds to its default branch, which reads an entry count and the entries. The method
			// returns false only when a write fails; true means the message was handed on, not
			// that it was delivered.
			if( !buf.WriteUInt8( eventCode ) ) {
				return false;
			}
			if( !buf.WriteInt32( param_array.Length ) ) {
				return false;
			}
			Protocol2.Buffer buf0 = buf;
			foreach( StringAndBlock param in param_array ) {
				if( !param.Write( ref buf0 ) ) {
					return false;
				}
			}
			this.QueueOrSendRpc( buffered, convTargetType, convViewId, convTargetIdArray, buf.GetData(), reliable, ordered );
			return true;
		}
		//-------------------------------------------------------------
		protected internal void SendPlayerLeft( IntWithString player ) {
			PelnoTia.Definitions.MessageData methodParameters = new PelnoTia.Definitions.MessageData();
			// Code 254 reports a departure and carries only the player id, under key 254.
			methodParameters.Code = 254;
			methodParameters.Parameters = new Dictionary<byte, object>();
			methodParameters.Parameters.Add( (byte)254, player.Id );
			this.DispatchMessage( methodParameters );
		}
		//-------------------------------------------------------------
		protected internal void LeaveRoomToLevel() {
			// The current scene is recorded first, so OnRoomServerDisconnected can tell whether
			// the scene changed before the room link drops. The trusted-disconnect preparation
			// comes before the master is asked to leave.
			this.loadedLevelName = UnityEngine.Application.loadedLevelName;
			quanovel.QuanovelClientSessionToRoomServer.PrepareTrustedDisconnect();
			quanovel.QuanovelClientSessionToProxyServer.Send_Master_Room_Leave( true, true );
		}

		//-------------------------------------------------------------
		protected internal void DisconnectFromRoomServer() {
			// Setting LeaveRoom before Disconnect sends the following OnRoomServerDisconnected
			// down its LeaveRoom branch.
			this.currentOperation = OptionKind.LeaveRoom;
			quanovel.QuanovelClientSessionToRoomServer.Disconnect();
		}

		public void HandleProxyTcpConnect( ref SequencedMessage message ) {
			// A non-negative result means the resolver supplied a proxy address. The resolver
			// link is closed before connecting to the proxy.
			if( 0 <= message.Result ) {
				quanovel.QuanovelClientSessionToResolverServer.Disconnect();

				// The proxy is reached over TCP here. A failed connect is broadcast, but
				// CloseConnection is not called, unlike in the negative-result branch.
				if( false == quanovel.QuanovelClientSessionToProxyServer.Connect( Mrs.MrsConnectionType.TCP, message.Anchor.Host.Value, message.Anchor.Port ) ) {
					MessageDispatcher.Broadcast( PelnoTia.NormerelNetworkingMessage.OnConnectToServerFailed, PelnoTia.DisconnectCause.ExceptionOnConnect );
				}
			} else {
				// A negative result is logged and goes through OnConnectionFailed, which
				// broadcasts OnConnectionFail and then calls CloseConnection.
				quanovel.QuanovelLogger.MRSEXT_LOG_ERR( Private.PrivateClass.h() );
				this.OnConnectionFailed( PelnoTia.DisconnectCause.ExceptionOnConnect );
			}
		}
		//-------------------------------------------------------------
		public void HandleProxyUdpConnect( ref KeyedMessage message ) {
			// Works like HandleProxyTcpConnect, except that the proxy link is opened over UDP.
			if( 0 <= message.Result ) {
				quanovel.QuanovelClientSessionToResolverServer.Disconnect();
				if( false == quanovel.QuanovelClientSessionToProxyServer.Connect( Mrs.MrsConnectionType.UDP, message.Anchor.Host.Value, message.Anchor.Port ) ) {
					MessageDispatcher.Broadcast( PelnoTia.NormerelNetworkingMessage.OnConnectToServerFailed, PelnoTia.DisconnectCause.ExceptionOnConnect );
				}
			} else {
				quanovel.QuanovelLogger.MRSEXT_LOG_ERR( Private.PrivateClass.h() );
				this.OnConnectionFailed( PelnoTia.DisconnectCause.ExceptionOnConnect );
			}
		}
		//-------------------------------------------------------------
		public void HandleCustomAuthResponse( ref TimedHeaderMessage message ) {
			// -103 is the only custom-auth failure that forwards the server's message text to
			// listeners. Other negative results just fail the connection.
			if( 0 <= message.Result ) {
				// A non-negative result carries the session id in Id, which SendMasterCheck stores
				// and sends.
				this.SendMasterCheck( message.Id );
			} else if( message.Result == -103 ) {
				quanovel.QuanovelLogger.MRSEXT_LOG_ERR( Private.PrivateClass.I() );
				MessageDispatcher.Broadcast( PelnoTia.NormerelNetworkingMessage.OnCustomAuthenticationFailed, message.Header.Value );
				this.OnConnectionFailed( PelnoTia.DisconnectCause.ExceptionOnConnect );
			} else {
				quanovel.QuanovelLogger.MRSEXT_LOG_ERR( Private.PrivateClass.i() );
				this.OnConnectionFailed( PelnoTia.DisconnectCause.ExceptionOnConnect );
			}
		}
		//-------------------------------------------------------------
		public void HandleAuthResponse( ref ChecksumMessage message ) {
			// On success the status change is raised before the lobby join or connect
			// notification, and the listed lobby statistics are reported after that.
			if( 0 <= message.Number ) {
				this.OnStatusChanged( PelnoTia.Definitions.StatusCode.Connect );
				this.HandleMasterConnected( message.Timestamp );
				// ItemCount bounds the loop. Each listed lobby is reported through
				// SendLobbyStatistics with the lobby-data flag false.
				for( int i=0; i<message.ItemCount; ++i ) {
					this.SendLobbyStatistics( message.Items[i], false );
				}
            } else {
				quanovel.QuanovelLogger.MRSEXT_LOG_ERR( message.Header.Value );

				// -101 is reported as MaxConnectionReached and any other negative number as
				// DisconnectByServer. The server's text is logged first, and this path does not
				// call CloseConnection.
				if( -101 == message.Number ) {
					MessageDispatcher.Broadcast( PelnoTia.NormerelNetworkingMessage.OnConnectToServerFailed, PelnoTia.DisconnectCause.MaxConnectionReached );
				} else {
					MessageDispatcher.Broadcast( PelnoTia.NormerelNetworkingMessage.OnConnectToServerFailed, PelnoTia.DisconnectCause.DisconnectByServer );
				}
			}
		}
		//-------------------------------------------------------------
		public void HandleLobbyJoinResponse( ref ItemListMessage message ) {
			if( 0 <= message.Number ) {
				// The room list is dispatched before OnJoinedLobby, so the lobby's rooms are known
				// by the time the join is announced.
				this.SendRoomList( message.Items, message.ItemCount );
				this.OnJoinedLobby();
			} else {
                short result = -1;
				quanovel.QuanovelLogger.MRSEXT_LOG_ERR( Private.PrivateClass.J(), message.Number );
				this.SendResponseCode( (byte)OptionKind.CreateRoom, result );
			}
		}
		//-------------------------------------------------------------
		public void HandleLobbyStatsUpdate( ref FlaggedHeaderMessage message ) {
			// A nonzero flag becomes the lobby-data bool that is passed on.
			this.SendLobbyStatistics( message.Header, !( 0 == message.Flag ) );
		}
		//-------------------------------------------------------------
		public void HandleRoomCreateResponse( ref NumberedMessage message ) {
			if( 0 <= message.Number ) {
				// currentOperation is set before connecting, so the later room-login reply is
				// reported as CreateRoom. The result of Connect is not read.
				this.currentOperation = OptionKind.CreateRoom;
				quanovel.QuanovelClientSessionToRoomServer.Connect( this.connectionType, message.Anchor.Host.Value, message.Anchor.Port );
			} else {
                short result = -1;
                // -403 is passed on as 32766; any other negative number is logged and sent as -1.
                if( -403 == message.Number ) {
                    result = 32766;
				} else {
					quanovel.QuanovelLogger.MRSEXT_LOG_WARNING( Private.PrivateClass.j(), message.Number );
				}
				this.SendResponseCode( (byte)OptionKind.CreateRoom, result );
			}
		}
		//-------------------------------------------------------------
		public void HandleRoomForceJoinResponse( ref NumberedIdMessage message ) {
			if( 0 <= message.Number ) {
				// A forced join is recorded as JoinRoom, so its success is reported under the join
				// code.
				this.currentOperation = OptionKind.JoinRoom;
				quanovel.QuanovelClientSessionToRoomServer.Connect( this.connectionType, message.Anchor.Host.Value, message.Anchor.Port );
			} else {
                short result = -1;
				quanovel.QuanovelLogger.MRSEXT_LOG_WARNING( Private.PrivateClass.K(), message.Number );
				this.SendResponseCode( (byte)OptionKind.CreateRoom, result );
			}
		}
		//-------------------------------------------------------------
		public void HandleRoomJoinResponse( ref NumberedAnchorMessage message ) {
			if( 0 <= message.Number ) {
				this.currentOperation = OptionKind.JoinRoom;
				quanovel.QuanovelClientSessionToRoomServer.Connect( this.connectionType, message.Anchor.Host.Value, message.Anchor.Port );
			} else {
                short result = -1;
				// Known rejections get fixed codes: -406 becomes 32764, -402 becomes 32759 and
				// -201 becomes 32765; anything else is logged and sent as -1. For example, -402
				// reaches listeners as 32759 under the JoinRoom code.
				switch( message.Number ) {
					case -406:
						result = 32764;
						break;
					case -402:
						result = 32759;
						break;
					case -201:
						result = 32765;
						break;
					default:
						quanovel.QuanovelLogger.MRSEXT_LOG_WARNING( Private.PrivateClass.k(), message.Number );
						break;
				}
				this.SendResponseCode( (byte)OptionKind.JoinRoom, result );
			}
		}
		//-------------------------------------------------------------
		public void HandleRoomRandomJoinResponse( ref TimedEvent message ) {
			if( 0 <= message.Result ) {
				this.currentOperation = OptionKind.JoinRandomRoom;
				// A random join connects using the reply's Channel, where the other room replies
				// use Anchor.
				quanovel.QuanovelClientSessionToRoomServer.Connect( this.connectionType, message.Channel.Host.Value, message.Channel.Port );
			} else {
				// Message holds server text that is logged only when non-empty.
				if( 0 < message.Message.Value.Length ) {
					quanovel.QuanovelLogger.MRSEXT_LOG_WARNING( message.Message.Value );
				}

				short result = -1;
				// -405 is sent as 32760. Any other negative result is logged and sent as -1 under
				// code 225.
				if( -405 == message.Result ) {
					result = 32760;
				} else {
					quanovel.QuanovelLogger.MRSEXT_LOG_WARNING( Private.PrivateClass.L(), message.Result );
				}
				this.SendResponseCode( (byte)OptionKind.JoinRandomRoom, result );
			}
		}
		//-------------------------------------------------------------
		public void HandleRoomLeaveResponse( ref BatchRecord message ) {
			if( 0 <= message.Result ) {
                // With no current room the whole reply is ignored, including its room list.
                if( PelnoTia.NormerelNetwork.room == null ) {
					return;
				}

				// Code 229 marks the room being left as removed (251 = true) under its name, in
				// the same shape that SendRoomListUpdate builds.
				PelnoTia.Definitions.MessageData roomMessage = new PelnoTia.Definitions.MessageData();
				roomMessage.Code = 229;
				roomMessage.Parameters = new Dictionary<byte, object>();
				Hashtable roomTable = new Hashtable();
				Hashtable roomProperties = new Hashtable();
				roomProperties.Add( (byte)251, true );
				roomTable.Add( PelnoTia.NormerelNetwork.room.name, roomProperties );
				roomMessage.Parameters.Add( (byte)222, roomTable );
				this.DispatchMessage( roomMessage );

				// The order matters. The LeaveRoom result is dispatched first; then
				// DisconnectFromRoomServer sets currentOperation to LeaveRoom before closing the
				// room link; then the room list from the reply is sent.
				quanovel.MrsMethods methods = new quanovel.MrsMethods();
				methods.SetCode( (byte)OptionKind.LeaveRoom );
				methods.SetReturnCode( 0 );
				this.DispatchMethods( methods );
				this.DisconnectFromRoomServer();
				this.SendRoomList( message.Items, message.ItemCount );
			} else {
                short result = -1;
				quanovel.QuanovelLogger.MRSEXT_LOG_WARNING( Private.PrivateClass.l(), message.Result );
				this.SendResponseCode( (byte)OptionKind.CreateRoom, result );
			}
		}
		//-------------------------------------------------------------
		public void HandleRoomMaxPlayersUpdate( ref LevelByte message ) {
			Hashtable properties = new Hashtable();
			// Key 255 carries the new max players, the same key SendRoomList uses. The visibility
			// and openness handlers below use keys 254 and 253 with bools.
			properties.Add( (byte)255, message.Level );
			this.SendRoomPropertiesNotify( properties );
		}
		//-------------------------------------------------------------
		public void HandleRoomIsVisibleUpdate( ref FlagByte message ) {
			Hashtable properties = new Hashtable();
			properties.Add( (byte)254, !( 0 == message.Flag ) );
			this.SendRoomPropertiesNotify( properties );
		}
		//-------------------------------------------------------------
		public void HandleRoomIsOpenUpdate( ref RankByte message ) {
			Hashtable properties = new Hashtable();
			properties.Add( (byte)253, !( 0 == message.Rank ) );
			this.SendRoomPropertiesNotify( properties );
		}
		//-------------------------------------------------------------
		public void HandleHashtableUpdate( ref EquipSlots message ) {
			// The slots become a property table that is forwarded under code 253.
			this.SendRoomPropertiesNotify( ParameterSerializer.ToHashtable( ref message.Slots, message.SlotCount ) );
		}
		//-------------------------------------------------------------
		public void HandleRoomUpdate( ref TaggedEntry message ) {
			// A nonzero Removed turns the update into a removal entry.
			this.SendRoomListUpdate( message.Room, !( 0 == message.Removed ) );
		}
		//-------------------------------------------------------------
		public void HandlePlayerSearchResults( ref BigEntryList message ) {
			// Both arrays are sized by EntryCount, so names and online flags stay aligned by
			// index.
			bool[] onlineFlags = new bool[ message.EntryCount ];
			string[] playerNames = new string[ message.EntryCount ];
			int i;
			ByteWithString entry;
			for( i = 0; i < message.EntryCount; ++i ) {
				entry = message.Entries[i];
				// Only a code of exactly 1 counts as online; every other code reads as offline.
				onlineFlags[i] = entry.Code == 1;
				playerNames[i] = entry.Message.Value;
			}
			quanovel.MrsMethods methodsVal = new quanovel.MrsMethods();
			methodsVal.SetCode( (byte)OptionKind.SearchPlayers );
			methodsVal.SetReturnCode( 0 );
			methodsVal.GetParameters()[ ResponseKey.OnlineFlags ] = onlineFlags;
			methodsVal.GetParameters()[ ResponseKey.PlayerNames ] = playerNames;
			this.DispatchMethods( methodsVal );
		}
		//-------------------------------------------------------------
		public void HandleMasterInfo( ref ZoneInfo message ) {
			PelnoTia.Definitions.MessageData resultMessage = new PelnoTia.Definitions.MessageData();
			// Code 226 carries three values from the zone, under keys 227, 228 and 229.
			resultMessage.Code = 226;
			resultMessage.Parameters = new Dictionary<byte, object>();
			resultMessage.Parameters.Add( (byte)227, message.Zone.Left );
			resultMessage.Parameters.Add( (byte)228, message.Zone.Top );
			resultMessage.Parameters.Add( (byte)229, message.Zone.Depth );
			this.DispatchMessage( resultMessage );
		}
		//-------------------------------------------------------------
		public void HandleRoomLoginResponse( ref LedgerEntry message ) {
			// On success the room record, room id and player id go to SendRoomJoined, which
			// reports them under currentOperation.
			if( 0 <= message.Result ) {
				this.SendRoomJoined( message.Room, message.RoomId, message.PlayerId );
			} else {
                short result = -1;
				quanovel.QuanovelLogger.MRSEXT_LOG_ERR( Private.PrivateClass.M(), message.Result );
				// The failure is reported under the current operation's code, which is the same
				// code a successful request would use.
				this.SendResponseCode( (byte)this.currentOperation, result );
			}
		}
		//-------------------------------------------------------------
		public void HandlePlayerJoined( ref PairRecord message ) {
			// The host change is reported before the player joins or leaves; both come from the
			// message.
			this.SendHostChanged( message.Room );
			this.SendPlayerJoined( message.Player );
		}
		//-------------------------------------------------------------
		public void HandlePlayerLeft( ref LinkedPair message ) {
			this.SendHostChanged( message.Room );
			this.SendPlayerLeft( message.Player );
		}
		//-------------------------------------------------------------
		public void HandleHostIdUpdate( ref CountRecord message ) {
			Hashtable properties = new Hashtable();
			// Key 248 carries the new host id, the same key the room list uses for it.
			properties.Add( (byte)248, message.Count );
			this.SendRoomPropertiesNotify( properties );
		}
		//-------------------------------------------------------------
		public void HandleIncomingMessage( ref EnvelopePacket packet ) {
			using( Protocol2.Buffer buf = new Protocol2.Buffer( 1024 ) ) {
				// The payload is copied into a fresh buffer. Its length, stored next, is the upper
				// bound for every count read below, so a corrupt count cannot size an array beyond
				// the payload length.
				if( false == buf.Write( packet.Inner.Bytes, (uint)packet.Inner.Bytes.Length ) ) {
					return;
				}
				int dataLen = packet.Inner.Bytes.Length;

				// buf0 exists because the using variable cannot be passed by ref to the Read calls
				// below.
				Protocol2.Buffer buf0 = buf;
				// The leading byte selects the layout. HashtableRpc, RpcWithArgs and BinaryRpc match
				// the first byte written by SendRpcFromHashtable, SendRpcWithArgs/SendRpcToPlayer and
				// SendBinaryRpc respectively.
				byte eventCode = buf0.ReadUInt8();
				switch( eventCode ) {
					case (byte)PayloadKind.HashtableRpc: {
						// The header is read in the order SendRpcFromHashtable writes it: sender
						// id, body size, sequence, then the RPC count. Each RPC is its own counted
						// argument list.
						int senderId = buf0.ReadInt32();
						int t_body_size = buf0.ReadInt32();
						short packet_seq = buf0.ReadInt16();

						int rpcCount = buf0.ReadInt32();
						if( rpcCount < 0 || rpcCount > dataLen ) {
							return;
						}
						for( int r = 0; r < rpcCount; ++r ) {
							int paramCount = buf0.ReadInt32();
							if( paramCount < 0 || paramCount > dataLen ) {
								return;
							}
							WireByteBlock[] param_array = new WireByteBlock[ paramCount ];
							for( int i = 0; i < paramCount; ++i ) {
								param_array[ i ] = new WireByteBlock();
								// A failed read stops filling the array without aborting. The
								// remaining entries stay default-constructed and the callback
								// still runs with them.
								if( false == param_array[ i ].Read( ref buf0 ) ) break;
							}
							// A sender id with no known player is passed on as null rather than
							// dropped.
							if( PelnoTia.NormerelPlayer.Find( senderId ) != null ) {
								this.OnHashtableRpcReceived( ValueSerializer.FromWireValues( ref param_array ), PelnoTia.NormerelPlayer.Find( senderId ), t_body_size, packet_seq );
							} else {
								this.OnHashtableRpcReceived( ValueSerializer.FromWireValues( ref param_array ), null, t_body_size, packet_seq );
							}
						}
					}
					break;
					case (byte)PayloadKind.RpcWithArgs: {
						// This layout has no view id: the message type byte comes first, then the
						// arguments, as SendRpcWithArgs and SendRpcToPlayer write them.
						byte msgType = buf0.ReadUInt8();
						int paramCount = buf0.ReadInt32();
						if( paramCount < 0 || paramCount > dataLen ) {
							return;
						}
						WireByteBlock[] param_array = new WireByteBlock[ paramCount ];
						for( int i = 0; i < paramCount; ++i ) {
							param_array[ i ] = new WireByteBlock();
							if( false == param_array[ i ].Read( ref buf0 ) ) break;
						}
						object[] args = ValueSerializer.FromWireValues( ref param_array );
						this.OnRpcReceived( msgType, args );
					}
					break;
					case (byte)PayloadKind.BinaryRpc: {
						int viewId = buf0.ReadInt32();
						int paramCount = buf0.ReadInt32();
						if( paramCount < 0 || paramCount > dataLen ) {
							return;
						}
						WireByteBlock[] param_array = new WireByteBlock[ paramCount ];
						for( int i = 0; i < paramCount; ++i ) {
							param_array[ i ] = new WireByteBlock();
							if( false == param_array[ i ].Read( ref buf0 ) ) break;
						}
						object[] args = ValueSerializer.FromWireValues( ref param_array );
						WireBytes outValue = new WireBytes();
						// If the trailing blob cannot be read, the switch ends without calling
						// OnBinaryRpcReceived, even though the arguments were already decoded.
						if( false == outValue.Read( ref buf0 ) ) {
							break;
                        }

						byte[] binary = outValue.Bytes;
						this.OnBinaryRpcReceived( viewId, args, binary );
					}

					break;
					default: {
						PelnoTia.Definitions.MessageData message = new PelnoTia.Definitions.MessageData();

						// This branch handles any other leading byte as a dictionary payload from
						// SendMessageDictionary: an entry count, then the entries. The leading
						// byte is not used as the code. Code comes from entry 244 if present and
						// otherwise keeps its default, and the value under 244 must be a boxed
						// byte.
						int paramCount = buf0.ReadInt32();
						if( paramCount < 0 || paramCount > dataLen ) {
							return;
						}
						StringAndBlock[] entries = new StringAndBlock[ paramCount ];
						for( int i = 0; i < paramCount; ++i ) {
							entries[ i ] = new StringAndBlock();
							if( false == entries[ i ].Read( ref buf0 ) ) break;
						}
						message.Parameters = ParameterSerializer.ToDictionary( ref entries );
						foreach( var content in message.Parameters ) {
							if( content.Key == 244 ) {
								message.Code = (byte)content.Value;
							}
						}
						this.DispatchMessage( message );
					}
					break;
				}
			}
		}
		//-------------------------------------------------------------
		public void HandleRpcBuffer( ref EnvelopeBatch batch ) {
			// Each envelope in a buffered batch is handled in order, just as a single envelope
			// would be.
			for( ushort i = 0; i < batch.EnvelopeCount; ++i ) {
				this.HandleIncomingMessage( ref batch.Envelopes[ i ] );
			}
		}
		//-------------------------------------------------------------
		public void HandleSceneInstantiate( ref CompositeMessage instantiateObjVal ) {
            // Only the host instantiates scene objects; every other client returns at once.
            if( false == PelnoTia.NormerelNetwork.isHost ) {
				return;
			}
			string prefabName = instantiateObjVal.PrefabName.Value;
			UnityEngine.Vector3 position = default( UnityEngine.Vector3 );
			UnityEngine.Quaternion rotation = default( UnityEngine.Quaternion );

			using( Protocol2.Buffer buf = new Protocol2.Buffer( 1024 ) ) {
				// The position is three 4-byte floats for x, y and z, 12 bytes in all; a short
				// payload returns before anything is created. BitConverter reads them in the
				// machine's byte order.
				if( false == buf.Write( instantiateObjVal.Position.Payload.Bytes ) ) {
					return;
				}

				float[] values = new float[ 3 ];
				for( int i = 0; i < 3; ++i ) {
					byte[] bytes = new byte[ 4 ];
					if( false == buf.Read( ref bytes, 4 ) ) {
						return;
					}
					values[ i ] = BitConverter.ToSingle( bytes, 0 );
					bytes = null;
				}
				position.x = values[ 0 ];
				position.y = values[ 1 ];
				position.z = values[ 2 ];
			}

			using( Protocol2.Buffer buf = new Protocol2.Buffer( 1024 ) ) {
				// The rotation is four floats for x, y, z and w, 16 bytes in all, read the same
				// way.
				if( false == buf.Write( instantiateObjVal.Rotation.Payload.Bytes ) ) {
					return;
				}

				float[] values = new float[ 4 ];
				for( int i = 0; i < 4; ++i ) {
					byte[] bytes = new byte[ 4 ];
					if( false == buf.Read( ref bytes, 4 ) ) {
						return;
					}
					values[ i ] = BitConverter.ToSingle( bytes, 0 );
					bytes = null;
				}
				rotation.x = values[ 0 ];
				rotation.y = values[ 1 ];
				rotation.z = values[ 2 ];
				rotation.w = values[ 3 ];
			}
            PelnoTia.NormerelNetwork.InstantiateSceneObject( prefabName, position, rotation, 0, null );
        }
        //-------------------------------------------------------------
        public void HandleSceneDestroy( ref CounterPacket destroyVal ) {
            // As with instantiation, only the host destroys; the view is looked up by the counter
            // value.
            if( false == PelnoTia.NormerelNetwork.isHost ) {
				return;
			}
            AlneTec.NormerelView view = AlneTec.NormerelView.Find( destroyVal.Counter );
            PelnoTia.NormerelNetwork.Destroy( view );
        }
        //-------------------------------------------------------------
        public void HandleRemoteRpc( ref WrappedPacket rpcVal ) {
            using( Protocol2.Buffer buf = new Protocol2.Buffer( 1024 ) ) {
                if( false == buf.Write( rpcVal.Payload.Bytes ) ) {
                    return;
                }

                // This payload has no leading kind byte: it starts with the argument count, and
                // the message type passed on is always 0.
                byte eventCode = 0;
                int paramCount = buf.ReadInt32();
                if( paramCount < 0 || paramCount > rpcVal.Payload.Bytes.Length ) {
                    return;
                }
                Protocol2.Buffer buf0 = buf;
                WireByteBlock[] param_array = new WireByteBlock[ paramCount ];
                for( int i = 0; i < paramCount; ++i ) {
                    param_array[ i ] = new WireByteBlock();
                    // Unlike HandleIncomingMessage, a failed read here drops the whole RPC.
                    if( false == param_array[ i ].Read( ref buf0 ) ) {
                        return;
                    }
                }
                object[] args = ValueSerializer.FromWireValues( ref param_array );
                this.OnRpcReceived( eventCode, args );
            }
        }
	}
}
