using System.Collections;

namespace PelnoTia
{
    /// <summary>
    /// The room the local player is in.
    /// </summary>
    public class Room
    {
        public string name { get; private set; }

        internal Room(string roomName)
        {
            name = roomName;
        }
    }

    /// <summary>
    /// Settings of a room that is created or joined.
    /// </summary>
    public class RoomSettings
    {
        public byte maxPlayers;
        public bool isVisible = true;
        public bool isOpen = true;
    }

    /// <summary>
    /// A room of the lobby's room list and its properties (keys as the room list event gives them).
    /// </summary>
    internal class RoomData
    {
        public readonly string name;
        public readonly Hashtable properties;

        public RoomData(string roomName, Hashtable roomProperties)
        {
            name = roomName;
            properties = roomProperties;
        }
    }
}
