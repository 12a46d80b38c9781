using System;
using App.Session;

namespace Messages {
	/// <summary>
	/// Message 4007. A position block followed by a rotation.
	/// </summary>
	class PairRecord {

    /*********************************
	*      Packet 4007 DATA      *
	*********************************/

    public RecordBlock Position;
    public IntWithString Rotation;

        public PairRecord() {
            Position=new RecordBlock(); Rotation=new IntWithString();
        }

        public PairRecord(ref RecordBlock p_Position, ref IntWithString p_Rotation) {
			// Both parts are deep-copied from the arguments.
			Position = new RecordBlock(ref p_Position); Rotation = new IntWithString(ref p_Rotation);
		}

		public PairRecord(ref PairRecord p_packet) {
			Position = new RecordBlock(ref p_packet.Position); Rotation = new IntWithString(ref p_packet.Rotation);
		}

    public UInt16 MessageId() { return 4007; }

    public bool Write(ref Protocol2.Buffer p_buffer) {
		// The block is written first. If it fails, the rotation is not written.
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
