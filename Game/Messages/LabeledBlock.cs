using App.Session;

namespace Messages
{
    /// <summary>
    /// Record of three flag bytes around a header, then up to 15 entries; it carries its opcode as
    /// the field OpcodeId rather than a GetOpcode method.
    /// </summary>
    internal class LabeledBlock
    {
        private const ushort MaxEntries = 15;

        public byte Flag1;
        public byte Flag2;
        public WireString Header;
        public byte Flag3;
        public StringAndBlock[] Entries;
        public ushort EntryCount;
        public ushort OpcodeId = 2004;

        public LabeledBlock()
        {
            Flag1 = 0;
            Flag2 = 0;
            Header = new WireString();
            Flag3 = 0;
            Entries = new StringAndBlock[MaxEntries];
            for (ushort index = 0; index < MaxEntries; index++)
            {
                Entries[index] = new StringAndBlock();
            }
            EntryCount = 0;
        }

        public LabeledBlock(ref byte flag1, ref byte flag2, ref WireString header, ref byte flag3,
            ref StringAndBlock[] entries, ref ushort entryCount)
        {
            if (entryCount > MaxEntries)
            {
                throw new System.ArgumentOutOfRangeException(Private.PrivateClass.p());
            }
            Flag1 = flag1;
            Flag2 = flag2;
            // The header is rebuilt from its Value rather than through the WireString copy
            // constructor.
            Header = new WireString(header.Value);
            Flag3 = flag3;
            EntryCount = entryCount;
            Entries = new StringAndBlock[MaxEntries];
            for (ushort index = 0; index < MaxEntries; index++)
            {
                // Entries are copied, not shared with the source array, so reading into one block
                // leaves the other as it was.
                Entries[index] = (index < EntryCount) ? new StringAndBlock(ref entries[index]) : new StringAndBlock();
            }
        }

        public LabeledBlock(ref LabeledBlock other)
        {
            if (other.EntryCount > MaxEntries)
            {
                throw new System.ArgumentOutOfRangeException(Private.PrivateClass.Q());
            }
            Flag1 = other.Flag1;
            Flag2 = other.Flag2;
            Header = new WireString(other.Header.Value);
            Flag3 = other.Flag3;
            EntryCount = other.EntryCount;
            Entries = new StringAndBlock[MaxEntries];
            for (ushort index = 0; index < MaxEntries; index++)
            {
                Entries[index] = (index < EntryCount) ? new StringAndBlock(ref other.Entries[index]) : new StringAndBlock();
            }
        }

        /// <summary>
        /// Unlike most records here, an oversize count throws rather than returning false.
        /// </summary>
        public bool Write(ref Protocol2.Buffer buffer)
        {
            if (EntryCount > MaxEntries)
            {
                throw new System.ArgumentOutOfRangeException(Private.PrivateClass.q());
            }
            // Wire order: two flags, header, third flag, UInt16 count, entries; Read must follow
            // the same order.
            if (!buffer.WriteUInt8(Flag1)
                || !buffer.WriteUInt8(Flag2)
                || !Header.Write(ref buffer)
                || !buffer.WriteUInt8(Flag3)
                || !buffer.WriteUInt16(EntryCount))
            {
                return false;
            }
            for (ushort index = 0; index < EntryCount; index++)
            {
                if (!Entries[index].Write(ref buffer))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Flag1 and Flag2 are overwritten before the header read can fail.
        /// </summary>
        public bool Read(ref Protocol2.Buffer buffer)
        {
            Flag1 = buffer.ReadUInt8();
            Flag2 = buffer.ReadUInt8();
            if (!Header.Read(ref buffer))
            {
                return false;
            }
            Flag3 = buffer.ReadUInt8();
            EntryCount = buffer.ReadUInt16();
            // An oversize count from the buffer throws instead of returning false, so callers must
            // handle an exception on malformed input.
            if (EntryCount > MaxEntries)
            {
                throw new System.ArgumentOutOfRangeException(Private.PrivateClass.R());
            }
            for (ushort index = 0; index < EntryCount; index++)
            {
                if (!Entries[index].Read(ref buffer))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
