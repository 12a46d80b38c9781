/*
 * Message 2025 holds one byte, Mode, sent as a single UInt8. Constructors zero, set or copy it,
 * Write passes on the buffer's result, and Read always returns true.
 */
using System;

namespace Messages {
	class ModeByte {

    /*********************************
	*      Packet 2025 DATA      *
	*********************************/

    public byte Mode;

        public ModeByte() {
            Mode = 0;
        }

        public ModeByte(ref byte p_Mode) {
			Mode = p_Mode;
		}

		public ModeByte(ref ModeByte p_packet) {
			Mode = p_packet.Mode;
		}

    public UInt16 MessageId() { return 2025; }

    public bool Write(ref Protocol2.Buffer p_buffer) {
		if (!p_buffer.WriteUInt8(Mode)) { return false; }
		return true;
	}

    public bool Read(ref Protocol2.Buffer p_buffer) {
		Mode = p_buffer.ReadUInt8();
		return true;
    }
	}
}
