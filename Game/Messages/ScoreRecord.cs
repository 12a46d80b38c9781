/*
 * Message 3008 holds an unsigned 64-bit Score, a signed 32-bit Rank and a 16-bit Bonus, and Write
 * and Read use that order. Write stops at the first write that fails. Read performs all three
 * reads and always returns true.
 */
using System;

namespace Messages {
	class ScoreRecord {

    /*********************************
	*      Packet 3008 DATA      *
	*********************************/

    public UInt64 Score;
    public Int32 Rank;
    public UInt16 Bonus;

        public ScoreRecord() {
            Score = 0; Rank = 0; Bonus = 0;
        }

        /// <summary>
        /// By-ref arguments must be variables, and their values are copied into the fields.
        /// </summary>
        public ScoreRecord(ref UInt64 p_Score, ref Int32 p_Rank, ref UInt16 p_Bonus) {
			Score = p_Score; Rank = p_Rank; Bonus = p_Bonus;
		}

		public ScoreRecord(ref ScoreRecord p_packet) {
			Score = p_packet.Score; Rank = p_packet.Rank; Bonus = p_packet.Bonus;
		}

    public UInt16 MessageId() { return 3008; }

    public bool Write(ref Protocol2.Buffer p_buffer) {
		if (!p_buffer.WriteUInt64(Score)) { return false; }
		if (!p_buffer.WriteInt32(Rank)) { return false; }
		if (!p_buffer.WriteUInt16(Bonus)) { return false; }
		return true;
	}

    public bool Read(ref Protocol2.Buffer p_buffer) {
		Score = p_buffer.ReadUInt64();
		Rank = p_buffer.ReadInt32();
		Bonus = p_buffer.ReadUInt16();
		return true;
    }
	}
}
