using App.Session;

namespace Messages
{
    /// <summary>
    /// Carries its opcode as the field OpcodeId; layout is UInt64 id, Int32 result, then header.
    /// </summary>
    internal class TimedHeaderMessage
    {
        public ulong Id;
        public int Result;
        public WireString Header;
        public ushort OpcodeId = 2005;

        public TimedHeaderMessage()
        {
            Id = 0ul;
            Result = 0;
            Header = new WireString();
        }

        public TimedHeaderMessage(ulong id, int result, ref WireString header)
        {
            Id = id;
            Result = result;
            Header = new WireString(header.Value);
        }

        public TimedHeaderMessage(ref TimedHeaderMessage other)
        {
            Result = other.Result;
            Id = other.Id;
            Header = new WireString(other.Header.Value);
        }

        public bool Write(ref Protocol2.Buffer buffer)
        {
            return buffer.WriteUInt64(Id)
                && buffer.WriteInt32(Result)
                && Header.Write(ref buffer);
        }

        /// <summary>
        /// Id and Result are overwritten even when the header read fails.
        /// </summary>
        public bool Read(ref Protocol2.Buffer buffer)
        {
            Id = buffer.ReadUInt64();
            Result = buffer.ReadInt32();
            return Header.Read(ref buffer);
        }
    }
}
