/*
 * Derives a 64-bit id from the UTF-8 text "host:port" using the 64-bit FNV offset basis and prime,
 * multiplying by the prime and then XORing in each byte, so the same host and port always give the
 * same id.
 */
using System.Text;


namespace quanovel
{
    public class QuanovelGenUid
    {
        public static ulong GetUid(string host, ushort port) {
            byte[] data = System.Text.Encoding.UTF8.GetBytes(string.Format("{0}:{1}", host, port));
            int dataLen = data.Length;

            const ulong FNV_OFFSET_BASIS_64 = 14695981039346656037;
            const ulong FNV_PRIME_64 = 1099511628211;
            ulong hash = FNV_OFFSET_BASIS_64;
            for (int i = 0; i < dataLen; ++i) {
                hash = FNV_PRIME_64 * hash ^ data[i];
            }
            return hash;
        }
    }
}
