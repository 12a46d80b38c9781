using System;

namespace PelnoTia
{
    /// <summary>
    /// Identifier for a lobby.
    /// </summary>
    public enum LobbyKind : byte
    {
        /// <summary>Default lobby.</summary>
        Default = 0,
        /// <summary>Lobby specified by query.</summary>
        Query = 2,
        /// <summary>Random lobby.</summary>
        Random = 3,
    }
}
