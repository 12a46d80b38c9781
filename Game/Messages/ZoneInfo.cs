/*
 * Message 2037 wraps a single Coordinates block. Constructors create a new Coordinates from their
 * source, and Write and Read hand the buffer to it and pass on its result.
 */
using System;
using App.Session;

namespace Messages {
	class ZoneInfo {

    /*********************************
	*      Packet 2037 DATA      *
	*********************************/

    public Coordinates Zone;

        public ZoneInfo() {
            Zone=new Coordinates();
        }

        public ZoneInfo(ref Coordinates p_Zone) {
			Zone = new Coordinates(ref p_Zone);
		}

		public ZoneInfo(ref ZoneInfo p_packet) {
			Zone = new Coordinates(ref p_packet.Zone);
		}

    public UInt16 MessageId() { return 2037; }

    public bool Write(ref Protocol2.Buffer p_buffer) {
		if (!Zone.Write(ref p_buffer)) { return false; }
		return true;
	}

    /// <summary>
    /// Success depends only on the nested Coordinates read.
    /// </summary>
    public bool Read(ref Protocol2.Buffer p_buffer) {
		if (!Zone.Read(ref p_buffer)) { return false; }
		return true;
    }
	}
}
