/*
 * A message of four header strings, a UInt64 id and a byte flag, written and read in that fixed
 * order under opcode 2006. The constructors build fresh WireString objects from their sources, so
 * a new instance starts with strings of its own. Write returns false at the first field that
 * fails.
 */
using App.Session;

namespace Messages
{
    internal class QuadMessage
    {
        public WireString First;
        public WireString Second;
        public WireString Third;
        public WireString Fourth;
        public ulong Id;
        public byte Flag;

        public QuadMessage()
        {
            First = new WireString();
            Second = new WireString();
            Third = new WireString();
            Fourth = new WireString();
            Id = 0ul;
            Flag = 0;
        }

        public QuadMessage(ref WireString first, ref WireString second, ref WireString third, ref WireString fourth,
            ref ulong id, byte flag)
        {
            First = new WireString(ref first);
            Second = new WireString(ref second);
            Third = new WireString(ref third);
            Fourth = new WireString(ref fourth);
            Id = id;
            Flag = flag;
        }

        public QuadMessage(ref QuadMessage other)
        {
            First = new WireString(ref other.First);
            Second = new WireString(ref other.Second);
            Third = new WireString(ref other.Third);
            Fourth = new WireString(ref other.Fourth);
            Id = other.Id;
            Flag = other.Flag;
        }

        public ushort GetOpcode()
        {
            return 2006;
        }

        public bool Write(ref Protocol2.Buffer buffer)
        {
            return First.Write(ref buffer)
                && Second.Write(ref buffer)
                && Third.Write(ref buffer)
                && Fourth.Write(ref buffer)
                && buffer.WriteUInt64(Id)
                && buffer.WriteUInt8(Flag);
        }

        public bool Read(ref Protocol2.Buffer buffer)
        {
            // Short-circuits: the first string that fails stops the read, leaving the later
            // strings, Id and Flag as they were.
            if (!First.Read(ref buffer)
                || !Second.Read(ref buffer)
                || !Third.Read(ref buffer)
                || !Fourth.Read(ref buffer))
            {
                return false;
            }
            // Reached only after all four strings succeed; the two fixed-size fields are not
            // validated.
            Id = buffer.ReadUInt64();
            Flag = buffer.ReadUInt8();
            return true;
        }
    }
}
