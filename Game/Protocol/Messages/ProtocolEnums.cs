/*
 * Holds internal protocol codes. StatusFlags spans small negatives and values just below 32767,
 * the largest short, and OptionKind holds byte-sized codes.
 */
namespace Protocol.Messages
{
    /// <summary>
    /// Every value lies between -3 and 32767, so each fits in a 16-bit short. The top block has
    /// gaps, for example 32761 to 32763.
    /// </summary>
    internal enum StatusFlags
    {
        Flag0 = 0,
        FlagNeg3 = -3,
        FlagNeg2 = -2,
        FlagNeg1 = -1,
        Flag32767 = 32767,
        Flag32766 = 32766,
        Flag32765 = 32765,
        Flag32764 = 32764,
        Flag32760 = 32760,
        Flag32759 = 32759,
        Flag32758 = 32758,
        Flag32757 = 32757,
        Flag32756 = 32756,
        Flag32753 = 32753,
        Flag32752 = 32752,
        Flag32751 = 32751,
    }

    /// <summary>
    /// Operation codes. Members are listed out of numeric order. All values fit in a byte, 0 to
    /// 255.
    /// </summary>
    internal enum OptionKind
    {
        /// <summary>
        /// None is the zero and default value. All other members lie between 219 and 255.
        /// </summary>
        None = 0,
        Option250 = 250,
        Option255 = 255,
        Option230 = 230,
        JoinLobby = 229,
        LeaveLobby = 228,
        CreateRoom = 227,
        JoinRoom = 226,
        JoinRandomRoom = 225,
        LeaveRoom = 254,
        Option253 = 253,
        Option252 = 252,
        Option251 = 251,
        Option248 = 248,
        SearchPlayers = 222,
        Option221 = 221,
        Option220 = 220,
        Option219 = 219,
    }
}
