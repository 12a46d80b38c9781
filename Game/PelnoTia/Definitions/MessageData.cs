using System.Collections.Generic;

namespace PelnoTia.Definitions
{
    /// <summary>
    /// An event from the servers or another client: its code and its parameters.
    /// </summary>
    internal class MessageData
    {
        public byte Code;
        public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();
    }
}
