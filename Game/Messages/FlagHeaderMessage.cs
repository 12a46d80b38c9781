/*
 * A message of one byte flag followed by a header string. Write and Read share that order, and
 * each returns the header's result as its own.
 */
using App.Session;

namespace Messages
{
    internal class FlagHeaderMessage
    {
        public byte Flag;
        public WireString Header;

        public FlagHeaderMessage()
        {
            Flag = 0;
            Header = new WireString();
        }

        public FlagHeaderMessage(ref byte flag, ref WireString header)
        {
            Flag = flag;
            Header = new WireString(ref header);
        }

        public FlagHeaderMessage(ref FlagHeaderMessage other)
        {
            Flag = other.Flag;
            Header = new WireString(ref other.Header);
        }

        public ushort GetOpcode()
        {
            return 2017;
        }

        public bool Write(ref Protocol2.Buffer buffer)
        {
            return buffer.WriteUInt8(Flag) && Header.Write(ref buffer);
        }

        public bool Read(ref Protocol2.Buffer buffer)
        {
            // The flag is read before the header, so a failed header read still leaves Flag
            // overwritten.
            Flag = buffer.ReadUInt8();
            return Header.Read(ref buffer);
        }
    }
}
