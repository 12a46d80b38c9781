using System;
using App.Session;

namespace Messages {
	/// <summary>
	/// Message 4007. A room block followed by a player.
	/// </summary>
	class PairRecord {

    /*********************************
	*      Packet 4007 DATA      *
	*********************************/

    public RecordBlock Room;
    public IntWithString Player;

        public PairRecord() {
            Room=new RecordBlock(); Player=new IntWithString();
        }

        public PairRecord(ref RecordBlock p_Room, ref IntWithString p_Player) {
			// Both parts are deep-copied from the arguments.
			Room = new RecordBlock(ref p_Room); Player = new IntWithString(ref p_Player);
		}

		public PairRecord(ref PairRecord p_packet) {
			Room = new RecordBlock(ref p_packet.Room); Player = new IntWithString(ref p_packet.Player);
		}

    public UInt16 MessageId() { return 4007; }

    public bool Write(ref Protocol2.Buffer p_buffer) {
		// The block is written first. If it fails, the player is not written.
		if (!Room.Write(ref p_buffer)) { return false; }
		if (!Player.Write(ref p_buffer)) { return false; }
		return true;
	}

    public bool Read(ref Protocol2.Buffer p_buffer) {
		// If the first read fails, the player keeps its old value.
		if (!Room.Read(ref p_buffer)) { return false; }
		if (!Player.Read(ref p_buffer)) { return false; }
		return true;
    }
	}
}
