namespace App.Session
{
	/// <summary>
	/// Parameter keys of the operation responses (quanovel.MrsMethods.C()).
	/// </summary>
	internal static class H
	{
		public const byte aa = 255;	// room name
		public const byte aB = 243;	// max players
		public const byte ab = 254;	// the local player's id
		public const byte aC = 242;	// visible
		public const byte ac = 241;	// open
		public const byte aE = 248;	// custom room parameters
		public const byte ae = 250;	// lobby parameter names
		public const byte aF = 1;	// player search: online flags
		public const byte af = 2;	// player search: names
	}
}
