/*
 * Encodes opcode 2014 as an Int32 number, then a string-plus-UInt16 anchor, then a UInt64 id. The
 * constructors deep-copy the anchor, so instances do not share it.
 */
using App.Session;

namespace Messages
{
    internal class NumberedMessage
    {
        public int Number;
        public HeaderWithId Anchor;
        public ulong Id;

        public NumberedMessage()
        {
            Number = 0;
            Anchor = new HeaderWithId();
            Id = 0ul;
        }

        public NumberedMessage(ref int number, ref HeaderWithId anchor, ref ulong id)
        {
            Number = number;
            Anchor = new HeaderWithId(ref anchor);
            Id = id;
        }

        public NumberedMessage(ref NumberedMessage other)
        {
            Number = other.Number;
            Anchor = new HeaderWithId(ref other.Anchor);
            Id = other.Id;
        }

        public ushort GetOpcode()
        {
            return 2014;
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
            // If the anchor fails, Number is already overwritten and Id keeps its earlier value,
            // because it is read only on success.
            if (!Anchor.Read(ref buffer))
            {
                return false;
            }
            Id = buffer.ReadUInt64();
            return true;
        }
    }
}
