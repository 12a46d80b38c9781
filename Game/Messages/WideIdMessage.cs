/*
 * A message under opcode 1004 that carries a UInt64 id followed by a string-plus-UInt16 anchor.
 * Write and Read share that order.
 */
using App.Session;

namespace Messages
{
    internal class WideIdMessage
    {
        public ulong Id;
        public HeaderWithId Anchor;

        public WideIdMessage()
        {
            Id = 0ul;
            Anchor = new HeaderWithId();
        }

        public WideIdMessage(ref ulong id, ref HeaderWithId anchor)
        {
            Id = id;
            Anchor = new HeaderWithId(ref anchor);
        }

        public WideIdMessage(ref WideIdMessage other)
        {
            Id = other.Id;
            Anchor = new HeaderWithId(ref other.Anchor);
        }

        public ushort GetOpcode()
        {
            return 1004;
        }

        public bool Write(ref Protocol2.Buffer buffer)
        {
            return buffer.WriteUInt64(Id) && Anchor.Write(ref buffer);
        }

        public bool Read(ref Protocol2.Buffer buffer)
        {
            Id = buffer.ReadUInt64();
            // Id is replaced before the anchor is read, so it changes even when this returns
            // false.
            return Anchor.Read(ref buffer);
        }
    }
}
