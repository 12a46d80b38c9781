/*
 * Message 4011 carries one signed 32-bit Count. Write returns the buffer's result for that single
 * write. Read stores whatever ReadInt32 returns and always reports success.
 */
using System;

namespace Messages {
	class CountRecord {

    /*********************************
	*      Packet 4011 DATA      *
	*********************************/

    public Int32 Count;

        public CountRecord() {
            Count = 0;
        }

        public CountRecord(ref Int32 p_Count) {
			Count = p_Count;
		}

		public CountRecord(ref CountRecord p_packet) {
			Count = p_packet.Count;
		}

    public UInt16 MessageId() { return 4011; }

    public bool Write(ref Protocol2.Buffer p_buffer) {
		if (!p_buffer.WriteInt32(Count)) { return false; }
		return true;
	}

    public bool Read(ref Protocol2.Buffer p_buffer) {
		Count = p_buffer.ReadInt32();
		return true;
    }
	}
}
