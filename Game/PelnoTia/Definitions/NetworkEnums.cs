using System;

namespace PelnoTia.Definitions
{
    /// <summary>
    /// Defines how rooms are matched.
    /// </summary>
    public enum MatchmakingMode : byte
    {
        /// <summary>
        /// Only FillRoom is numbered explicitly. SerialMatching is 1 and RandomMatching is 2 by
        /// position, so inserting a member renumbers them. The enum is byte-backed, which allows at
        /// most 256 modes.
        /// </summary>
        FillRoom = 0,
        SerialMatching,
        RandomMatching,
    }

    /// <summary>
    /// The numbering differs from NormerelTargets: here Others is 0 and All is 1, while there All
    /// is 0 and Others is 1. Casting one enum to the other therefore swaps All and Others; Host is
    /// 2 in both. Because Others is 0, it is also the value of an unset field.
    /// </summary>
    public enum ReceiverGroup : byte
    {
        /// <summary>Default value when users send to others.</summary>
        Others = 0,
        /// <summary>Values to send to all clients.</summary>
        All = 1,
        /// <summary>Values to send to host only.</summary>
        Host = 2,
    }

    /// <summary>
    /// Sent from the Normerel Network to inform about the current state of the connection.
    /// </summary>
    public enum PeerStateValue : byte
    {
        /// <summary>The peer is decoupled from the NetworkingServer (no connection). The ServerPeer/TargetServer is initialized.</summary>
        Disconnected = 0,
        /// <summary>The Peer starts a connection attempt to the Normerel NetworkingServer. This might include several steps, including high level abstraction like encryption establishment.</summary>
        Connecting = 1,
        /// <summary>The Peer is connected to the NetworkingServer. Before peer->authenticate(), the NetworkingServer type is not yet set.</summary>
        Connected = 3,

        /// <summary>The peer gets disconnected. This step will quit every communication. Once the connection is closed, the state will turn into "Disconnected".</summary>
        Disconnecting = 4,

        /// <summary>Before being usable, the Peer sends the AppId and the connection protocol version. In this state, the connection protocol is updated with the changed header size.</summary>
        InitializingApplication = 10,
    }

    /// <summary>Settings for the 2 supported connection protocols.</summary>
    public enum ConnectionProtocol : byte
    {
        /// <summary>A reliable and ordered connection protocol</summary>
        TCP = 0,
        
        /// <summary>A connection protocol that does not implement any means to ensure arrival or order of datagrams</summary>
        UDP = 1,
    }

    /// <summary>Convenience wrapper for available log-levels.</summary>
    public enum DebugLevel : byte
    {
        /// <summary>No messages (0).</summary>
        OFF = 0,
        /// <summary>Only error messages (1).</summary>
        ERROR = 1,
        /// <summary>Warnings and errors (2).</summary>
        WARNING = 2,
        /// <summary>Informational messages and errors (3).</summary>
        INFO = 3,
        /// <summary>All messages including debug (4).</summary>
        ALL = 4
    }

    /// <summary>Available caching modes of events.</summary>
    public enum EventCaching : byte
    {
        /// <summary>The event is not cached.</summary>
        DoNotCache = 0,
        /// <summary>Merges this event's Custom EventData with previous.</summary>
        [Obsolete]
        MergeCache = 1,
        /// <summary>Replaces all previous events by this one: Use ReplaceCache to change the Custom EventData of an existing event.</summary>
        [Obsolete]
        ReplaceCache = 2,
        /// <summary>Removes cached events that match this one's code.</summary>
        [Obsolete]
        RemoveCache = 3,
        /// <summary> Adds an additional event (to existing events)Clients get ALL cached events on join</summary>
        AddToRoomCache = 4,
        /// <summary> Adds an additional event (to existing events)The event gets cached for all even when Global is given as the ReceiverGroup.</summary>
        AddToRoomCacheGlobal = 5,
        /// <summary>RemoveFromRoomCache removes all cached events from "this" actor that matches both the specified code and event data</summary>
        /// <remarks>This can be used to remove events that are no longer valid for the current player. Examples: Either picking up the flag in CTF or leaving the base again.This allows to keep the cache lean and things up to date</remarks>
        RemoveFromRoomCache = 6,
        /// <summary>Removes all events that were sent by actors who have left the room.</summary>
        RemoveFromRoomCacheForActorsLeft = 7,
        /// <summary>Slice Cache: Increases block index</summary>
        SliceIncreaseIndex = 10,
        /// <summary>Slice Cache: Sets block index</summary>
        SliceSetIndex = 11,
        /// <summary>Slice Cache: Purges index</summary>
        SlicePurgeIndex = 12,
        /// <summary>Slice Cache: Purges up to index</summary>
        SlicePurgeUpToIndex = 13,
    }
}
