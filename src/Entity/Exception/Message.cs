/*
 * Holds a severity with a format string and its arguments. GetMessageString calls string.Format
 * only when arguments are present, so "{0}" passed with no arguments comes back unchanged.
 */
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.Exception
{
    public class Message
    {
        private readonly string format;
        private readonly object[] args;

        public Message(MessageType messageType, string format, params object[] args)
        {
            MessageType = messageType;
            this.format = format;
            this.args = args;
        }

        public MessageType MessageType { get; private set; }

        public string GetMessageString()
        {
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }
    }
}
