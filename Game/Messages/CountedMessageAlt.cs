/*
 * Uses the same UInt64-then-Int32 layout as the opcode-1006 message; only the opcode 1007 that
 * GetOpcode reports sets the two apart.
 */
namespace Messages
{
    internal class CountedMessageAlt
    {
        public ulong Id;
        public int Count;

        public CountedMessageAlt()
        {
            Id = 0ul;
            Count = 0;
        }

        public CountedMessageAlt(ref ulong id, ref int count)
        {
            Id = id;
            Count = count;
        }

        public CountedMessageAlt(ref CountedMessageAlt other)
        {
            Id = other.Id;
            Count = other.Count;
        }

        public ushort GetOpcode()
        {
            return 1007;
        }

        public bool Write(ref Protocol2.Buffer buffer)
        {
            return buffer.WriteUInt64(Id) && buffer.WriteInt32(Count);
        }

        public bool Read(ref Protocol2.Buffer buffer)
        {
            Id = buffer.ReadUInt64();
            Count = buffer.ReadInt32();
            // Reports success unconditionally, because neither fixed-size field is checked after
            // it is read.
            return true;
        }
    }
}
