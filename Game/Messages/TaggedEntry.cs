using System;
using App.Session;

namespace Messages {
	/// <summary>
	/// Message 2033. One record block followed by a weight byte.
	/// </summary>
	class TaggedEntry {

    /*********************************
	*      Packet 2033 DATA      *
	*********************************/

    public SimpleRecordBlock Tag;
    public byte Weight;

        public TaggedEntry() {
            Tag=new SimpleRecordBlock(); Weight = 0;
        }

        public TaggedEntry(ref SimpleRecordBlock p_Tag, ref byte p_Weight) {
			// The block is copied, so the source's block is not shared.
			Tag = new SimpleRecordBlock(ref p_Tag); Weight = p_Weight;
		}

		public TaggedEntry(ref TaggedEntry p_packet) {
			Tag = new SimpleRecordBlock(ref p_packet.Tag); Weight = p_packet.Weight;
		}

    public UInt16 MessageId() { return 2033; }

    public bool Write(ref Protocol2.Buffer p_buffer) {
		if (!Tag.Write(ref p_buffer)) { return false; }
		if (!p_buffer.WriteUInt8(Weight)) { return false; }
		return true;
	}

    public bool Read(ref Protocol2.Buffer p_buffer) {
		// If the block fails to read, Weight keeps its old value.
		if (!Tag.Read(ref p_buffer)) { return false; }
		Weight = p_buffer.ReadUInt8();
		return true;
    }
	}
}
