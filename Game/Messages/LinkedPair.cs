using System;
using App.Session;

namespace Messages {
	/// <summary>
	/// Message 4009. Same layout as 4007, but with a separate message id.
	/// </summary>
	class LinkedPair {

    /*********************************
	*      Packet 4009 DATA      *
	*********************************/

    public RecordBlock Room;
    public IntWithString Player;

        public LinkedPair() {
            Room=new RecordBlock(); Player=new IntWithString();
        }

        public LinkedPair(ref RecordBlock p_Room, ref IntWithString p_Player) {
			// Both parts are deep-copied, so the source stays independent.
			Room = new RecordBlock(ref p_Room); Player = new IntWithString(ref p_Player);
		}

		public LinkedPair(ref LinkedPair p_packet) {
			Room = new RecordBlock(ref p_packet.Room); Player = new IntWithString(ref p_packet.Player);
		}

    public UInt16 MessageId() { return 4009; }

    public bool Write(ref Protocol2.Buffer p_buffer) {
		// The room block is always written before the player. The first failure stops the write.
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
