/*
 * Message 4004 holds an unsigned 32-bit Value followed by an unsigned 64-bit Serial. Constructors
 * set or copy both. Write stops at the first failed write, and Read always returns true.
 */
using System;

namespace Messages {
	class ValueRecord {

    /*********************************
	*      Packet 4004 DATA      *
	*********************************/

    public UInt32 Value;
    public UInt64 Serial;

        public ValueRecord() {
            Value = 0; Serial = 0;
        }

        public ValueRecord(ref UInt32 p_Value, ref UInt64 p_Serial) {
			Value = p_Value; Serial = p_Serial;
		}

		public ValueRecord(ref ValueRecord p_packet) {
			Value = p_packet.Value; Serial = p_packet.Serial;
		}

    public UInt16 MessageId() { return 4004; }

    public bool Write(ref Protocol2.Buffer p_buffer) {
		if (!p_buffer.WriteUInt32(Value)) { return false; }
		if (!p_buffer.WriteUInt64(Serial)) { return false; }
		return true;
	}

    public bool Read(ref Protocol2.Buffer p_buffer) {
		Value = p_buffer.ReadUInt32();
		Serial = p_buffer.ReadUInt64();
		return true;
    }
	}
}
