namespace App.Session
{
	/// <summary>
	/// Builds the failure response of an operation: its code and result, and no parameters.
	/// </summary>
	internal static class ErrorMessageFactory
	{
		public static PelnoTia.Definitions.MessageData Create(byte code, short result)
		{
			quanovel.MrsMethods methods = new quanovel.MrsMethods();
			methods.SetCode(code);
			methods.SetReturnCode(result);
			return methods;
		}
	}
}
