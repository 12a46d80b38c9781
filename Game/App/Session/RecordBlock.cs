/*
 * Holds one record and moves it through a Protocol2.Buffer: a header string, three byte fields, an
 * Int32 id and three fixed-capacity arrays. Every constructor allocates each array at full
 * capacity and fills it with empty elements, so Read can decode in place into the first count
 * entries without allocating. The counts, not the array lengths, mark how many entries are live.
 * The constructors, Write and Read each check the counts against the capacity constants before
 * indexing the arrays. Write and Read must walk the fields in the same order or the two sides
 * disagree on the layout.
 */
namespace App.Session
{
    /// <summary>
    /// Wire record of a header, the max players, visible and open bytes, the host id and three
    /// bounded lists, each list sent as a UInt16 count followed by that many elements.
    /// </summary>
    internal class RecordBlock
    {
        /// <summary>
        /// Each constant is the array capacity and also the largest count Write sends or Read
        /// accepts; for example, a wire slot count of 256 is rejected.
        /// </summary>
        private const ushort MaxSlots = 255;
        private const ushort MaxGroups = 15;
        private const ushort MaxTags = 15;

        public WireString Header;
        public byte MaxPlayers;
        public byte IsVisible;
        public byte IsOpen;
        public int HostId;
        /// <summary>
        /// Every constructor allocates this MaxSlots long, and only the first SlotCount entries are
        /// written or read.
        /// </summary>
        public IntWithString[] Slots;
        public ushort SlotCount;
        public StringAndBlock[] Groups;
        public ushort GroupCount;
        public WireString[] Tags;
        public ushort TagCount;

        public RecordBlock()
        {
            Header = new WireString();
            MaxPlayers = 0;
            IsVisible = 0;
            IsOpen = 0;
            HostId = 0;
            // Each element is created empty so that Read can call Read on it in place; a null
            // element would throw when Read reached it.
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
            Tags = new WireString[MaxTags];
            for (ushort index = 0; index < MaxTags; index++)
            {
                Tags[index] = new WireString();
            }
            TagCount = 0;
        }

        public RecordBlock(ref WireString header, ref byte maxPlayers, ref byte isVisible, ref byte isOpen, ref int hostId,
            ref IntWithString[] slots, ref ushort slotCount, ref StringAndBlock[] groups, ref ushort groupCount,
            ref WireString[] tags, ref ushort tagCount)
        {
            // Counts are validated before anything is copied, so the arrays passed in need only as
            // many entries as their counts, since elements past the count are never touched.
            if (slotCount > MaxSlots)
            {
                throw new System.ArgumentOutOfRangeException(Private.PrivateClass.o());
            }
            if (groupCount > MaxGroups)
            {
                throw new System.ArgumentOutOfRangeException(Private.PrivateClass.m());
            }
            if (tagCount > MaxTags)
            {
                throw new System.ArgumentOutOfRangeException(Private.PrivateClass.N());
            }
            Header = new WireString(ref header);
            MaxPlayers = maxPlayers;
            IsVisible = isVisible;
            IsOpen = isOpen;
            HostId = hostId;
            SlotCount = slotCount;
            // Entries past each count are filled empty, as in the default constructor, so a later
            // Read into this instance with a larger count has entries to decode into.
            Slots = new IntWithString[MaxSlots];
            for (ushort index = 0; index < MaxSlots; index++)
            {
                // Deep copy: each live entry goes through its own copy constructor, so the new
                // record shares no element with the caller's array.
                Slots[index] = (index < SlotCount) ? new IntWithString(ref slots[index]) : new IntWithString();
            }
            GroupCount = groupCount;
            Groups = new StringAndBlock[MaxGroups];
            for (ushort index = 0; index < MaxGroups; index++)
            {
                Groups[index] = (index < GroupCount) ? new StringAndBlock(ref groups[index]) : new StringAndBlock();
            }
            TagCount = tagCount;
            Tags = new WireString[MaxTags];
            for (ushort index = 0; index < MaxTags; index++)
            {
                Tags[index] = (index < TagCount) ? new WireString(ref tags[index]) : new WireString();
            }
        }

        public RecordBlock(ref RecordBlock other)
        {
            // The source counts are public fields and can exceed capacity, for instance after a
            // rejected Read, so they are rechecked before the copy loops index the arrays.
            if (other.SlotCount > MaxSlots)
            {
                throw new System.ArgumentOutOfRangeException(Private.PrivateClass.P());
            }
            if (other.GroupCount > MaxGroups)
            {
                throw new System.ArgumentOutOfRangeException(Private.PrivateClass.n());
            }
            if (other.TagCount > MaxTags)
            {
                throw new System.ArgumentOutOfRangeException(Private.PrivateClass.O());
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
            TagCount = other.TagCount;
            Tags = new WireString[MaxTags];
            for (ushort index = 0; index < MaxTags; index++)
            {
                Tags[index] = (index < TagCount) ? new WireString(ref other.Tags[index]) : new WireString();
            }
        }

        public bool Write(ref Protocol2.Buffer buffer)
        {
            // Checked before any output, so an oversize count writes nothing instead of indexing
            // past an array in the loops below.
            if (SlotCount > MaxSlots || GroupCount > MaxGroups || TagCount > MaxTags)
            {
                return false;
            }
            // Field order here defines the wire layout and must match Read exactly: header, max
            // players, visible, open, Int32 host id, then each count with its elements.
            if (!Header.Write(ref buffer)
                || !buffer.WriteUInt8(MaxPlayers)
                || !buffer.WriteUInt8(IsVisible)
                || !buffer.WriteUInt8(IsOpen)
                || !buffer.WriteInt32(HostId)
                || !buffer.WriteUInt16(SlotCount))
            {
                return false;
            }
            // Stops at the first element that fails and returns false; the later counts and lists
            // are then not written.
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
            if (!buffer.WriteUInt16(TagCount))
            {
                return false;
            }
            for (ushort index = 0; index < TagCount; index++)
            {
                if (!Tags[index].Write(ref buffer))
                {
                    return false;
                }
            }
            return true;
        }

        public bool Read(ref Protocol2.Buffer buffer)
        {
            if (!Header.Read(ref buffer))
            {
                return false;
            }
            MaxPlayers = buffer.ReadUInt8();
            IsVisible = buffer.ReadUInt8();
            IsOpen = buffer.ReadUInt8();
            HostId = buffer.ReadInt32();
            // The count is stored before it is checked. For a wire value of 300, Read returns
            // false with SlotCount left at 300, and until a later Read stores a valid count, Write
            // returns false and the copy constructor throws.
            SlotCount = buffer.ReadUInt16();
            if (SlotCount > MaxSlots)
            {
                return false;
            }
            // Decodes into the preallocated elements. Entries past the new count keep what an
            // earlier Read or constructor left there, and Write ignores them.
            for (ushort index = 0; index < SlotCount; index++)
            {
                if (!Slots[index].Read(ref buffer))
                {
                    return false;
                }
            }
            // Each list is read only after the previous one completes, so a failure among the
            // slots leaves GroupCount, TagCount and their entries as they were.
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
            TagCount = buffer.ReadUInt16();
            if (TagCount > MaxTags)
            {
                return false;
            }
            for (ushort index = 0; index < TagCount; index++)
            {
                if (!Tags[index].Read(ref buffer))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
