/*
 * Holds a byte table that the static constructor transforms in place once, then serves 26 strings
 * cut from it on demand. Each TextNN accessor names a fixed cache index, byte offset and byte
 * length. PrivateGetter decodes that slice as UTF-8, stores it in PrivateArray and returns it.
 * Because of the null-coalescing check, later calls return the stored string without decoding
 * again. The slices are laid end to end, each offset being the previous offset plus its length.
 */
#pragma warning disable

using System.Runtime.InteropServices;
using System.Text;

namespace Private
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal class PrivateClass
    {
        /// <summary>
        /// Filled and transformed by the static constructor; PrivateGetter reads it only through
        /// the offsets written into the accessors. Replacing or resizing it therefore shifts every
        /// slice not yet cached, while cached slices keep their earlier text.
        /// </summary>
        internal static byte[] PrivateData;
        /// <summary>
        /// One cache slot per accessor, index 0 to 25; a null slot means that slice has not been
        /// decoded yet. Slots are written without locking, so two threads reaching an empty slot
        /// together may each decode and store the same text.
        /// </summary>
        internal static string[] PrivateArray = new string[26];
        /// <summary>
        /// Decodes length bytes starting at offset and caches the result at index. GetString throws
        /// ArgumentOutOfRangeException if offset plus length passes the end of PrivateData, and in
        /// that case nothing is cached.
        /// </summary>
        private static string PrivateGetter(int index, int offset, int length)
        {
            string text = System.Text.Encoding.UTF8.GetString(PrivateData, offset, length);
            // Storing before returning is what lets the ?? check in each accessor skip decoding on
            // every later call.
            PrivateArray[index] = text;
            return text;
        }
        public static string Text00()
        {
            // Example of the slice chain: Text00 covers bytes 0 to 18, so Text01 starts at 19 and,
            // with length 38, ends before 57, where Text02 begins.
            return PrivateArray[0] ?? PrivateGetter(0, 0, 19);
        }
        public static string Text01()
        {
            return PrivateArray[1] ?? PrivateGetter(1, 19, 38);
        }
        public static string Text02()
        {
            return PrivateArray[2] ?? PrivateGetter(2, 57, 36);
        }
        public static string Text03()
        {
            return PrivateArray[3] ?? PrivateGetter(3, 93, 43);
        }
        public static string Text04()
        {
            return PrivateArray[4] ?? PrivateGetter(4, 136, 33);
        }
        public static string Text05()
        {
            return PrivateArray[5] ?? PrivateGetter(5, 169, 31);
        }
        public static string Text06()
        {
            return PrivateArray[6] ?? PrivateGetter(6, 200, 20);
        }
        public static string Text07()
        {
            return PrivateArray[7] ?? PrivateGetter(7, 220, 19);
        }
        public static string Text08()
        {
            return PrivateArray[8] ?? PrivateGetter(8, 239, 29);
        }
        public static string Text09()
        {
            return PrivateArray[9] ?? PrivateGetter(9, 268, 38);
        }
        public static string Text10()
        {
            return PrivateArray[10] ?? PrivateGetter(10, 306, 27);
        }
        public static string Text11()
        {
            return PrivateArray[11] ?? PrivateGetter(11, 333, 38);
        }
        public static string Text12()
        {
            return PrivateArray[12] ?? PrivateGetter(12, 371, 47);
        }
        public static string Text13()
        {
            return PrivateArray[13] ?? PrivateGetter(13, 418, 47);
        }
        public static string Text14()
        {
            return PrivateArray[14] ?? PrivateGetter(14, 465, 31);
        }
        public static string Text15()
        {
            return PrivateArray[15] ?? PrivateGetter(15, 496, 15);
        }
        public static string Text16()
        {
            return PrivateArray[16] ?? PrivateGetter(16, 511, 35);
        }
        public static string Text17()
        {
            return PrivateArray[17] ?? PrivateGetter(17, 546, 33);
        }
        public static string Text18()
        {
            return PrivateArray[18] ?? PrivateGetter(18, 579, 24);
        }
        public static string Text19()
        {
            return PrivateArray[19] ?? PrivateGetter(19, 603, 35);
        }
        public static string Text20()
        {
            return PrivateArray[20] ?? PrivateGetter(20, 638, 31);
        }
        public static string Text21()
        {
            return PrivateArray[21] ?? PrivateGetter(21, 669, 36);
        }
        public static string Text22()
        {
            return PrivateArray[22] ?? PrivateGetter(22, 705, 17);
        }
        public static string Text23()
        {
            // A one-byte slice, the only one in the table.
            return PrivateArray[23] ?? PrivateGetter(23, 722, 1);
        }
        public static string Text24()
        {
            return PrivateArray[24] ?? PrivateGetter(24, 723, 38);
        }
        public static string Text25()
        {
            // Last slice: it starts at 761 and ends before 768, the highest offset any accessor
            // reads.
            return PrivateArray[25] ?? PrivateGetter(25, 761, 7);
        }
        /// <summary>
        /// Runs before the first access to any static member of the class, so every accessor sees
        /// the transformed table. The PrivateArray field initializer runs before this body.
        /// </summary>
        static PrivateClass()
        {
            PrivateData = new byte[]{229, 219, 221, 218, 253, 219, 222, 200, 195, 206, 201, 207, 193, 247, 200, 196, 195, 222, 202, 252, 204, 205, 211, 207, 136, 147, 214, 208, 223, 219, 209, 209, 170, 255, 231, 169, 239, 227, 224, 226, 225, 226, 244, 228, 166, 200, 244, 240, 233, 222, 246, 250, 241, 251, 249, 239, 188, 214, 226, 227, 249, 229, 174, 181, 140, 138, 129, 133, 139, 139, 204, 153, 141, 195, 137, 143, 143, 147, 141, 132, 150, 146, 130, 156, 222, 154, 146, 158, 157, 151, 149, 131, 216, 178, 134, 135, 165, 185, 242, 233, 168, 174, 165, 161, 167, 167, 224, 181, 169, 231, 165, 169, 182, 180, 187, 184, 170, 186, 252, 144, 189, 189, 191, 179, 191, 163, 149, 160, 78, 66, 71, 106, 66, 70, 92, 3, 103, 81, 82, 78, 84, 29, 4, 67, 91, 82, 84, 92, 90, 31, 72, 82, 18, 64, 68, 80, 68, 67, 20, 71, 111, 104, 103, 123, 106, 102, 98, 106, 44, 74, 110, 103, 105, 61, 36, 102, 114, 122, 118, 126, 119, 113, 123, 61, 118, 118, 115, 126, 114, 114, 52, 118, 2, 10, 6, 7, 11, 3, 31, 67, 43, 13, 6, 14, 92, 71, 23, 17, 27, 9, 12, 89, 29, 30, 12, 9, 7, 1, 21, 95, 63, 25, 18, 26, 112, 107, 59, 61, 33, 63, 108, 46, 35, 51, 52, 52, 52, 34, 106, 0, 40, 41, 55, 43, 100, 127, 58, 60, 59, 63, 53, 53, 118, 35, 59, 117, 238, 196, 248, 219, 193, 204, 201, 222, 209, 198, 196, 143, 227, 213, 214, 202, 200, 129, 152, 223, 223, 214, 208, 216, 214, 147, 196, 222, 150, 214, 216, 217, 229, 232, 233, 253, 235, 175, 195, 253, 247, 240, 196, 228, 229, 232, 224, 224, 232, 181, 221, 235, 236, 240, 238, 167, 178, 245, 241, 248, 250, 242, 240, 181, 158, 132, 200, 160, 128, 134, 152, 132, 131, 143, 137, 155, 131, 162, 150, 151, 149, 137, 194, 217, 152, 158, 149, 145, 151, 151, 208, 133, 153, 215, 149, 153, 166, 164, 171, 168, 186, 170, 236, 191, 171, 173, 167, 225, 164, 178, 162, 163, 191, 169, 247, 156, 172, 173, 179, 175, 232, 243, 182, 176, 191, 187, 177, 177, 10, 95, 71, 9, 99, 64, 66, 66, 64, 74, 84, 96, 83, 67, 77, 74, 121, 87, 81, 73, 16, 124, 78, 88, 83, 71, 85, 114, 90, 94, 68, 29, 35, 37, 77, 123, 124, 96, 126, 55, 34, 101, 97, 104, 106, 98, 96, 37, 110, 116, 56, 117, 113, 126, 120, 61, 113, 124, 125, 97, 121, 121, 113, 123, 30, 75, 7, 15, 78, 46, 25, 9, 11, 12, 51, 14, 19, 21, 7, 0, 84, 62, 10, 11, 17, 13, 70, 93, 20, 18, 25, 29, 19, 19, 84, 1, 37, 107, 44, 44, 45, 32, 40, 40, 98, 33, 53, 39, 32, 34, 54, 107, 19, 53, 62, 54, 100, 127, 40, 52, 63, 54, 112, 62, 35, 35, 122, 16, 216, 217, 199, 219, 148, 143, 202, 204, 203, 207, 197, 197, 134, 211, 203, 133, 222, 222, 219, 214, 218, 218, 156, 203, 221, 218, 211, 212, 150, 211, 213, 193, 235, 165, 205, 251, 252, 224, 254, 183, 162, 229, 225, 232, 234, 226, 224, 165, 238, 244, 184, 233, 242, 254, 229, 189, 228, 252, 249, 242, 243, 183, 240, 244, 158, 138, 198, 172, 156, 157, 131, 159, 216, 195, 175, 145, 147, 148, 196, 164, 170, 178, 216, 144, 141, 223, 146, 136, 158, 159, 222, 180, 132, 133, 155, 135, 240, 235, 166, 166, 238, 168, 169, 185, 226, 174, 169, 162, 180, 168, 180, 173, 181, 181, 189, 249, 189, 176, 177, 173, 189, 189, 181, 191, 162, 249, 145, 167, 88, 68, 90, 19, 14, 65, 67, 13, 69, 70, 84, 1, 86, 75, 69, 92, 95, 73, 24, 90, 81, 82, 76, 82, 92, 86, 94, 69, 24, 114, 70, 71, 101, 121, 50, 41, 104, 110, 101, 97, 103, 103, 32, 117, 105, 39, 109, 107, 115, 111, 113, 120, 114, 118, 102, 120, 50, 119, 117, 114, 121, 115, 113, 103, 68, 46, 26, 27, 1, 29, 86, 77, 45, 19, 21, 18, 35, 21, 22, 10, 8, 83, 81, 60, 12, 13, 19, 15, 72, 83, 22, 16, 31, 27, 17, 17, 106, 63, 39, 105, 47, 35, 32, 34, 33, 34, 52, 36, 102, 53, 45, 43, 61, 123, 58, 44, 56, 57, 57, 47, 124, 22, 2, 3, 25, 5, 110, 117};
            // Each byte is XORed with its own index and with 0xAA; for index 3 the mask is 3 ^
            // 0xAA = 0xA9. For indexes above 255 the int result keeps the high bits of n and the
            // byte cast drops them, so the mask effectively uses n modulo 256. Running the same
            // loop a second time would restore the stored values, so it must run exactly once.
            for (int n = 0; n < PrivateData.Length; n++)
            {
                PrivateData[n] = (byte)(PrivateData[n] ^ n ^ 0xAA);
            }
        }
        // These accessors belong to the networking library's string table, which is not part of
        // this code, so they return string.Empty.
        internal static string A()
        {
            return string.Empty;
        }
        internal static string H()
        {
            return string.Empty;
        }
        internal static string h()
        {
            return string.Empty;
        }
        internal static string I()
        {
            return string.Empty;
        }
        internal static string i()
        {
            return string.Empty;
        }
        internal static string J()
        {
            return string.Empty;
        }
        internal static string j()
        {
            return string.Empty;
        }
        internal static string K()
        {
            return string.Empty;
        }
        internal static string k()
        {
            return string.Empty;
        }
        internal static string L()
        {
            return string.Empty;
        }
        internal static string l()
        {
            return string.Empty;
        }
        internal static string M()
        {
            return string.Empty;
        }
        internal static string m()
        {
            return string.Empty;
        }
        internal static string N()
        {
            return string.Empty;
        }
        internal static string n()
        {
            return string.Empty;
        }
        internal static string O()
        {
            return string.Empty;
        }
        internal static string o()
        {
            return string.Empty;
        }
        internal static string P()
        {
            return string.Empty;
        }
        internal static string p()
        {
            return string.Empty;
        }
        internal static string Q()
        {
            return string.Empty;
        }
        internal static string q()
        {
            return string.Empty;
        }
        internal static string R()
        {
            return string.Empty;
        }
        internal static string r()
        {
            return string.Empty;
        }
        internal static string S()
        {
            return string.Empty;
        }
        internal static string s()
        {
            return string.Empty;
        }
        internal static string T()
        {
            return string.Empty;
        }
        internal static string t()
        {
            return string.Empty;
        }
        internal static string U()
        {
            return string.Empty;
        }
        internal static string u()
        {
            return string.Empty;
        }
    }
}
#pragma warning restore
