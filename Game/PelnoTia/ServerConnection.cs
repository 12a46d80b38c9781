/*
 * Implicit values 0 and 1, so an unset field means TestServer.
 */
namespace PelnoTia
{
  public enum ServerConnection
  {
    TestServer,
    SelfServer
  }
}
