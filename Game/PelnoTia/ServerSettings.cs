using PelnoTia.Definitions;

namespace PelnoTia
{
    /// <summary>
    /// How the client reaches the servers. The game points ServerAddress and ServerPort at the
    /// resolver server before it connects.
    /// </summary>
    public class ServerSettings
    {
        public enum CustomAuthenticationType
        {
            None,
            WebServer_AppointClient,
            WebServer_AppointServer,
        }

        public string ServerAddress = "localhost";
        public ushort ServerPort = 5055;
        public string AppID = string.Empty;
        public ConnectionProtocol HostProtocol = ConnectionProtocol.TCP;
        public uint ServerConnectWaitTime = 5000;
        public ServerConnection HostType = ServerConnection.SelfServer;
        public CustomAuthenticationType CustomAuthType = CustomAuthenticationType.None;
        public string CustomAuthServerAddress = string.Empty;
        public bool CustomAuth_IgnoreError;
    }

    /// <summary>
    /// The one settings object of the client.
    /// </summary>
    public static class NormerelNetworkSettings
    {
        private static ServerSettings s_Settings;

        public static ServerSettings NormerelServerSettings
        {
            get {
                if (s_Settings == null) {
                    s_Settings = new ServerSettings();
                }
                return s_Settings;
            }
        }
    }
}
