/*
 * A message under opcode 2008 whose whole body is one StringWithFlag. Write and Read delegate to
 * it and pass its result through, and the constructors deep-copy it.
 */
using App.Session;

namespace Messages
{
    internal class PayloadMessage
    {
        public StringWithFlag Payload;

        public PayloadMessage()
        {
            Payload = new StringWithFlag();
        }

        public PayloadMessage(ref StringWithFlag payload)
        {
            Payload = new StringWithFlag(ref payload);
        }

        public PayloadMessage(ref PayloadMessage other)
        {
            Payload = new StringWithFlag(ref other.Payload);
        }

        public ushort GetOpcode()
        {
            return 2008;
        }

        public bool Write(ref Protocol2.Buffer buffer)
        {
            return Payload.Write(ref buffer);
        }

        public bool Read(ref Protocol2.Buffer buffer)
        {
            return Payload.Read(ref buffer);
        }
    }
}
