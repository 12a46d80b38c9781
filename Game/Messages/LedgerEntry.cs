using System;
using App.Session;

namespace Messages {
	/// <summary>
	/// Message 4005. An account, a reference, a position block, and finally a delta.
	/// </summary>
	class LedgerEntry {

    /*********************************
	*      Packet 4005 DATA      *
	*********************************/

    public Int32 Account;
    public UInt64 Reference;
    public RecordBlock Position;
    public Int32 Delta;

        public LedgerEntry() {
            Account = 0; Reference = 0; Position = new RecordBlock(); Delta = 0;
        }

        public LedgerEntry(ref Int32 p_Account, ref UInt64 p_Reference, ref RecordBlock p_Position, ref Int32 p_Delta) {
			// The position is copied. The other fields are value types.
			Account = p_Account; Reference = p_Reference; Position = new RecordBlock(ref p_Position); Delta = p_Delta;
		}

		public LedgerEntry(ref LedgerEntry p_packet) {
			Account = p_packet.Account; Reference = p_packet.Reference; Position = new RecordBlock(ref p_packet.Position); Delta = p_packet.Delta;
		}

    public UInt16 MessageId() { return 4005; }

    public bool Write(ref Protocol2.Buffer p_buffer) {
		if (!p_buffer.WriteInt32(Account)) { return false; }
		if (!p_buffer.WriteUInt64(Reference)) { return false; }
		// The nested block sits between two primitives, so its length decides where Delta starts.
		if (!Position.Write(ref p_buffer)) { return false; }
		if (!p_buffer.WriteInt32(Delta)) { return false; }
		return true;
	}

    public bool Read(ref Protocol2.Buffer p_buffer) {
		Account = p_buffer.ReadInt32();
		Reference = p_buffer.ReadUInt64();
		// Only the nested read can fail. Delta is then left unchanged.
		if (!Position.Read(ref p_buffer)) { return false; }
		Delta = p_buffer.ReadInt32();
		return true;
    }
	}
}
