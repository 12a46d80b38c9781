/*
 * A message under opcode 1006 that carries a UInt64 id followed by an Int32 count, written and
 * read in that order.
 */
namespace Messages
{
    internal class CountedMessage
    {
        public ulong Id;
        public int Count;

        public CountedMessage()
        {
            Id = 0ul;
            Count = 0;
        }

        public CountedMessage(ref ulong id, ref int count)
        {
            Id = id;
            Count = count;
        }

        public CountedMessage(ref CountedMessage other)
        {
            Id = other.Id;
            Count = other.Count;
        }

        public ushort GetOpcode()
        {
            return 1006;
        }

        public bool Write(ref Protocol2.Buffer buffer)
        {
            return buffer.WriteUInt64(Id) && buffer.WriteInt32(Count);
        }

        public bool Read(ref Protocol2.Buffer buffer)
        {
            Id = buffer.ReadUInt64();
            Count = buffer.ReadInt32();
            // Returns true whatever the buffer yielded, since neither fixed-size field is
            // validated after reading.
            return true;
        }
    }
}
