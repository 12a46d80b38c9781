/*
 * Implicit values 0 to 4. Cast to PeerStateValue, only Disconnected and Connecting keep their
 * meaning, and Disconnecting (3) becomes Connected.
 */
namespace PelnoTia
{
  public enum ConnectionState
  {
    Disconnected,
    Connecting,
    Connected,
    Disconnecting,
    InitializingApplication
  }
}
