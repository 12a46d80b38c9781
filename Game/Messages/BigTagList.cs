/*
 * Message 2034 holds up to 255 WireString tags, and TagCount marks how many are in use. Every
 * constructor builds a 255-slot array of non-null tags, so Read fills existing objects. On the
 * wire TagCount comes first as a UInt16, then exactly that many tags, and the first failing step
 * ends either method.
 */
using System;
using App.Session;

namespace Messages {
	class BigTagList {

    /*********************************
	*      Packet 2034 DATA      *
	*********************************/

    public WireString[] Tags;
    public UInt16 TagCount;

        public BigTagList() {
            Tags=new WireString[255]; for (UInt16 i=0; i<255; ++i) {Tags[i]=new WireString();} TagCount = 0;
        }

        public BigTagList(ref WireString[] p_Tags, ref UInt16 p_TagCount) {
			// The cap is checked first. Entries past TagCount are filled empty in the copy.
			if (p_TagCount > 255) { throw new System.ArgumentOutOfRangeException(Private.PrivateClass.t()); }
			TagCount = p_TagCount; Tags=new WireString[255]; for (UInt16 i=0; i < 255; ++i) {Tags[i] = (i < TagCount) ? new WireString(ref p_Tags[i]) : new WireString();}
		}

		/// <summary>
		/// Every tag is rebuilt as a new WireString, so the copy holds no tag object of p_packet.
		/// </summary>
		public BigTagList(ref BigTagList p_packet) {
			if (p_packet.TagCount > 255) { throw new System.ArgumentOutOfRangeException(Private.PrivateClass.U()); }
			TagCount = p_packet.TagCount; Tags=new WireString[255]; for (UInt16 i=0; i < 255; ++i) {Tags[i] = (i < TagCount) ? new WireString(ref p_packet.Tags[i]) : new WireString();}
		}

    public UInt16 MessageId() { return 2034; }

    public bool Write(ref Protocol2.Buffer p_buffer) {
		if (TagCount > 255) { return false; }
		if (!p_buffer.WriteUInt16(TagCount)) { return false; }
		for (UInt16 i=0; i < TagCount; ++i) { if (!Tags[i].Write(ref p_buffer)) { return false; } }
		return true;
	}

    public bool Read(ref Protocol2.Buffer p_buffer) {
		// Tags past the decoded count keep whatever an earlier Read or constructor left there.
		TagCount = p_buffer.ReadUInt16();
		if (TagCount > 255) { return false; }
		for (UInt16 i=0; i < TagCount; ++i) { if (!Tags[i].Read(ref p_buffer)) { return false; } }
		return true;
    }
	}
}
