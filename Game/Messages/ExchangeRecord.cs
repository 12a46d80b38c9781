/*
 * Message 3009 carries an unsigned 64-bit Amount, a 16-bit Kind, a RecordBlock Position and an
 * IntWithString Rotation, encoded in that order. Constructors copy the two primitives and create
 * new nested objects. Write and Read stop at the first nested step that reports failure.
 */
using System;
using App.Session;

namespace Messages {
	class ExchangeRecord {

    /*********************************
	*      Packet 3009 DATA      *
	*********************************/

    public UInt64 Amount;
    public UInt16 Kind;
    public RecordBlock Position;
    public IntWithString Rotation;

        public ExchangeRecord() {
            Amount = 0; Kind = 0; Position = new RecordBlock(); Rotation = new IntWithString();
        }

        /// <summary>
        /// Position and Rotation are new objects made from the arguments, so this message does not
        /// hold the caller's instances.
        /// </summary>
        public ExchangeRecord(ref UInt64 p_Amount, ref UInt16 p_Kind, ref RecordBlock p_Position, ref IntWithString p_Rotation) {
			Amount = p_Amount; Kind = p_Kind; Position = new RecordBlock(ref p_Position); Rotation = new IntWithString(ref p_Rotation);
		}

		public ExchangeRecord(ref ExchangeRecord p_packet) {
			Amount = p_packet.Amount; Kind = p_packet.Kind; Position = new RecordBlock(ref p_packet.Position); Rotation = new IntWithString(ref p_packet.Rotation);
		}

    public UInt16 MessageId() { return 3009; }

    public bool Write(ref Protocol2.Buffer p_buffer) {
		if (!p_buffer.WriteUInt64(Amount)) { return false; }
		if (!p_buffer.WriteUInt16(Kind)) { return false; }
		if (!Position.Write(ref p_buffer)) { return false; }
		if (!Rotation.Write(ref p_buffer)) { return false; }
		return true;
	}

    /// <summary>
    /// Amount and Kind are overwritten before the nested reads, even when one of those reads then
    /// fails.
    /// </summary>
    public bool Read(ref Protocol2.Buffer p_buffer) {
		Amount = p_buffer.ReadUInt64();
		Kind = p_buffer.ReadUInt16();
		if (!Position.Read(ref p_buffer)) { return false; }
		if (!Rotation.Read(ref p_buffer)) { return false; }
		return true;
    }
	}
}
