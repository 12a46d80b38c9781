namespace App.Session
{
	/// <summary>
	/// Parameter keys of the operation responses (quanovel.MrsMethods.GetParameters()).
	/// </summary>
	internal static class ResponseKey
	{
		public const byte RoomName = 255;
		public const byte MaxPlayers = 243;
		public const byte PlayerId = 254;	// the local player's id
		public const byte IsVisible = 242;
		public const byte IsOpen = 241;
		public const byte RoomParameters = 248;	// custom room parameters
		public const byte LobbyParameters = 250;	// lobby parameter names
		public const byte OnlineFlags = 1;	// player search: online flags
		public const byte PlayerNames = 2;	// player search: names
	}
}
