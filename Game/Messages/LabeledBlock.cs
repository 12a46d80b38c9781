/*
 * Holds three byte fields around a header string, plus up to MaxEntries StringAndBlock entries,
 * and moves them through a Protocol2.Buffer. As in the other counted records, the entry array is
 * allocated full size with empty elements, and EntryCount marks the live prefix that Write sends
 * and Read fills. Here, however, an oversize count in Write or Read throws
 * ArgumentOutOfRangeException instead of returning false, so callers must handle both outcomes.
 */
using App.Session;

namespace Messages
{
    /// <summary>
    /// Record of the custom authentication flags around the auth server address (Header), then up
    /// to 15 entries; it carries its opcode as the field OpcodeId rather than a GetOpcode method.
    /// </summary>
    internal class LabeledBlock
    {
        private const ushort MaxEntries = 15;

        public byte CustomAuth;
        public byte AppointClient;
        public WireString Header;
        public byte IgnoreError;
        public StringAndBlock[] Entries;
        public ushort EntryCount;
        /// <summary>
        /// Set by its initializer, which runs ahead of each constructor body, so every constructor
        /// leaves this at 2004.
        /// </summary>
        public ushort OpcodeId = 2004;

        public LabeledBlock()
        {
            CustomAuth = 0;
            AppointClient = 0;
            Header = new WireString();
            IgnoreError = 0;
            Entries = new StringAndBlock[MaxEntries];
            for (ushort index = 0; index < MaxEntries; index++)
            {
                Entries[index] = new StringAndBlock();
            }
            EntryCount = 0;
        }

        public LabeledBlock(ref byte customAuth, ref byte appointClient, ref WireString header, ref byte ignoreError,
            ref StringAndBlock[] entries, ref ushort entryCount)
        {
            if (entryCount > MaxEntries)
            {
                throw new System.ArgumentOutOfRangeException(Private.PrivateClass.p());
            }
            CustomAuth = customAuth;
            AppointClient = appointClient;
            // The header is rebuilt from the source's Value, not through the WireString copy
            // constructor that the entries use.
            Header = new WireString(header.Value);
            IgnoreError = ignoreError;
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
            CustomAuth = other.CustomAuth;
            AppointClient = other.AppointClient;
            Header = new WireString(other.Header.Value);
            IgnoreError = other.IgnoreError;
            EntryCount = other.EntryCount;
            Entries = new StringAndBlock[MaxEntries];
            for (ushort index = 0; index < MaxEntries; index++)
            {
                Entries[index] = (index < EntryCount) ? new StringAndBlock(ref other.Entries[index]) : new StringAndBlock();
            }
        }

        public bool Write(ref Protocol2.Buffer buffer)
        {
            // This throws before any output rather than returning false, so callers must catch the
            // exception as well as test the result.
            if (EntryCount > MaxEntries)
            {
                throw new System.ArgumentOutOfRangeException(Private.PrivateClass.q());
            }
            if (!buffer.WriteUInt8(CustomAuth)
                || !buffer.WriteUInt8(AppointClient)
                || !Header.Write(ref buffer)
                || !buffer.WriteUInt8(IgnoreError)
                || !buffer.WriteUInt16(EntryCount))
            {
                return false;
            }
            // Entries past EntryCount are never written, whatever they hold.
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
        /// CustomAuth and AppointClient are overwritten before the header read can fail.
        /// </summary>
        public bool Read(ref Protocol2.Buffer buffer)
        {
            CustomAuth = buffer.ReadUInt8();
            AppointClient = buffer.ReadUInt8();
            if (!Header.Read(ref buffer))
            {
                return false;
            }
            IgnoreError = buffer.ReadUInt8();
            // EntryCount is stored before the check, so after the throw it still holds the
            // oversize value, and a later Write throws as well.
            EntryCount = buffer.ReadUInt16();
            if (EntryCount > MaxEntries)
            {
                throw new System.ArgumentOutOfRangeException(Private.PrivateClass.R());
            }
            // Decodes into the preallocated elements; the first entry that fails stops the loop,
            // and later entries keep their previous contents.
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
