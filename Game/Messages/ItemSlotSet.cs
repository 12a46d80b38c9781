/*
 * Message 2019 combines three flag bytes, a StringWithFlagStrict header, a WireString of stats and
 * a list of up to 15 StringAndBlock slots. Every constructor allocates 15 non-null slots, so Read
 * fills existing slot objects in place. Write and Read share one order: the three bytes, Header,
 * Stats, SlotCount as a UInt16, then exactly SlotCount slots. The first step that fails ends
 * either method with false.
 */
using System;
using App.Session;

namespace Messages {
	class ItemSlotSet {

    /*********************************
	*      Packet 2019 DATA      *
	*********************************/

    public byte PrimaryFlag;
    public byte SecondaryFlag;
    public byte TertiaryFlag;
	public StringWithFlagStrict Header;
	public WireString Stats;
    public StringAndBlock[] Slots;
    /// <summary>
    /// Held in a UInt16 but limited to 15 by both copying constructors, Write and Read.
    /// </summary>
    public UInt16 SlotCount;

        public ItemSlotSet() {
            PrimaryFlag = 0; SecondaryFlag = 0; TertiaryFlag = 0; Header = new StringWithFlagStrict(); Stats = new WireString(); Slots = new StringAndBlock[15]; for (UInt16 i=0; i<15; ++i) {Slots[i]=new StringAndBlock();} SlotCount = 0;
        }

        public ItemSlotSet(ref byte p_PrimaryFlag, ref byte p_SecondaryFlag, ref byte p_TertiaryFlag, ref StringWithFlagStrict p_Header, ref WireString p_Stats, ref StringAndBlock[] p_Slots, ref UInt16 p_SlotCount) {
			if (p_SlotCount > 15) { throw new System.ArgumentOutOfRangeException(Private.PrivateClass.m()); }
			// Only the first SlotCount entries are copied, and each is a new object, so later
			// edits to the source do not reach this message. Unused slots are filled empty.
			PrimaryFlag = p_PrimaryFlag; SecondaryFlag = p_SecondaryFlag; TertiaryFlag = p_TertiaryFlag; Header = new StringWithFlagStrict(ref p_Header); Stats = new WireString(ref p_Stats); SlotCount = p_SlotCount; Slots=new StringAndBlock[15]; for (UInt16 i=0; i < 15; ++i) {Slots[i] = (i < SlotCount) ? new StringAndBlock(ref p_Slots[i]) : new StringAndBlock();}
		}

		public ItemSlotSet(ref ItemSlotSet p_packet) {
			// Copies every field of p_packet and gives this instance its own Header, Stats and
			// slot objects. A count over 15 throws before anything is assigned.
			if (p_packet.SlotCount > 15) { throw new System.ArgumentOutOfRangeException(Private.PrivateClass.n()); }
			PrimaryFlag = p_packet.PrimaryFlag; SecondaryFlag = p_packet.SecondaryFlag; TertiaryFlag = p_packet.TertiaryFlag; Header = new StringWithFlagStrict(ref p_packet.Header); Stats = new WireString(ref p_packet.Stats); SlotCount = p_packet.SlotCount; Slots=new StringAndBlock[15]; for (UInt16 i=0; i < 15; ++i) {Slots[i] = (i < SlotCount) ? new StringAndBlock(ref p_packet.Slots[i]) : new StringAndBlock();}
		}

    public UInt16 MessageId() { return 2019; }

    public bool Write(ref Protocol2.Buffer p_buffer) {
		// Checked before the first byte is written, because SlotCount is public and can be raised
		// past 15 after construction.
		if (SlotCount > 15) { return false; }
		if (!p_buffer.WriteUInt8(PrimaryFlag)) { return false; }
		if (!p_buffer.WriteUInt8(SecondaryFlag)) { return false; }
		if (!p_buffer.WriteUInt8(TertiaryFlag)) { return false; }
		if (!Header.Write(ref p_buffer)) { return false; }
		if (!Stats.Write(ref p_buffer)) { return false; }
		if (!p_buffer.WriteUInt16(SlotCount)) { return false; }
		for (UInt16 i=0; i < SlotCount; ++i) { if (!Slots[i].Write(ref p_buffer)) { return false; } }
		return true;
	}

    public bool Read(ref Protocol2.Buffer p_buffer) {
		PrimaryFlag = p_buffer.ReadUInt8();
		SecondaryFlag = p_buffer.ReadUInt8();
		TertiaryFlag = p_buffer.ReadUInt8();
		if (!Header.Read(ref p_buffer)) { return false; }
		if (!Stats.Read(ref p_buffer)) { return false; }
		// The count is reached only after Header and Stats decode. A value over 15 returns false
		// after it has been stored, and slots past the count keep their earlier contents.
		SlotCount = p_buffer.ReadUInt16();
		if (SlotCount > 15) { return false; }
		for (UInt16 i=0; i < SlotCount; ++i) { if (!Slots[i].Read(ref p_buffer)) { return false; } }
		return true;
    }
	}
}
