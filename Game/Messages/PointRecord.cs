/*
 * Message 3011 holds an unsigned 64-bit Points, a signed 32-bit Multiplier and a 16-bit Code.
 * Messages 3008 and 3010 use the same field types in the same order. Constructors set or copy the
 * three values, and Write and Read use them in declaration order.
 */
using System;

namespace Messages {
	class PointRecord {

    /*********************************
	*      Packet 3011 DATA      *
	*********************************/

    public UInt64 Points;
    public Int32 Multiplier;
    public UInt16 Code;

        public PointRecord() {
            Points = 0; Multiplier = 0; Code = 0;
        }

        public PointRecord(ref UInt64 p_Points, ref Int32 p_Multiplier, ref UInt16 p_Code) {
			Points = p_Points; Multiplier = p_Multiplier; Code = p_Code;
		}

		public PointRecord(ref PointRecord p_packet) {
			Points = p_packet.Points; Multiplier = p_packet.Multiplier; Code = p_packet.Code;
		}

    public UInt16 MessageId() { return 3011; }

    public bool Write(ref Protocol2.Buffer p_buffer) {
		if (!p_buffer.WriteUInt64(Points)) { return false; }
		if (!p_buffer.WriteInt32(Multiplier)) { return false; }
		if (!p_buffer.WriteUInt16(Code)) { return false; }
		return true;
	}

    /// <summary>
    /// The three reads are unchecked, so Read returns true whatever the buffer yields.
    /// </summary>
    public bool Read(ref Protocol2.Buffer p_buffer) {
		Points = p_buffer.ReadUInt64();
		Multiplier = p_buffer.ReadInt32();
		Code = p_buffer.ReadUInt16();
		return true;
    }
	}
}
