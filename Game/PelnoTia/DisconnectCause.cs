/*
 * No member is zero, so default(DisconnectCause) names no cause. MaxConnectionReached shares the
 * value 32758 with StatusFlags.Flag32758.
 */
namespace PelnoTia
{
  public enum DisconnectCause
  {
    ExceptionOnConnect = 1023,
    DisconnectByServer = 1041,
    MaxConnectionReached = 32758,
    TimeoutDisconnect = 1040,
  }
}
