/*
 * Items always has 255 non-null blocks after any constructor, so Read decodes into existing
 * objects and allocates nothing. Constructors deep-copy only the first ItemCount blocks. On the
 * wire Result comes first, then ItemCount as a UInt16, then exactly that many blocks.
 */
using System;
using App.Session;

namespace Messages {
	/// <summary>
	/// Message 2022. A result followed by up to 255 records.
	/// </summary>
	class BatchRecord {

    /*********************************
	*      Packet 2022 DATA      *
	*********************************/

    public Int32 Result;
    /// <summary>
    /// Only the first ItemCount entries are meaningful. Later ones can keep data from an earlier
    /// Read that had a larger count.
    /// </summary>
    public SimpleRecordBlock[] Items;
    public UInt16 ItemCount;

        public BatchRecord() {
            Result = 0; Items=new SimpleRecordBlock[255]; for (UInt16 i=0; i<255; ++i) {Items[i]=new SimpleRecordBlock();} ItemCount = 0;
        }

        public BatchRecord(ref Int32 p_Result, ref SimpleRecordBlock[] p_Items, ref UInt16 p_ItemCount) {
			// The cap is checked before any copy. Entries past ItemCount are filled empty in the new
			// array.
			if (p_ItemCount > 255) { throw new System.ArgumentOutOfRangeException(Private.PrivateClass.s()); }
			Result = p_Result; ItemCount = p_ItemCount; Items=new SimpleRecordBlock[255]; for (UInt16 i=0; i < 255; ++i) {Items[i] = (i < ItemCount) ? new SimpleRecordBlock(ref p_Items[i]) : new SimpleRecordBlock();}
		}

		public BatchRecord(ref BatchRecord p_packet) {
			if (p_packet.ItemCount > 255) { throw new System.ArgumentOutOfRangeException(Private.PrivateClass.T()); }
			Result = p_packet.Result; ItemCount = p_packet.ItemCount; Items=new SimpleRecordBlock[255]; for (UInt16 i=0; i < 255; ++i) {Items[i] = (i < ItemCount) ? new SimpleRecordBlock(ref p_packet.Items[i]) : new SimpleRecordBlock();}
		}

    public UInt16 MessageId() { return 2022; }

    public bool Write(ref Protocol2.Buffer p_buffer) {
		// ItemCount is public and can be changed after construction, so it is checked again. A
		// false here means nothing has been written yet.
		if (ItemCount > 255) { return false; }
		if (!p_buffer.WriteInt32(Result)) { return false; }
		if (!p_buffer.WriteUInt16(ItemCount)) { return false; }
		for (UInt16 i=0; i < ItemCount; ++i) { if (!Items[i].Write(ref p_buffer)) { return false; } }
		return true;
	}

    public bool Read(ref Protocol2.Buffer p_buffer) {
		Result = p_buffer.ReadInt32();
		// The count is stored before it is checked. A rejected value over 255 stays in ItemCount
		// when false is returned.
		ItemCount = p_buffer.ReadUInt16();
		if (ItemCount > 255) { return false; }
		for (UInt16 i=0; i < ItemCount; ++i) { if (!Items[i].Read(ref p_buffer)) { return false; } }
		return true;
    }
	}
}
