/*
 * Constructors copy Result and Expiry and create new Message and Channel objects from their
 * sources. Write and Read follow the wire order, and the first nested step that fails ends either
 * method with false.
 */
using System;
using App.Session;

namespace Messages {
	/// <summary>
	/// Message 2020. A result, a message string, a channel header and an expiry, in that wire order.
	/// </summary>
	class TimedEvent {

    /*********************************
	*      Packet 2020 DATA      *
	*********************************/

    public Int32 Result;
	public WireString Message;
	public HeaderWithId Channel;
	public UInt64 Expiry;

        public TimedEvent() {
            Result = 0; Message = new WireString(); Channel = new HeaderWithId(); Expiry = 0;
        }

        /// <summary>
        /// Message and Channel are new objects made from the arguments, so this message does not
        /// hold the caller's instances.
        /// </summary>
        public TimedEvent(ref Int32 p_Result, ref WireString p_Message, ref HeaderWithId p_Channel, ref UInt64 p_Expiry) {
			Result = p_Result; Message = new WireString(ref p_Message); Channel = new HeaderWithId(ref p_Channel); Expiry = p_Expiry;
		}

		public TimedEvent(ref TimedEvent p_packet) {
			Result = p_packet.Result; Message = new WireString(ref p_packet.Message); Channel = new HeaderWithId(ref p_packet.Channel); Expiry = p_packet.Expiry;
		}

    public UInt16 MessageId() { return 2020; }

    public bool Write(ref Protocol2.Buffer p_buffer) {
		if (!p_buffer.WriteInt32(Result)) { return false; }
		if (!Message.Write(ref p_buffer)) { return false; }
		if (!Channel.Write(ref p_buffer)) { return false; }
		if (!p_buffer.WriteUInt64(Expiry)) { return false; }
		return true;
	}

    public bool Read(ref Protocol2.Buffer p_buffer) {
		Result = p_buffer.ReadInt32();
		// Result is overwritten before this point, and Expiry is read only when both nested reads
		// succeed.
		if (!Message.Read(ref p_buffer)) { return false; }
		if (!Channel.Read(ref p_buffer)) { return false; }
		Expiry = p_buffer.ReadUInt64();
		return true;
    }
	}
}
