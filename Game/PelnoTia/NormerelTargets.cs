namespace PelnoTia
{
    /// <summary>
    /// Options to define the targets of remote procedure calls.
    /// </summary>
    public enum NormerelTargets
    {
        /// <summary>Invokes the RPC on all clients.</summary>
        All = 0,
        /// <summary>Invokes the RPC on all other clients.</summary>
        Others,
        /// <summary>Sends the RPC to the host only.</summary>
        Host,
        /// <summary>Sends the RPC to a single client only as defined by a given NormerelPlayer (last parameter).</summary>
        LimitedPlayer,
        /// <summary>Invokes the RPC on all clients. The RPC call is also added to a server-side buffer and is applied to players that join later.</summary>
        AllBuffered,
        /// <summary>Invokes the RPC on all other clients. The RPC call is also added to a server-side buffer and is applied to players that join later.</summary>
        OthersBuffered,
        /// <summary>Invokes the RPC on all clients via the server.</summary>
        AllViaServer,
        /// <summary>Invokes the RPC on all clients via the server. The RPC call is also added to a server-side buffer and is applied to players that join later.</summary>
        AllBufferedViaServer,
        /// <summary>Invokes the RPC on the sending client only.</summary>
        SenderOnly
    }
}
