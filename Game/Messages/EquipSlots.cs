/*
 * Message 2030 holds up to 15 StringAndBlock slots, and SlotCount marks how many are in use.
 * Constructors build a 15-entry array of non-null slots and deep-copy only the used ones, and Read
 * decodes into those existing objects. On the wire SlotCount comes first as a UInt16, then that
 * many slots.
 */
using System;
using App.Session;

namespace Messages {
	class EquipSlots {

    /*********************************
	*      Packet 2030 DATA      *
	*********************************/

    public StringAndBlock[] Slots;
    /// <summary>
    /// Held in a UInt16 although the limit is 15. The argument and copy constructors, Write and
    /// Read all reject larger values.
    /// </summary>
    public UInt16 SlotCount;

        public EquipSlots() {
            Slots=new StringAndBlock[15]; for (UInt16 i=0; i<15; ++i) {Slots[i]=new StringAndBlock();} SlotCount = 0;
        }

        public EquipSlots(ref StringAndBlock[] p_Slots, ref UInt16 p_SlotCount) {
			// Values over 15 throw before copying. Array entries past the count are filled empty.
			if (p_SlotCount > 15) { throw new System.ArgumentOutOfRangeException(Private.PrivateClass.m()); }
			SlotCount = p_SlotCount; Slots=new StringAndBlock[15]; for (UInt16 i=0; i < 15; ++i) {Slots[i] = (i < SlotCount) ? new StringAndBlock(ref p_Slots[i]) : new StringAndBlock();}
		}

		public EquipSlots(ref EquipSlots p_packet) {
			if (p_packet.SlotCount > 15) { throw new System.ArgumentOutOfRangeException(Private.PrivateClass.n()); }
			SlotCount = p_packet.SlotCount; Slots=new StringAndBlock[15]; for (UInt16 i=0; i < 15; ++i) {Slots[i] = (i < SlotCount) ? new StringAndBlock(ref p_packet.Slots[i]) : new StringAndBlock();}
		}

    public UInt16 MessageId() { return 2030; }

    public bool Write(ref Protocol2.Buffer p_buffer) {
		// Checked before anything is written, because the public field can change after
		// construction.
		if (SlotCount > 15) { return false; }
		if (!p_buffer.WriteUInt16(SlotCount)) { return false; }
		for (UInt16 i=0; i < SlotCount; ++i) { if (!Slots[i].Write(ref p_buffer)) { return false; } }
		return true;
	}

    public bool Read(ref Protocol2.Buffer p_buffer) {
		// The count is stored before the check, so a rejected value stays in SlotCount.
		SlotCount = p_buffer.ReadUInt16();
		if (SlotCount > 15) { return false; }
		for (UInt16 i=0; i < SlotCount; ++i) { if (!Slots[i].Read(ref p_buffer)) { return false; } }
		return true;
    }
	}
}
