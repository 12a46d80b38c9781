namespace App.Session
{
    /// <summary>
    /// A wire string followed by a UInt16 id; used as the anchor of several messages.
    /// </summary>
    internal class HeaderWithId
    {
        public WireString Header;
        public ushort Id;

        public HeaderWithId()
        {
            Header = new WireString();
            Id = 0;
        }

        public HeaderWithId(ref WireString header, ref ushort id)
        {
            Header = new WireString(ref header);
            Id = id;
        }

        public HeaderWithId(ref HeaderWithId other)
        {
            Header = new WireString(ref other.Header);
            Id = other.Id;
        }

        public bool Write(ref Protocol2.Buffer buffer)
        {
            return Header.Write(ref buffer) && buffer.WriteUInt16(Id);
        }

        /// <summary>
        /// Id is read only after the header succeeds, otherwise it keeps its previous value.
        /// </summary>
        public bool Read(ref Protocol2.Buffer buffer)
        {
            if (!Header.Read(ref buffer))
            {
                return false;
            }
            Id = buffer.ReadUInt16();
            return true;
        }
    }
}
