namespace PelnoTia.Definitions
{
    /// <summary>
    /// Connection status reported to the client core; numbered beside DisconnectCause.
    /// </summary>
    public enum StatusCode
    {
        Connect = 1024,
    }
}
