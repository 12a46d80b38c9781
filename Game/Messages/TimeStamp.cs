/*
 * Message 3005 holds an unsigned 64-bit Time followed by a signed 32-bit Offset. Constructors set
 * or copy both fields. Write stops at the first failed write, and Read always returns true.
 */
using System;

namespace Messages {
	class TimeStamp {

    /*********************************
	*      Packet 3005 DATA      *
	*********************************/

    public UInt64 Time;
    public Int32 Offset;

        public TimeStamp() {
            Time = 0; Offset = 0;
        }

        public TimeStamp(ref UInt64 p_Time, ref Int32 p_Offset) {
			Time = p_Time; Offset = p_Offset;
		}

		public TimeStamp(ref TimeStamp p_packet) {
			Time = p_packet.Time; Offset = p_packet.Offset;
		}

    public UInt16 MessageId() { return 3005; }

    public bool Write(ref Protocol2.Buffer p_buffer) {
		if (!p_buffer.WriteUInt64(Time)) { return false; }
		if (!p_buffer.WriteInt32(Offset)) { return false; }
		return true;
	}

    public bool Read(ref Protocol2.Buffer p_buffer) {
		Time = p_buffer.ReadUInt64();
		Offset = p_buffer.ReadInt32();
		return true;
    }
	}
}
