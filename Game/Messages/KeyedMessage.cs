using App.Session;

namespace Messages
{
    /// <summary>
    /// Opcode 7: an Int32 key followed by an anchor; same layout as opcode 5.
    /// </summary>
    internal class KeyedMessage
    {
        public int Key;
        public HeaderWithId Anchor;

        public KeyedMessage()
        {
            Key = 0;
            Anchor = new HeaderWithId();
        }

        public KeyedMessage(ref int key, ref HeaderWithId anchor)
        {
            Key = key;
            Anchor = new HeaderWithId(ref anchor);
        }

        public KeyedMessage(ref KeyedMessage other)
        {
            Key = other.Key;
            Anchor = new HeaderWithId(ref other.Anchor);
        }

        public ushort GetOpcode()
        {
            return 7;
        }

        public bool Write(ref Protocol2.Buffer buffer)
        {
            return buffer.WriteInt32(Key) && Anchor.Write(ref buffer);
        }

        /// <summary>
        /// Key is overwritten even when the anchor read fails.
        /// </summary>
        public bool Read(ref Protocol2.Buffer buffer)
        {
            Key = buffer.ReadInt32();
            return Anchor.Read(ref buffer);
        }
    }
}
