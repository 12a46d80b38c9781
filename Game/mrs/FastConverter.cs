/*
 * Provides two independent helpers. RingBuffer allocates a fixed set of equal-length arrays once
 * and hands them out in rotation through Get, so callers reuse buffers rather than allocating new
 * ones, while IndexOf reads a slot directly. FastConverter turns bytes at an offset into numbers:
 * each method first passes its type's size, the array and the offset to Validate, then calls
 * BitConverter.
 */
using System;

namespace mrs
{
    /// <summary>
    /// 循環バッファ クラス
    /// Attention:スレッドを介した場合、挙動を保障しない。
    /// </summary>
    public class RingBuffer<Type>
    {
        /// <summary>
        /// Each instance holds its own arrays, sized by its own constructor arguments.
        /// </summary>
        private Type[][] m_ring_buffer = null;
        uint m_array_size = 0;
        uint m_buf_len = 0;
        uint m_position = 0;

        /// <summary>
        /// Allocates every slot up front as arraySize arrays of length elements each; arraySize
        /// must be nonzero, since Get reduces the position modulo it and a zero would throw
        /// DivideByZeroException.
        /// </summary>
        public RingBuffer(uint length, uint arraySize)
        {
            m_ring_buffer = new Type[arraySize][];
            for (uint i = 0; i < arraySize; ++i)
            {
                m_ring_buffer[i] = new Type[length];
            }
            this.m_array_size = arraySize;
            this.m_buf_len = length;
            return;
        }

        public uint array_size { get { return this.m_array_size; } }
        public uint buf_len { get { return this.m_buf_len; } }
        /// <summary>
        /// Reads a slot by index without moving the position Get uses; an index outside 0 to
        /// array_size-1 throws.
        /// </summary>
        public Type[] IndexOf(int index)
        {
            return m_ring_buffer[index];
        }

        public Type[] Get()
        {
            // Advances before reading, so with arraySize 3 calls return slots 1, 2, 0, 1; each
            // array is handed out again, old contents intact, after array_size calls.
            this.m_position = (this.m_position + 1) % this.m_array_size;
            return m_ring_buffer[this.m_position];
        }
    };

    /// <summary>
    /// valueを変換するクラス
    /// 型を知っている場合はこちらが適しています（もともとUnityがだめなだけ）
    /// </summary>
    public static class FastConverter
    {
        /// <summary>
        /// Shared argument check for every converter: a null array throws ArgumentNullException,
        /// and an array shorter than the type, such as 3 bytes for ToInt32 where 4 &gt; 3, throws
        /// ArithmeticException.
        /// </summary>
        private static void Validate(int valueSize, byte[] value, int startIndex)
        {
            if (value == null) throw new ArgumentNullException();
            if (valueSize > value.Length) throw new ArithmeticException();
            // startIndex must name an existing byte, 0 to Length-1.
            if ((startIndex < 0) || (value.Length < startIndex + 1))
                throw new ArgumentOutOfRangeException();
        }

        public static short ToInt16(byte[] value, int startIndex)
        {
            Validate(sizeof(short), value, startIndex);
            // Bytes are combined in the machine's byte order, as BitConverter does for all these
            // methods.
            return BitConverter.ToInt16(value, startIndex);
        }

        public static int ToInt32(byte[] value, int startIndex)
        {
            Validate(sizeof(int), value, startIndex);
            return BitConverter.ToInt32(value, startIndex);
        }

        public static long ToInt64(byte[] value, int startIndex)
        {
            Validate(sizeof(long), value, startIndex);
            return BitConverter.ToInt64(value, startIndex);
        }

        public static ushort ToUInt16(byte[] value, int startIndex)
        {
            Validate(sizeof(ushort), value, startIndex);
            return BitConverter.ToUInt16(value, startIndex);
        }

        public static uint ToUInt32(byte[] value, int startIndex)
        {
            Validate(sizeof(uint), value, startIndex);
            return BitConverter.ToUInt32(value, startIndex);
        }

        public static ulong ToUInt64(byte[] value, int startIndex)
        {
            Validate(sizeof(ulong), value, startIndex);
            return BitConverter.ToUInt64(value, startIndex);
        }

        public static float ToSingle(byte[] value, int startIndex)
        {
            Validate(sizeof(float), value, startIndex);
            return BitConverter.ToSingle(value, startIndex);
        }

        public static double ToDouble(byte[] value, int startIndex)
        {
            Validate(sizeof(double), value, startIndex);
            // A double takes 8 bytes, so Validate rejects any array shorter than 8.
            return BitConverter.ToDouble(value, startIndex);
        }
    }
}
