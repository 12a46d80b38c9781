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

    public RecordBlock Position;
    public IntWithString Rotation;

        public LinkedPair() {
            Position=new RecordBlock(); Rotation=new IntWithString();
        }

        public LinkedPair(ref RecordBlock p_Position, ref IntWithString p_Rotation) {
			// Both parts are deep-copied, so the source stays independent.
			Position = new RecordBlock(ref p_Position); Rotation = new IntWithString(ref p_Rotation);
		}

		public LinkedPair(ref LinkedPair p_packet) {
			Position = new RecordBlock(ref p_packet.Position); Rotation = new IntWithString(ref p_packet.Rotation);
		}

    public UInt16 MessageId() { return 4009; }

    public bool Write(ref Protocol2.Buffer p_buffer) {
		// The position is always written before the rotation. The first failure stops the write.
		if (!Position.Write(ref p_buffer)) { return false; }
		if (!Rotation.Write(ref p_buffer)) { return false; }
		return true;
	}

    public bool Read(ref Protocol2.Buffer p_buffer) {
		// If the first read fails, the rotation keeps its old value.
		if (!Position.Read(ref p_buffer)) { return false; }
		if (!Rotation.Read(ref p_buffer)) { return false; }
		return true;
    }
	}
}
