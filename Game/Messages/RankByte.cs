/*
 * Message 2028 carries one byte, Rank, as a single UInt8. Constructors zero, set or copy it, Write
 * returns the buffer's result, and Read always returns true.
 */
using System;

namespace Messages {
	class RankByte {

    /*********************************
	*      Packet 2028 DATA      *
	*********************************/

    public byte Rank;

        public RankByte() {
            Rank = 0;
        }

        public RankByte(ref byte p_Rank) {
			Rank = p_Rank;
		}

		public RankByte(ref RankByte p_packet) {
			Rank = p_packet.Rank;
		}

    public UInt16 MessageId() { return 2028; }

    public bool Write(ref Protocol2.Buffer p_buffer) {
		if (!p_buffer.WriteUInt8(Rank)) { return false; }
		return true;
	}

    public bool Read(ref Protocol2.Buffer p_buffer) {
		Rank = p_buffer.ReadUInt8();
		return true;
    }
	}
}
