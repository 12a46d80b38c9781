/*
 * Message 2026 holds one byte, Flag, sent as a single UInt8. Constructors zero, set or copy it,
 * Write passes on the buffer's result, and Read always returns true.
 */
using System;

namespace Messages {
	class FlagByte {

    /*********************************
	*      Packet 2026 DATA      *
	*********************************/

    public byte Flag;

        public FlagByte() {
            Flag = 0;
        }

        public FlagByte(ref byte p_Flag) {
			Flag = p_Flag;
		}

		public FlagByte(ref FlagByte p_packet) {
			Flag = p_packet.Flag;
		}

    public UInt16 MessageId() { return 2026; }

    public bool Write(ref Protocol2.Buffer p_buffer) {
		if (!p_buffer.WriteUInt8(Flag)) { return false; }
		return true;
	}

    public bool Read(ref Protocol2.Buffer p_buffer) {
		Flag = p_buffer.ReadUInt8();
		return true;
    }
	}
}
