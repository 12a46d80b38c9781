/*
 * Message 2029 holds up to 15 StringAndBlock slots, and SlotCount marks how many are in use. Every
 * constructor allocates 15 non-null slots and deep-copies only the used ones, so Read fills
 * existing objects. On the wire SlotCount goes first as a UInt16, then exactly that many slots.
 */
using System;
using App.Session;

namespace Messages {
	class SlotList {

    /*********************************
	*      Packet 2029 DATA      *
	*********************************/

    public StringAndBlock[] Slots;
    /// <summary>
    /// Both copying constructors, Write and Read reject values over 15.
    /// </summary>
    public UInt16 SlotCount;

        public SlotList() {
            Slots=new StringAndBlock[15]; for (UInt16 i=0; i<15; ++i) {Slots[i]=new StringAndBlock();} SlotCount = 0;
        }

        public SlotList(ref StringAndBlock[] p_Slots, ref UInt16 p_SlotCount) {
			if (p_SlotCount > 15) { throw new System.ArgumentOutOfRangeException(Private.PrivateClass.m()); }
			SlotCount = p_SlotCount; Slots=new StringAndBlock[15]; for (UInt16 i=0; i < 15; ++i) {Slots[i] = (i < SlotCount) ? new StringAndBlock(ref p_Slots[i]) : new StringAndBlock();}
		}

		public SlotList(ref SlotList p_packet) {
			// Each used slot is rebuilt as a new object, and a count over 15 throws before any
			// field is set.
			if (p_packet.SlotCount > 15) { throw new System.ArgumentOutOfRangeException(Private.PrivateClass.n()); }
			SlotCount = p_packet.SlotCount; Slots=new StringAndBlock[15]; for (UInt16 i=0; i < 15; ++i) {Slots[i] = (i < SlotCount) ? new StringAndBlock(ref p_packet.Slots[i]) : new StringAndBlock();}
		}

    public UInt16 MessageId() { return 2029; }

    public bool Write(ref Protocol2.Buffer p_buffer) {
		if (SlotCount > 15) { return false; }
		if (!p_buffer.WriteUInt16(SlotCount)) { return false; }
		for (UInt16 i=0; i < SlotCount; ++i) { if (!Slots[i].Write(ref p_buffer)) { return false; } }
		return true;
	}

    public bool Read(ref Protocol2.Buffer p_buffer) {
		// A count of 4 reads Slots[0] through Slots[3] and leaves the rest unchanged. A value over
		// 15 is stored and then returns false.
		SlotCount = p_buffer.ReadUInt16();
		if (SlotCount > 15) { return false; }
		for (UInt16 i=0; i < SlotCount; ++i) { if (!Slots[i].Read(ref p_buffer)) { return false; } }
		return true;
    }
	}
}
