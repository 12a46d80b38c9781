/*
 * Encodes opcode 1005 as a UInt64 id and then a string-plus-UInt16 anchor, the same layout as the
 * opcode-1004 message.
 */
using App.Session;

namespace Messages
{
    internal class WideKeyMessage
    {
        public ulong Id;
        public HeaderWithId Anchor;

        public WideKeyMessage()
        {
            Id = 0ul;
            Anchor = new HeaderWithId();
        }

        public WideKeyMessage(ref ulong id, ref HeaderWithId anchor)
        {
            Id = id;
            Anchor = new HeaderWithId(ref anchor);
        }

        public WideKeyMessage(ref WideKeyMessage other)
        {
            Id = other.Id;
            Anchor = new HeaderWithId(ref other.Anchor);
        }

        public ushort GetOpcode()
        {
            return 1005;
        }

        public bool Write(ref Protocol2.Buffer buffer)
        {
            return buffer.WriteUInt64(Id) && Anchor.Write(ref buffer);
        }

        public bool Read(ref Protocol2.Buffer buffer)
        {
            Id = buffer.ReadUInt64();
            // The anchor's result becomes the message's result, and Id is already overwritten if
            // it fails.
            return Anchor.Read(ref buffer);
        }
    }
}
