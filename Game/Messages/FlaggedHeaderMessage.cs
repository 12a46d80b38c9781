/*
 * A message that places a StringWithHeaderInts before a trailing byte flag, the reverse of the
 * flag-first messages beside it. The constructors deep-copy the header.
 */
using App.Session;

namespace Messages
{
    internal class FlaggedHeaderMessage
    {
        public StringWithHeaderInts Header;
        public byte Flag;

        public FlaggedHeaderMessage()
        {
            Header = new StringWithHeaderInts();
            Flag = 0;
        }

        public FlaggedHeaderMessage(ref StringWithHeaderInts header, ref byte flag)
        {
            Header = new StringWithHeaderInts(ref header);
            Flag = flag;
        }

        public FlaggedHeaderMessage(ref FlaggedHeaderMessage other)
        {
            Header = new StringWithHeaderInts(ref other.Header);
            Flag = other.Flag;
        }

        public ushort GetOpcode()
        {
            return 2012;
        }

        public bool Write(ref Protocol2.Buffer buffer)
        {
            return Header.Write(ref buffer) && buffer.WriteUInt8(Flag);
        }

        public bool Read(ref Protocol2.Buffer buffer)
        {
            // The flag is read only after the header succeeds, so on failure Flag keeps its
            // previous value.
            if (!Header.Read(ref buffer))
            {
                return false;
            }
            Flag = buffer.ReadUInt8();
            return true;
        }
    }
}
