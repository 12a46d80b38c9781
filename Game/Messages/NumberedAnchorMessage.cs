/*
 * A message of an Int32, an anchor of a string plus UInt16, and a UInt64 id, under opcode 2018.
 * The layout matches the opcode-2014 and opcode-2016 messages, and only GetOpcode tells them
 * apart.
 */
using App.Session;

namespace Messages
{
    internal class NumberedAnchorMessage
    {
        public int Number;
        public HeaderWithId Anchor;
        public ulong Id;

        public NumberedAnchorMessage()
        {
            Number = 0;
            Anchor = new HeaderWithId();
            Id = 0ul;
        }

        public NumberedAnchorMessage(ref int number, ref HeaderWithId anchor, ref ulong id)
        {
            Number = number;
            Anchor = new HeaderWithId(ref anchor);
            Id = id;
        }

        public NumberedAnchorMessage(ref NumberedAnchorMessage other)
        {
            Number = other.Number;
            Anchor = new HeaderWithId(ref other.Anchor);
            Id = other.Id;
        }

        public ushort GetOpcode()
        {
            return 2018;
        }

        public bool Write(ref Protocol2.Buffer buffer)
        {
            return buffer.WriteInt32(Number)
                && Anchor.Write(ref buffer)
                && buffer.WriteUInt64(Id);
        }

        public bool Read(ref Protocol2.Buffer buffer)
        {
            Number = buffer.ReadInt32();
            // Number is already replaced when the anchor fails, while Id is read only after the
            // anchor succeeds and otherwise keeps its old value.
            if (!Anchor.Read(ref buffer))
            {
                return false;
            }
            Id = buffer.ReadUInt64();
            return true;
        }
    }
}
