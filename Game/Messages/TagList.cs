/*
 * Message 2031 holds up to 15 WireString tags, and TagCount marks how many are in use. Every
 * constructor creates 15 non-null tags and deep-copies only the first TagCount, so Read decodes in
 * place. On the wire TagCount comes first as a UInt16, then exactly that many tags.
 */
using System;
using App.Session;

namespace Messages {
	class TagList {

    /*********************************
	*      Packet 2031 DATA      *
	*********************************/

    public WireString[] Tags;
    public UInt16 TagCount;

        public TagList() {
            Tags=new WireString[15]; for (UInt16 i=0; i<15; ++i) {Tags[i]=new WireString();} TagCount = 0;
        }

        public TagList(ref WireString[] p_Tags, ref UInt16 p_TagCount) {
			// A count over 15 throws before any field is set. Entries past the count become empty
			// tags.
			if (p_TagCount > 15) { throw new System.ArgumentOutOfRangeException(Private.PrivateClass.N()); }
			TagCount = p_TagCount; Tags=new WireString[15]; for (UInt16 i=0; i < 15; ++i) {Tags[i] = (i < TagCount) ? new WireString(ref p_Tags[i]) : new WireString();}
		}

		public TagList(ref TagList p_packet) {
			if (p_packet.TagCount > 15) { throw new System.ArgumentOutOfRangeException(Private.PrivateClass.O()); }
			TagCount = p_packet.TagCount; Tags=new WireString[15]; for (UInt16 i=0; i < 15; ++i) {Tags[i] = (i < TagCount) ? new WireString(ref p_packet.Tags[i]) : new WireString();}
		}

    public UInt16 MessageId() { return 2031; }

    public bool Write(ref Protocol2.Buffer p_buffer) {
		// Checked before writing, because TagCount is public and can change after construction.
		if (TagCount > 15) { return false; }
		if (!p_buffer.WriteUInt16(TagCount)) { return false; }
		for (UInt16 i=0; i < TagCount; ++i) { if (!Tags[i].Write(ref p_buffer)) { return false; } }
		return true;
	}

    public bool Read(ref Protocol2.Buffer p_buffer) {
		// A rejected count over 15 is already stored when false returns. Tags past the count keep
		// earlier contents.
		TagCount = p_buffer.ReadUInt16();
		if (TagCount > 15) { return false; }
		for (UInt16 i=0; i < TagCount; ++i) { if (!Tags[i].Read(ref p_buffer)) { return false; } }
		return true;
    }
	}
}
