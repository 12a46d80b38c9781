/*
 * Encodes and decodes a bounded session record on a Protocol2.Buffer: a header string, three
 * bytes, an Int32 host id, then slots and groups each behind a UInt16 count. The constructors
 * preallocate every array entry, so Read decodes into existing element objects and only moves the
 * counts. Write and Read walk the fields in the same order, and ItemListMessage holds up to 255 of
 * these blocks.
 */
namespace App.Session
{
    /// <summary>
    /// Same layout as RecordBlock without the trailing tag list.
    /// </summary>
    internal class SimpleRecordBlock
    {
        /// <summary>
        /// Counts equal to these limits are valid because every check uses greater-than; a wire
        /// count can reach 65535, so the checks are what keep indexing inside the arrays.
        /// </summary>
        private const ushort MaxSlots = 255;
        private const ushort MaxGroups = 15;

        public WireString Header;
        public byte MaxPlayers;
        public byte IsVisible;
        public byte IsOpen;
        public int HostId;
        /// <summary>
        /// Only the first SlotCount entries are live; later entries are placeholders and may hold
        /// stale data from earlier reads.
        /// </summary>
        public IntWithString[] Slots;
        public ushort SlotCount;
        public StringAndBlock[] Groups;
        public ushort GroupCount;

        /// <summary>
        /// Fills all 255 slots and 15 groups so Read can decode in place.
        /// </summary>
        public SimpleRecordBlock()
        {
            Header = new WireString();
            MaxPlayers = 0;
            IsVisible = 0;
            IsOpen = 0;
            HostId = 0;
            Slots = new IntWithString[MaxSlots];
            for (ushort index = 0; index < MaxSlots; index++)
            {
                Slots[index] = new IntWithString();
            }
            SlotCount = 0;
            Groups = new StringAndBlock[MaxGroups];
            for (ushort index = 0; index < MaxGroups; index++)
            {
                Groups[index] = new StringAndBlock();
            }
            GroupCount = 0;
        }

        /// <summary>
        /// Throws on oversize counts before copying anything.
        /// </summary>
        public SimpleRecordBlock(ref WireString header, ref byte maxPlayers, ref byte isVisible, ref byte isOpen, ref int hostId,
            ref IntWithString[] slots, ref ushort slotCount, ref StringAndBlock[] groups, ref ushort groupCount)
        {
            // Both counts are checked before any field is assigned: a slotCount of 255 passes, 256
            // throws.
            if (slotCount > MaxSlots)
            {
                throw new System.ArgumentOutOfRangeException(Private.PrivateClass.o());
            }
            if (groupCount > MaxGroups)
            {
                throw new System.ArgumentOutOfRangeException(Private.PrivateClass.m());
            }
            Header = new WireString(ref header);
            MaxPlayers = maxPlayers;
            IsVisible = isVisible;
            IsOpen = isOpen;
            HostId = hostId;
            SlotCount = slotCount;
            // Slots beyond SlotCount are filled empty in this and the copy constructor.
            Slots = new IntWithString[MaxSlots];
            for (ushort index = 0; index < MaxSlots; index++)
            {
                Slots[index] = (index < SlotCount) ? new IntWithString(ref slots[index]) : new IntWithString();
            }
            GroupCount = groupCount;
            Groups = new StringAndBlock[MaxGroups];
            for (ushort index = 0; index < MaxGroups; index++)
            {
                Groups[index] = (index < GroupCount) ? new StringAndBlock(ref groups[index]) : new StringAndBlock();
            }
        }

        /// <summary>
        /// Deep copy of the live prefix of each list.
        /// </summary>
        public SimpleRecordBlock(ref SimpleRecordBlock other)
        {
            // Fields are public, so the source's counts may have been set directly and are checked
            // again here.
            if (other.SlotCount > MaxSlots)
            {
                throw new System.ArgumentOutOfRangeException(Private.PrivateClass.P());
            }
            if (other.GroupCount > MaxGroups)
            {
                throw new System.ArgumentOutOfRangeException(Private.PrivateClass.n());
            }
            Header = new WireString(ref other.Header);
            MaxPlayers = other.MaxPlayers;
            IsVisible = other.IsVisible;
            IsOpen = other.IsOpen;
            HostId = other.HostId;
            SlotCount = other.SlotCount;
            Slots = new IntWithString[MaxSlots];
            for (ushort index = 0; index < MaxSlots; index++)
            {
                Slots[index] = (index < SlotCount) ? new IntWithString(ref other.Slots[index]) : new IntWithString();
            }
            GroupCount = other.GroupCount;
            Groups = new StringAndBlock[MaxGroups];
            for (ushort index = 0; index < MaxGroups; index++)
            {
                Groups[index] = (index < GroupCount) ? new StringAndBlock(ref other.Groups[index]) : new StringAndBlock();
            }
        }

        /// <summary>
        /// Wire order must match Read: header, max players, visible, open, host id, slot count and
        /// slots, group count and groups.
        /// </summary>
        public bool Write(ref Protocol2.Buffer buffer)
        {
            // Returns false before anything reaches the buffer, so an oversize count leaves the
            // buffer as it was.
            if (SlotCount > MaxSlots || GroupCount > MaxGroups)
            {
                return false;
            }
            // The chained conditions short-circuit, so a failure after the header is written
            // leaves a partial record in the buffer.
            if (!Header.Write(ref buffer)
                || !buffer.WriteUInt8(MaxPlayers)
                || !buffer.WriteUInt8(IsVisible)
                || !buffer.WriteUInt8(IsOpen)
                || !buffer.WriteInt32(HostId)
                || !buffer.WriteUInt16(SlotCount))
            {
                return false;
            }
            // Only the live prefix is sent: with SlotCount 3, slots 0 to 2 follow the count and
            // the other 252 entries are skipped.
            for (ushort index = 0; index < SlotCount; index++)
            {
                if (!Slots[index].Write(ref buffer))
                {
                    return false;
                }
            }
            if (!buffer.WriteUInt16(GroupCount))
            {
                return false;
            }
            for (ushort index = 0; index < GroupCount; index++)
            {
                if (!Groups[index].Write(ref buffer))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Counts are bounded before indexing, so oversize counts return false.
        /// </summary>
        public bool Read(ref Protocol2.Buffer buffer)
        {
            if (!Header.Read(ref buffer))
            {
                return false;
            }
            // These fixed-width reads report no status, so only the header and element reads can
            // make Read fail.
            MaxPlayers = buffer.ReadUInt8();
            IsVisible = buffer.ReadUInt8();
            IsOpen = buffer.ReadUInt8();
            HostId = buffer.ReadInt32();
            // SlotCount is stored before it is checked, so reading 300 leaves SlotCount at 300
            // after Read returns false, and a later Write on this instance also returns false.
            SlotCount = buffer.ReadUInt16();
            if (SlotCount > MaxSlots)
            {
                return false;
            }
            for (ushort index = 0; index < SlotCount; index++)
            {
                // Each read overwrites a preallocated entry in place; entries past the new count
                // are not cleared.
                if (!Slots[index].Read(ref buffer))
                {
                    return false;
                }
            }
            // The group count sits after every slot on the wire, so it is read only once all
            // SlotCount slots have been consumed.
            GroupCount = buffer.ReadUInt16();
            if (GroupCount > MaxGroups)
            {
                return false;
            }
            for (ushort index = 0; index < GroupCount; index++)
            {
                if (!Groups[index].Read(ref buffer))
                {
                    return false;
                }
            }
            // Reached only when the header and every slot and group read succeeded; any earlier
            // false leaves the instance partly overwritten.
            return true;
        }
    }
}
