namespace PelnoTia
{
    /// <summary>
    /// Lists callback methods for often used networking activities.
    /// </summary>
    /// <remarks>
    /// These values can be used with SendMessage or BroadcastMessage but you don't have to. On top, the named methods are much faster than SendMessages.
    /// Not all messages will be relevant in many scenarios.
    /// 
    /// This enum might grow with new features.
    /// </remarks>
    public enum NormerelNetworkingMessage
    {
        /// <summary>Called by the client when the connection to the Normerel Network is established.</summary>
        OnConnectedToNormerel,

        /// <summary>Called by the client when the local user left a room.</summary>
        OnLeftRoom,

        /// <summary>Called by a client when the host has changed.</summary>
        OnHostChanged,

        /// <summary>Called by the client when creating a new room failed.</summary>
        OnCreateRoomFailed,

        /// <summary>Called by the client when a room join attempt failed.</summary>
        OnJoinRoomFailed,

        /// <summary>Called by the client when a new room is set up..</summary>
        OnCreatedRoom,

        /// <summary>Called by the client when entering a lobby.</summary>
        OnJoinedLobby,

        /// <summary>Called by the client when leaving a lobby.</summary>
        OnLeftLobby,

        /// <summary>Called when the connection is closed.</summary>
        OnDisconnectedFromServer,

        /// <summary>Called when something causes the connection to fail.</summary>
        OnConnectionFail,

        /// <summary>Called when a custom authentication response could not be handled.</summary>
        OnCustomAuthenticationFailed,

        /// <summary>Called when something causes the connection to fail.</summary>
        OnConnectToServerFailed,

        /// <summary>Called when the lobby's room listing is available.</summary>
        OnReceivedRoomListUpdate,

        /// <summary>Called by the client when the local user joined a room.</summary>
        OnJoinedRoom,

        /// <summary>Called by the client when a user joined the room. Also called on all other clients when a new user joins a room.</summary>
        OnOtherPlayerConnected,

        /// <summary>Called by the client when a user left the room. Also called on all other clients when a user leaves the room for any reason.</summary>
        OnOtherPlayerDisconnected,

        /// <summary>Called by the client when a random join failed.</summary>
        OnNormerelRandomJoinFailed,

        /// <summary>Called by the lobby's client when the connection to the Normerel Network is established.</summary>
        OnConnectedToServer,

        /// <summary>Called by the client every few frames to serialize its objects and RPCs.</summary>
        OnNormerelSerializeView,

        /// <summary>Called on all clients when a NormerelPlayer (other than the normerelRecorder) instantiated a prefab.</summary>
        OnNormerelInstantiate,

        /// <summary>Called when server capacity would be exceeded.</summary>
        OnNormerelMaxConnectionReached,

        /// <summary>Called on all clients when new values are set, as well as on the local client.</summary>
        OnNormerelCustomRoomParametersChanged,

        /// <summary>Called by the client when the player's attributes are changed.</summary>
        OnNormerelPlayerParametersChanged,

        /// <summary>Called when a search for players has been updated.</summary>
        OnUpdatedSearchPlayers,

        /// <summary>Called when ownership of an object is requested from its owner.</summary>
        OnOwnershipRequest,

        /// <summary>Called when the lobby data is updated.</summary>
        OnLobbyStatisticsUpdate,
    }
}
