/*
 * Holds message 4010: an unsigned 64-bit Amount followed by a signed 32-bit Currency. Constructors
 * set or copy both fields, and Write and Read move them through a Protocol2.Buffer in that same
 * order.
 */
using System;

namespace Messages {
	class AmountRecord {

    /*********************************
	*      Packet 4010 DATA      *
	*********************************/

    public UInt64 Amount;
    public Int32 Currency;

        public AmountRecord() {
            Amount = 0; Currency = 0;
        }

        public AmountRecord(ref UInt64 p_Amount, ref Int32 p_Currency) {
			Amount = p_Amount; Currency = p_Currency;
		}

		public AmountRecord(ref AmountRecord p_packet) {
			Amount = p_packet.Amount; Currency = p_packet.Currency;
		}

    public UInt16 MessageId() { return 4010; }

    public bool Write(ref Protocol2.Buffer p_buffer) {
		if (!p_buffer.WriteUInt64(Amount)) { return false; }
		if (!p_buffer.WriteInt32(Currency)) { return false; }
		return true;
	}

    /// <summary>
    /// The two reads are not checked, so Read returns true whatever values it gets.
    /// </summary>
    public bool Read(ref Protocol2.Buffer p_buffer) {
		Amount = p_buffer.ReadUInt64();
		Currency = p_buffer.ReadInt32();
		return true;
    }
	}
}
