using App.Session;

namespace Messages
{
    /// <summary>
    /// Opcode 7: an Int32 result followed by an anchor; same layout as opcode 5.
    /// </summary>
    internal class KeyedMessage
    {
        public int Result;
        public HeaderWithId Anchor;

        public KeyedMessage()
        {
            Result = 0;
            Anchor = new HeaderWithId();
        }

        public KeyedMessage(ref int result, ref HeaderWithId anchor)
        {
            Result = result;
            Anchor = new HeaderWithId(ref anchor);
        }

        public KeyedMessage(ref KeyedMessage other)
        {
            Result = other.Result;
            Anchor = new HeaderWithId(ref other.Anchor);
        }

        public ushort GetOpcode()
        {
            return 7;
        }

        public bool Write(ref Protocol2.Buffer buffer)
        {
            return buffer.WriteInt32(Result) && Anchor.Write(ref buffer);
        }

        /// <summary>
        /// Result is overwritten even when the anchor read fails.
        /// </summary>
        public bool Read(ref Protocol2.Buffer buffer)
        {
            Result = buffer.ReadInt32();
            return Anchor.Read(ref buffer);
        }
    }
}
