/*
 * Message 3010 pairs an unsigned 64-bit Balance with a signed 32-bit Delta and a 16-bit Code.
 * Constructors set or copy the three values, and Write and Read move them through a
 * Protocol2.Buffer as Balance, Delta, Code.
 */
using System;

namespace Messages {
	class BalanceRecord {

    /*********************************
	*      Packet 3010 DATA      *
	*********************************/

    public UInt64 Balance;
    public Int32 Delta;
    public UInt16 Code;

        public BalanceRecord() {
            Balance = 0; Delta = 0; Code = 0;
        }

        /// <summary>
        /// The arguments are passed by ref, so callers must supply variables, not literals. Their
        /// values are copied into the fields.
        /// </summary>
        public BalanceRecord(ref UInt64 p_Balance, ref Int32 p_Delta, ref UInt16 p_Code) {
			Balance = p_Balance; Delta = p_Delta; Code = p_Code;
		}

		public BalanceRecord(ref BalanceRecord p_packet) {
			Balance = p_packet.Balance; Delta = p_packet.Delta; Code = p_packet.Code;
		}

    public UInt16 MessageId() { return 3010; }

    public bool Write(ref Protocol2.Buffer p_buffer) {
		if (!p_buffer.WriteUInt64(Balance)) { return false; }
		if (!p_buffer.WriteInt32(Delta)) { return false; }
		if (!p_buffer.WriteUInt16(Code)) { return false; }
		return true;
	}

    public bool Read(ref Protocol2.Buffer p_buffer) {
		Balance = p_buffer.ReadUInt64();
		Delta = p_buffer.ReadInt32();
		Code = p_buffer.ReadUInt16();
		return true;
    }
	}
}
