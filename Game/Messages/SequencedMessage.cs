using App.Session;

namespace Messages
{
    /// <summary>
    /// Opcode 5: an Int32 sequence followed by an anchor record.
    /// </summary>
    internal class SequencedMessage
    {
        public int Sequence;
        public HeaderWithId Anchor;

        public SequencedMessage()
        {
            Sequence = 0;
            Anchor = new HeaderWithId();
        }

        public SequencedMessage(ref int sequence, ref HeaderWithId anchor)
        {
            Sequence = sequence;
            Anchor = new HeaderWithId(ref anchor);
        }

        public SequencedMessage(ref SequencedMessage other)
        {
            Sequence = other.Sequence;
            Anchor = new HeaderWithId(ref other.Anchor);
        }

        public ushort GetOpcode()
        {
            return 5;
        }

        public bool Write(ref Protocol2.Buffer buffer)
        {
            return buffer.WriteInt32(Sequence) && Anchor.Write(ref buffer);
        }

        /// <summary>
        /// Sequence is overwritten even when the anchor read then fails.
        /// </summary>
        public bool Read(ref Protocol2.Buffer buffer)
        {
            Sequence = buffer.ReadInt32();
            return Anchor.Read(ref buffer);
        }
    }
}
