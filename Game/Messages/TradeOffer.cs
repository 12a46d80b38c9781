/*
 * Message 3004 holds an unsigned 64-bit OfferId followed by two HeaderWithId blocks, Offered then
 * Requested. Constructors copy the id and create new header objects. Write and Read use that order
 * and stop at the first failing step.
 */
using System;
using App.Session;

namespace Messages {
	class TradeOffer {

    /*********************************
	*      Packet 3004 DATA      *
	*********************************/

    public UInt64 OfferId;
    public HeaderWithId Offered;
    public HeaderWithId Requested;

        public TradeOffer() {
            OfferId = 0; Offered = new HeaderWithId(); Requested = new HeaderWithId();
        }

        /// <summary>
        /// Both headers are new objects made from the arguments, so this offer holds neither of the
        /// caller's instances.
        /// </summary>
        public TradeOffer(ref UInt64 p_OfferId, ref HeaderWithId p_Offered, ref HeaderWithId p_Requested) {
			OfferId = p_OfferId; Offered = new HeaderWithId(ref p_Offered); Requested = new HeaderWithId(ref p_Requested);
		}

		public TradeOffer(ref TradeOffer p_packet) {
			OfferId = p_packet.OfferId; Offered = new HeaderWithId(ref p_packet.Offered); Requested = new HeaderWithId(ref p_packet.Requested);
		}

    public UInt16 MessageId() { return 3004; }

    public bool Write(ref Protocol2.Buffer p_buffer) {
		if (!p_buffer.WriteUInt64(OfferId)) { return false; }
		if (!Offered.Write(ref p_buffer)) { return false; }
		if (!Requested.Write(ref p_buffer)) { return false; }
		return true;
	}

    /// <summary>
    /// OfferId is set first. If Offered fails to read, Requested keeps its previous value.
    /// </summary>
    public bool Read(ref Protocol2.Buffer p_buffer) {
		OfferId = p_buffer.ReadUInt64();
		if (!Offered.Read(ref p_buffer)) { return false; }
		if (!Requested.Read(ref p_buffer)) { return false; }
		return true;
    }
	}
}
