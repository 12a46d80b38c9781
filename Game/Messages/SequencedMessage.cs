using App.Session;

namespace Messages
{
    /// <summary>
    /// Opcode 5: an Int32 result followed by an anchor record.
    /// </summary>
    internal class SequencedMessage
    {
        public int Result;
        public HeaderWithId Anchor;

        public SequencedMessage()
        {
            Result = 0;
            Anchor = new HeaderWithId();
        }

        public SequencedMessage(ref int result, ref HeaderWithId anchor)
        {
            Result = result;
            Anchor = new HeaderWithId(ref anchor);
        }

        public SequencedMessage(ref SequencedMessage other)
        {
            Result = other.Result;
            Anchor = new HeaderWithId(ref other.Anchor);
        }

        public ushort GetOpcode()
        {
            return 5;
        }

        public bool Write(ref Protocol2.Buffer buffer)
        {
            return buffer.WriteInt32(Result) && Anchor.Write(ref buffer);
        }

        /// <summary>
        /// Result is overwritten even when the anchor read then fails.
        /// </summary>
        public bool Read(ref Protocol2.Buffer buffer)
        {
            Result = buffer.ReadInt32();
            return Anchor.Read(ref buffer);
        }
    }
}
