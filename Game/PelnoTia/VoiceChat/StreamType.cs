/*
 * Defines two stream modes, broadcast and multicast, stored as the ints 0 and 1.
 */
namespace PelnoTia.VoiceChat
{
    public enum StreamType
    {
        BROADCAST = 0,
        MULTICAST = 1
    }
}
