/*
 * Message 2024 carries one byte, Level, as a single UInt8. Constructors zero, set or copy it.
 * Write returns the buffer's result, and Read always reports success whatever value it reads.
 */
using System;

namespace Messages {
	class LevelByte {

    /*********************************
	*      Packet 2024 DATA      *
	*********************************/

    public byte Level;

        public LevelByte() {
            Level = 0;
        }

        public LevelByte(ref byte p_Level) {
			Level = p_Level;
		}

		public LevelByte(ref LevelByte p_packet) {
			Level = p_packet.Level;
		}

    public UInt16 MessageId() { return 2024; }

    public bool Write(ref Protocol2.Buffer p_buffer) {
		if (!p_buffer.WriteUInt8(Level)) { return false; }
		return true;
	}

    public bool Read(ref Protocol2.Buffer p_buffer) {
		Level = p_buffer.ReadUInt8();
		return true;
    }
	}
}
