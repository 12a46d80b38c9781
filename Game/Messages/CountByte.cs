/*
 * Message 2027 carries a single byte, Count, as one UInt8. Constructors set it to zero, to a given
 * value or to another instance's value. Write passes on the buffer's result, and Read always
 * returns true.
 */
using System;

namespace Messages {
	class CountByte {

    /*********************************
	*      Packet 2027 DATA      *
	*********************************/

    public byte Count;

        public CountByte() {
            Count = 0;
        }

        public CountByte(ref byte p_Count) {
			Count = p_Count;
		}

		public CountByte(ref CountByte p_packet) {
			Count = p_packet.Count;
		}

    public UInt16 MessageId() { return 2027; }

    public bool Write(ref Protocol2.Buffer p_buffer) {
		if (!p_buffer.WriteUInt8(Count)) { return false; }
		return true;
	}

    public bool Read(ref Protocol2.Buffer p_buffer) {
		Count = p_buffer.ReadUInt8();
		return true;
    }
	}
}
