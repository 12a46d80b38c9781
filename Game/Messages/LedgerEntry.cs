using System;
using App.Session;

namespace Messages {
	/// <summary>
	/// Message 4005. A result, a room id, a room block, and finally a player id.
	/// </summary>
	class LedgerEntry {

    /*********************************
	*      Packet 4005 DATA      *
	*********************************/

    public Int32 Result;
    public UInt64 RoomId;
    public RecordBlock Room;
    public Int32 PlayerId;

        public LedgerEntry() {
            Result = 0; RoomId = 0; Room = new RecordBlock(); PlayerId = 0;
        }

        public LedgerEntry(ref Int32 p_Result, ref UInt64 p_RoomId, ref RecordBlock p_Room, ref Int32 p_PlayerId) {
			// The room block is copied. The other fields are value types.
			Result = p_Result; RoomId = p_RoomId; Room = new RecordBlock(ref p_Room); PlayerId = p_PlayerId;
		}

		public LedgerEntry(ref LedgerEntry p_packet) {
			Result = p_packet.Result; RoomId = p_packet.RoomId; Room = new RecordBlock(ref p_packet.Room); PlayerId = p_packet.PlayerId;
		}

    public UInt16 MessageId() { return 4005; }

    public bool Write(ref Protocol2.Buffer p_buffer) {
		if (!p_buffer.WriteInt32(Result)) { return false; }
		if (!p_buffer.WriteUInt64(RoomId)) { return false; }
		// The nested block sits between two primitives, so its length decides where PlayerId starts.
		if (!Room.Write(ref p_buffer)) { return false; }
		if (!p_buffer.WriteInt32(PlayerId)) { return false; }
		return true;
	}

    public bool Read(ref Protocol2.Buffer p_buffer) {
		Result = p_buffer.ReadInt32();
		RoomId = p_buffer.ReadUInt64();
		// Only the nested read can fail. PlayerId is then left unchanged.
		if (!Room.Read(ref p_buffer)) { return false; }
		PlayerId = p_buffer.ReadInt32();
		return true;
    }
	}
}
