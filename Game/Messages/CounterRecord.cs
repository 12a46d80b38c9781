/*
 * Message 3006 holds an unsigned 32-bit Counter, an unsigned 64-bit Total and a 16-bit Slot, and
 * Write and Read both use that order. Write stops at the first write that fails. Read does all
 * three reads and returns true.
 */
using System;

namespace Messages {
	class CounterRecord {

    /*********************************
	*      Packet 3006 DATA      *
	*********************************/

    public UInt32 Counter;
    public UInt64 Total;
    public UInt16 Slot;

        public CounterRecord() {
            Counter = 0; Total = 0; Slot = 0;
        }

        /// <summary>
        /// By-ref arguments must be variables. Their values are copied, so later changes to them do
        /// not reach this message.
        /// </summary>
        public CounterRecord(ref UInt32 p_Counter, ref UInt64 p_Total, ref UInt16 p_Slot) {
			Counter = p_Counter; Total = p_Total; Slot = p_Slot;
		}

		public CounterRecord(ref CounterRecord p_packet) {
			Counter = p_packet.Counter; Total = p_packet.Total; Slot = p_packet.Slot;
		}

    public UInt16 MessageId() { return 3006; }

    public bool Write(ref Protocol2.Buffer p_buffer) {
		if (!p_buffer.WriteUInt32(Counter)) { return false; }
		if (!p_buffer.WriteUInt64(Total)) { return false; }
		if (!p_buffer.WriteUInt16(Slot)) { return false; }
		return true;
	}

    public bool Read(ref Protocol2.Buffer p_buffer) {
		Counter = p_buffer.ReadUInt32();
		Total = p_buffer.ReadUInt64();
		Slot = p_buffer.ReadUInt16();
		return true;
    }
	}
}
