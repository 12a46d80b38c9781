/*
 * Reports the unmanaged byte sizes of int and float through Marshal.SizeOf (4 bytes each) for
 * buffer-size arithmetic.
 */
using System.Runtime.InteropServices;

namespace PelnoTia.VoiceChat
{
    public static class ValueSizeGetter
    {
        private static int SizeOf<T>()
        {
            return Marshal.SizeOf(typeof(T));
        }

        public static int IntSize() { return SizeOf<int>(); }
        public static int FloatSize() { return SizeOf<float>(); }
    }
}
