namespace App.Session
{
    /// <summary>
    /// A server's host name followed by its UInt16 port; used as the anchor of several messages.
    /// </summary>
    internal class HeaderWithId
    {
        public WireString Host;
        public ushort Port;

        public HeaderWithId()
        {
            Host = new WireString();
            Port = 0;
        }

        public HeaderWithId(ref WireString host, ref ushort port)
        {
            Host = new WireString(ref host);
            Port = port;
        }

        public HeaderWithId(ref HeaderWithId other)
        {
            Host = new WireString(ref other.Host);
            Port = other.Port;
        }

        public bool Write(ref Protocol2.Buffer buffer)
        {
            return Host.Write(ref buffer) && buffer.WriteUInt16(Port);
        }

        /// <summary>
        /// Port is read only after the host succeeds, otherwise it keeps its previous value.
        /// </summary>
        public bool Read(ref Protocol2.Buffer buffer)
        {
            if (!Host.Read(ref buffer))
            {
                return false;
            }
            Port = buffer.ReadUInt16();
            return true;
        }
    }
}
