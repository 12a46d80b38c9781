// Protocol2.Buffer: the serialization buffer used by every message class and by the transport
// callers. It is written from the callers in this repository (see shared/notes/protocol.md §5);
// it is not the original library's buffer.
//
// Behaviour:
//  - Growable byte storage; the constructor argument is only the initial capacity.
//  - FIFO with two cursors: writes append at the back, reads consume from the front.
//    Writing never moves the read cursor.
//  - Little-endian for every multi-byte value.
//  - Writes return bool (false = nothing written). Scalar reads have no status: on underflow they
//    return 0, do not advance and never throw.
//  - The same class also serves ValueSerializer (which the code once aliased to mrs.Buffer): it has
//    the typed array readers that file uses.
using System;
using System.Buffers.Binary;
using System.Runtime.InteropServices;

namespace Protocol2
{
    public class Buffer : IDisposable
    {
        private byte[] m_data;
        private int m_read;     // index of the first unread byte
        private int m_write;    // index one past the last written byte
        private bool m_disposed;

        public Buffer(int capacity)
        {
            m_data = new byte[capacity > 0 ? capacity : 0];
        }

        // ------------------------------------------------------------------ state

        /// <summary>Number of unread bytes (written and not yet consumed).</summary>
        public uint GetDataLen()
        {
            return (uint)(m_write - m_read);
        }

        /// <summary>A new array holding exactly the unread bytes. Does not consume.</summary>
        public byte[] GetData()
        {
            int n = m_write - m_read;
            byte[] copy = new byte[n];
            if (n > 0) System.Buffer.BlockCopy(m_data, m_read, copy, 0, n);
            return copy;
        }

        /// <summary>
        /// Copies the first <paramref name="length"/> unread bytes to unmanaged memory without
        /// consuming them. False when length is negative or larger than the unread count, or
        /// destination is Zero.
        /// </summary>
        public bool GetData(IntPtr destination, int length)
        {
            if (destination == IntPtr.Zero || length < 0 || length > m_write - m_read) return false;
            if (length > 0) Marshal.Copy(m_data, m_read, destination, length);
            return true;
        }

        /// <summary>Releases the storage. Idempotent; never throws.</summary>
        public void Dispose()
        {
            if (m_disposed) return;
            m_disposed = true;
            m_data = Array.Empty<byte>();
            m_read = 0;
            m_write = 0;
        }

        // ------------------------------------------------------------------ writes

        private bool Reserve(int count)
        {
            if (m_disposed || count < 0) return false;
            if (count <= m_data.Length - m_write) return true;

            int unread = m_write - m_read;
            long needed = (long)unread + count;
            if (needed > Array.MaxLength) return false;

            if (needed <= m_data.Length && m_read > 0) {
                // Enough room once the consumed prefix is dropped.
                System.Buffer.BlockCopy(m_data, m_read, m_data, 0, unread);
            } else {
                long newCap = Math.Max((long)m_data.Length * 2, 16);
                if (newCap < needed) newCap = needed;
                if (newCap > Array.MaxLength) newCap = Array.MaxLength;
                byte[] grown = new byte[newCap];
                if (unread > 0) System.Buffer.BlockCopy(m_data, m_read, grown, 0, unread);
                m_data = grown;
            }
            m_read = 0;
            m_write = unread;
            return true;
        }

        public bool WriteUInt8(byte value)
        {
            if (!Reserve(1)) return false;
            m_data[m_write++] = value;
            return true;
        }

        public bool WriteInt8(sbyte value)
        {
            return WriteUInt8((byte)value);
        }

        public bool WriteUInt16(ushort value)
        {
            if (!Reserve(2)) return false;
            BinaryPrimitives.WriteUInt16LittleEndian(m_data.AsSpan(m_write, 2), value);
            m_write += 2;
            return true;
        }

        public bool WriteInt16(short value)
        {
            return WriteUInt16((ushort)value);
        }

        public bool WriteUInt32(uint value)
        {
            if (!Reserve(4)) return false;
            BinaryPrimitives.WriteUInt32LittleEndian(m_data.AsSpan(m_write, 4), value);
            m_write += 4;
            return true;
        }

        public bool WriteInt32(int value)
        {
            return WriteUInt32((uint)value);
        }

        public bool WriteUInt64(ulong value)
        {
            if (!Reserve(8)) return false;
            BinaryPrimitives.WriteUInt64LittleEndian(m_data.AsSpan(m_write, 8), value);
            m_write += 8;
            return true;
        }

        /// <summary>Appends the whole array. Null → false; empty → true.</summary>
        public bool Write(byte[] data)
        {
            if (data == null) return false;
            return Write(data, (uint)data.Length);
        }

        /// <summary>Appends data[0..length). Null or length &gt; data.Length → false; 0 → true.</summary>
        public bool Write(byte[] data, uint length)
        {
            if (data == null || length > (uint)data.Length) return false;
            if (length == 0) return !m_disposed;
            if (!Reserve((int)length)) return false;
            System.Buffer.BlockCopy(data, 0, m_data, m_write, (int)length);
            m_write += (int)length;
            return true;
        }

        // ------------------------------------------------------------------ reads

        private bool Has(int count)
        {
            return m_write - m_read >= count;
        }

        public byte ReadUInt8()
        {
            if (!Has(1)) return 0;
            return m_data[m_read++];
        }

        public ushort ReadUInt16()
        {
            if (!Has(2)) return 0;
            ushort v = BinaryPrimitives.ReadUInt16LittleEndian(m_data.AsSpan(m_read, 2));
            m_read += 2;
            return v;
        }

        public short ReadInt16()
        {
            return (short)ReadUInt16();
        }

        public uint ReadUInt32()
        {
            if (!Has(4)) return 0;
            uint v = BinaryPrimitives.ReadUInt32LittleEndian(m_data.AsSpan(m_read, 4));
            m_read += 4;
            return v;
        }

        public int ReadInt32()
        {
            return (int)ReadUInt32();
        }

        public ulong ReadUInt64()
        {
            if (!Has(8)) return 0;
            ulong v = BinaryPrimitives.ReadUInt64LittleEndian(m_data.AsSpan(m_read, 8));
            m_read += 8;
            return v;
        }

        /// <summary>
        /// Consumes <paramref name="length"/> bytes into data[0..length). False (nothing consumed)
        /// when fewer bytes are unread. A null or too-small array is replaced by a new one.
        /// </summary>
        public bool Read(ref byte[] data, uint length)
        {
            if (length > GetDataLen()) return false;
            if (data == null || (uint)data.Length < length) data = new byte[length];
            if (length > 0) {
                System.Buffer.BlockCopy(m_data, m_read, data, 0, (int)length);
                m_read += (int)length;
            }
            return true;
        }

        // ------------------------------------------------------------------ array readers
        //
        // Each returns up to `count` elements read one after another (little-endian). An element
        // whose bytes are missing is 0 and consumes nothing. Absurd counts are clamped: the result
        // has min(count, unread / size + 1) elements, so a bogus count never forces a huge
        // allocation. None of them throws.

        private T[] ReadArray<T>(uint count, int size, Func<Buffer, T> read)
        {
            var a = new T[(int)Math.Min((long)count, (long)GetDataLen() / size + 1)];
            for (int i = 0; i < a.Length; ++i) a[i] = read(this);
            return a;
        }

        public bool[] ReadBoolArray(uint count) { return ReadArray(count, 1, b => b.ReadUInt8() != 0); }
        public sbyte[] ReadInt8Array(uint count) { return ReadArray(count, 1, b => (sbyte)b.ReadUInt8()); }
        public byte[] ReadUInt8Array(uint count) { return ReadArray(count, 1, b => b.ReadUInt8()); }
        public short[] ReadInt16Array(uint count) { return ReadArray(count, 2, b => b.ReadInt16()); }
        public ushort[] ReadUInt16Array(uint count) { return ReadArray(count, 2, b => b.ReadUInt16()); }
        public int[] ReadInt32Array(uint count) { return ReadArray(count, 4, b => b.ReadInt32()); }
        public uint[] ReadUInt32Array(uint count) { return ReadArray(count, 4, b => b.ReadUInt32()); }
        public long[] ReadInt64Array(uint count) { return ReadArray(count, 8, b => (long)b.ReadUInt64()); }
        public ulong[] ReadUInt64Array(uint count) { return ReadArray(count, 8, b => b.ReadUInt64()); }
    }
}
