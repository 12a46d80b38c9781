using System;
using App.Session;

namespace Messages {
	/// <summary>
	/// Message 2033. One room block followed by a removed flag byte.
	/// </summary>
	class TaggedEntry {

    /*********************************
	*      Packet 2033 DATA      *
	*********************************/

    public SimpleRecordBlock Room;
    public byte Removed;

        public TaggedEntry() {
            Room=new SimpleRecordBlock(); Removed = 0;
        }

        public TaggedEntry(ref SimpleRecordBlock p_Room, ref byte p_Removed) {
			// The block is copied, so the source's block is not shared.
			Room = new SimpleRecordBlock(ref p_Room); Removed = p_Removed;
		}

		public TaggedEntry(ref TaggedEntry p_packet) {
			Room = new SimpleRecordBlock(ref p_packet.Room); Removed = p_packet.Removed;
		}

    public UInt16 MessageId() { return 2033; }

    public bool Write(ref Protocol2.Buffer p_buffer) {
		if (!Room.Write(ref p_buffer)) { return false; }
		if (!p_buffer.WriteUInt8(Removed)) { return false; }
		return true;
	}

    public bool Read(ref Protocol2.Buffer p_buffer) {
		// If the block fails to read, Removed keeps its old value.
		if (!Room.Read(ref p_buffer)) { return false; }
		Removed = p_buffer.ReadUInt8();
		return true;
    }
	}
}
