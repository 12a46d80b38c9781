namespace PelnoTia
{
    /// <summary>
    /// A player of the current room. ID is given by the room server on login.
    /// </summary>
    public class NormerelPlayer
    {
        public int ID { get; internal set; }
        public string name { get; internal set; }

        internal NormerelPlayer(int id, string playerName)
        {
            ID = id;
            name = playerName;
        }

        /// <summary>
        /// The player with this id in the current room, or null.
        /// </summary>
        public static NormerelPlayer Find(int id)
        {
            NetworkingPeer peer = NormerelNetwork.networkingPeer;
            if (peer == null || peer.playerList == null) {
                return null;
            }
            foreach (NormerelPlayer player in peer.playerList) {
                if (player.ID == id) {
                    return player;
                }
            }
            return null;
        }

        public override string ToString()
        {
            return name + "#" + ID;
        }
    }

    /// <summary>
    /// What a callback learns about the message that caused it.
    /// </summary>
    public class NormerelMessageInfo
    {
        public readonly NormerelPlayer sender;
        public readonly AlneTec.NormerelView normerelView;

        internal NormerelMessageInfo(NormerelPlayer sender, AlneTec.NormerelView view)
        {
            this.sender = sender;
            this.normerelView = view;
        }
    }
}
