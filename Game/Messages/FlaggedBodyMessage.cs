/*
 * A message of a byte flag, a ComplexRecord and a StringWithFlag, in that order. The constructors
 * deep-copy both nested records, so a new instance shares neither one with its source.
 */
using App.Session;

namespace Messages
{
    internal class FlaggedBodyMessage
    {
        public byte Flag;
        public ComplexRecord Header;
        public StringWithFlag Body;

        public FlaggedBodyMessage()
        {
            Flag = 0;
            Header = new ComplexRecord();
            Body = new StringWithFlag();
        }

        public FlaggedBodyMessage(ref byte flag, ref ComplexRecord header, ref StringWithFlag body)
        {
            Flag = flag;
            Header = new ComplexRecord(ref header);
            Body = new StringWithFlag(ref body);
        }

        public FlaggedBodyMessage(ref FlaggedBodyMessage other)
        {
            Flag = other.Flag;
            Header = new ComplexRecord(ref other.Header);
            Body = new StringWithFlag(ref other.Body);
        }

        public ushort GetOpcode()
        {
            return 2015;
        }

        public bool Write(ref Protocol2.Buffer buffer)
        {
            return buffer.WriteUInt8(Flag)
                && Header.Write(ref buffer)
                && Body.Write(ref buffer);
        }

        public bool Read(ref Protocol2.Buffer buffer)
        {
            Flag = buffer.ReadUInt8();
            // Short-circuits: if Header fails, Body is not read and keeps its earlier value, while
            // Flag has already been replaced.
            return Header.Read(ref buffer) && Body.Read(ref buffer);
        }
    }
}
