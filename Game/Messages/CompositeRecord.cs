/*
 * Message 3007 combines five primitives (Id, Amount, Level, Flags, Extra) with a nested
 * RecordBlock and an IntWithString. Constructors copy the primitives and create new nested objects
 * from their sources, so the new message does not hold the source's Position or Rotation. Write
 * and Read go through the fields in declaration order, and the first step that fails stops them.
 */
using System;
using App.Session;

namespace Messages {
	class CompositeRecord {

    /*********************************
	*      Packet 3007 DATA      *
	*********************************/

    public UInt32 Id;
    public UInt64 Amount;
    public Int32 Level;
    public UInt16 Flags;
    public UInt64 Extra;
    public RecordBlock Position;
    public IntWithString Rotation;

        public CompositeRecord() {
            Id = 0; Amount = 0; Level = 0; Flags = 0; Extra = 0; Position = new RecordBlock(); Rotation = new IntWithString();
        }

        public CompositeRecord(ref UInt32 p_Id, ref UInt64 p_Amount, ref Int32 p_Level, ref UInt16 p_Flags, ref UInt64 p_Extra, ref RecordBlock p_Position, ref IntWithString p_Rotation) {
			Id = p_Id; Amount = p_Amount; Level = p_Level; Flags = p_Flags; Extra = p_Extra; Position = new RecordBlock(ref p_Position); Rotation = new IntWithString(ref p_Rotation);
		}

		public CompositeRecord(ref CompositeRecord p_packet) {
			Id = p_packet.Id; Amount = p_packet.Amount; Level = p_packet.Level; Flags = p_packet.Flags; Extra = p_packet.Extra; Position = new RecordBlock(ref p_packet.Position); Rotation = new IntWithString(ref p_packet.Rotation);
		}

    public UInt16 MessageId() { return 3007; }

    public bool Write(ref Protocol2.Buffer p_buffer) {
		if (!p_buffer.WriteUInt32(Id)) { return false; }
		if (!p_buffer.WriteUInt64(Amount)) { return false; }
		if (!p_buffer.WriteInt32(Level)) { return false; }
		if (!p_buffer.WriteUInt16(Flags)) { return false; }
		if (!p_buffer.WriteUInt64(Extra)) { return false; }
		// The nested writes come after all five primitives. If one fails, the primitives already
		// written are not undone here.
		if (!Position.Write(ref p_buffer)) { return false; }
		if (!Rotation.Write(ref p_buffer)) { return false; }
		return true;
	}

    public bool Read(ref Protocol2.Buffer p_buffer) {
		Id = p_buffer.ReadUInt32();
		Amount = p_buffer.ReadUInt64();
		Level = p_buffer.ReadInt32();
		Flags = p_buffer.ReadUInt16();
		Extra = p_buffer.ReadUInt64();
		// Only the nested reads can report failure. By then all five primitive fields have already
		// been overwritten.
		if (!Position.Read(ref p_buffer)) { return false; }
		if (!Rotation.Read(ref p_buffer)) { return false; }
		return true;
    }
	}
}
