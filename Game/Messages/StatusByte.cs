/*
 * Message 2023 carries one byte, StatusCode, as a single UInt8. Constructors set it to zero, to a
 * given value or to another instance's value. Write passes on the buffer's result, and Read always
 * returns true.
 */
using System;

namespace Messages {
	class StatusByte {

    /*********************************
	*      Packet 2023 DATA      *
	*********************************/

    public byte StatusCode;

        public StatusByte() {
            StatusCode = 0;
        }

        public StatusByte(ref byte p_StatusCode) {
			StatusCode = p_StatusCode;
		}

		public StatusByte(ref StatusByte p_packet) {
			StatusCode = p_packet.StatusCode;
		}

    public UInt16 MessageId() { return 2023; }

    public bool Write(ref Protocol2.Buffer p_buffer) {
		if (!p_buffer.WriteUInt8(StatusCode)) { return false; }
		return true;
	}

    public bool Read(ref Protocol2.Buffer p_buffer) {
		StatusCode = p_buffer.ReadUInt8();
		return true;
    }
	}
}
