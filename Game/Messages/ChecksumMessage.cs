/*
 * Builds and parses one message under the opcode GetOpcode reports. It holds an Int32, a header
 * string, a UInt32 and a counted array of up to MaxItems items. Every constructor allocates the
 * items array at full capacity with empty elements, so Read decodes into the first ItemCount
 * entries in place. Write and Read walk the same field order. Both refuse a count above MaxItems:
 * Write returns false before any output, and Read returns false after storing the count.
 */
using App.Session;

namespace Messages
{
    /// <summary>
    /// Opcode 2007: Int32 number, header, UInt32 timestamp, then up to 255 items behind a UInt16
    /// count.
    /// </summary>
    internal class ChecksumMessage
    {
        private const ushort MaxItems = 255;

        public int Number;
        public WireString Header;
        public uint Timestamp;
        /// <summary>
        /// Allocated MaxItems long by each constructor; ItemCount says how many leading entries are
        /// live.
        /// </summary>
        public StringWithHeaderInts[] Items;
        public ushort ItemCount;

        public ChecksumMessage()
        {
            Number = 0;
            Header = new WireString();
            Timestamp = 0u;
            Items = new StringWithHeaderInts[MaxItems];
            for (ushort index = 0; index < MaxItems; index++)
            {
                Items[index] = new StringWithHeaderInts();
            }
            ItemCount = 0;
        }

        public ChecksumMessage(ref int number, ref WireString header, ref uint timestamp, ref ulong reserved,
            ref StringWithHeaderInts[] items, ref ushort itemCount)
        {
            // Validated before copying, so the caller's array needs only itemCount entries;
            // entries past the count are created empty.
            if (itemCount > MaxItems)
            {
                throw new System.ArgumentOutOfRangeException(Private.PrivateClass.r());
            }
            Number = number;
            Header = new WireString(ref header);
            Timestamp = timestamp;
            ItemCount = itemCount;
            // Items past ItemCount are filled empty, as in the default constructor.
            Items = new StringWithHeaderInts[MaxItems];
            for (ushort index = 0; index < MaxItems; index++)
            {
                Items[index] = (index < ItemCount) ? new StringWithHeaderInts(ref items[index]) : new StringWithHeaderInts();
            }
        }

        public ChecksumMessage(ref ChecksumMessage other)
        {
            // ItemCount is a public field and may exceed capacity, so the copy checks it again
            // rather than indexing past the array.
            if (other.ItemCount > MaxItems)
            {
                throw new System.ArgumentOutOfRangeException(Private.PrivateClass.S());
            }
            Number = other.Number;
            Header = new WireString(ref other.Header);
            Timestamp = other.Timestamp;
            ItemCount = other.ItemCount;
            Items = new StringWithHeaderInts[MaxItems];
            for (ushort index = 0; index < MaxItems; index++)
            {
                Items[index] = (index < ItemCount) ? new StringWithHeaderInts(ref other.Items[index]) : new StringWithHeaderInts();
            }
        }

        public ushort GetOpcode()
        {
            return 2007;
        }

        public bool Write(ref Protocol2.Buffer buffer)
        {
            if (ItemCount > MaxItems)
            {
                return false;
            }
            // Wire order: number, header, timestamp, count, items; Read must follow it.
            if (!buffer.WriteInt32(Number)
                || !Header.Write(ref buffer)
                || !buffer.WriteUInt32(Timestamp)
                || !buffer.WriteUInt16(ItemCount))
            {
                return false;
            }
            // The first item that fails stops the loop, and the result is false.
            for (ushort index = 0; index < ItemCount; index++)
            {
                if (!Items[index].Write(ref buffer))
                {
                    return false;
                }
            }
            return true;
        }

        public bool Read(ref Protocol2.Buffer buffer)
        {
            Number = buffer.ReadInt32();
            if (!Header.Read(ref buffer))
            {
                return false;
            }
            Timestamp = buffer.ReadUInt32();
            // Stored before the check: a count of 256 returns false but stays in ItemCount, so
            // Write fails until a later Read succeeds.
            ItemCount = buffer.ReadUInt16();
            if (ItemCount > MaxItems)
            {
                return false;
            }
            for (ushort index = 0; index < ItemCount; index++)
            {
                if (!Items[index].Read(ref buffer))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
