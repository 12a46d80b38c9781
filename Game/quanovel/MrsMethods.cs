using System.Collections.Generic;

namespace quanovel
{
    /// <summary>
    /// Response to an operation: its code, its return code (0 is success) and its parameters.
    /// </summary>
    internal class MrsMethods : PelnoTia.Definitions.MessageData
    {
        public short ReturnCode;

        public void SetCode(byte operationCode)
        {
            Code = operationCode;
        }

        public void SetReturnCode(short returnCode)
        {
            ReturnCode = returnCode;
        }

        public Dictionary<byte, object> GetParameters()
        {
            return Parameters;
        }
    }
}
