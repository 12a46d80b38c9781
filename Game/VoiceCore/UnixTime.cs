/*
 * Converts between DateTime values and whole seconds counted from the Unix epoch in UTC.
 */
using System;

namespace VoiceCore
{
    public static class UnixTime
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
        public static long ToUnixTime(DateTime time)
        {
            DateTime utc = time.ToUniversalTime();
            // The cast truncates toward zero, dropping fractions of a second.
            return (long)(utc - Epoch).TotalSeconds;
        }

        public static DateTime FromUnixTime(long seconds)
        {
            // Epoch has Unspecified kind, which ToLocalTime treats as UTC.
            return Epoch.AddSeconds(seconds).ToLocalTime();
        }
    }
}
