namespace PelnoTia
{
    /// <summary>
    /// A lobby: its name and kind. Default is the lobby with no name.
    /// </summary>
    public class LobbyInfo
    {
        public static readonly LobbyInfo Default = new LobbyInfo(string.Empty, LobbyKind.Default);

        public string Name { get; private set; }
        public LobbyKind Kind { get; private set; }

        public LobbyInfo(string name, LobbyKind kind)
        {
            Name = name;
            Kind = kind;
        }
    }

    /// <summary>
    /// Statistics of one lobby, as the lobby statistics event gives them.
    /// </summary>
    internal class LobbyData
    {
        public readonly string name;
        public readonly byte kind;
        public readonly int roomCount;
        public readonly int playerCount;

        public LobbyData(string lobbyName, byte lobbyKind, int rooms, int players)
        {
            name = lobbyName;
            kind = lobbyKind;
            roomCount = rooms;
            playerCount = players;
        }
    }

    /// <summary>
    /// Where the NetworkingPeer stands.
    /// </summary>
    internal enum PeerState
    {
        PeerCreated,
        Connecting,
        JoinedLobby,
        Joined,
    }
}
