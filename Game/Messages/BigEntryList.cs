/*
 * Message 2035 holds up to 255 ByteWithString entries, and EntryCount says how many are in use.
 * Every constructor allocates 255 non-null entries and deep-copies only the first EntryCount, so
 * Read can decode in place. Write and Read both put EntryCount first as a UInt16, followed by
 * exactly that many entries.
 */
using System;
using App.Session;

namespace Messages {
	class BigEntryList {

    /*********************************
	*      Packet 2035 DATA      *
	*********************************/

    public ByteWithString[] Entries;
    public UInt16 EntryCount;

        public BigEntryList() {
            Entries=new ByteWithString[255]; for (UInt16 i=0; i<255; ++i) {Entries[i]=new ByteWithString();} EntryCount = 0;
        }

        public BigEntryList(ref ByteWithString[] p_Entries, ref UInt16 p_EntryCount) {
			// A count over 255 throws before any field is assigned.
			if (p_EntryCount > 255) { throw new System.ArgumentOutOfRangeException(Private.PrivateClass.u()); }
			EntryCount = p_EntryCount; Entries=new ByteWithString[255]; for (UInt16 i=0; i < 255; ++i) {Entries[i] = (i < EntryCount) ? new ByteWithString(ref p_Entries[i]) : new ByteWithString();}
		}

		public BigEntryList(ref BigEntryList p_packet) {
			if (p_packet.EntryCount > 255) { throw new System.ArgumentOutOfRangeException(Private.PrivateClass.U()); }
			EntryCount = p_packet.EntryCount; Entries=new ByteWithString[255]; for (UInt16 i=0; i < 255; ++i) {Entries[i] = (i < EntryCount) ? new ByteWithString(ref p_packet.Entries[i]) : new ByteWithString();}
		}

    public UInt16 MessageId() { return 2035; }

    public bool Write(ref Protocol2.Buffer p_buffer) {
		if (EntryCount > 255) { return false; }
		if (!p_buffer.WriteUInt16(EntryCount)) { return false; }
		for (UInt16 i=0; i < EntryCount; ++i) { if (!Entries[i].Write(ref p_buffer)) { return false; } }
		return true;
	}

    public bool Read(ref Protocol2.Buffer p_buffer) {
		// A count of 2 reads Entries[0] and Entries[1] and leaves the rest as they were. A count
		// over 255 returns false, but it has already been stored.
		EntryCount = p_buffer.ReadUInt16();
		if (EntryCount > 255) { return false; }
		for (UInt16 i=0; i < EntryCount; ++i) { if (!Entries[i].Read(ref p_buffer)) { return false; } }
		return true;
    }
	}
}
