/*
 * An exception that gathers error messages in a private list. Each AddMessage call appends one
 * entry, and HasMessage reports whether any exist. Message joins the formatted texts with
 * newlines, so "A" and "B" give "A\nB"; when the list is empty it falls back to the base message.
 * The format constructor adds its first message at once.
 */
using System.Collections.Generic;
using System.Linq;
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.Exception
{
    /// <summary>
    /// A rule of the business refuses the call; it may collect several messages before it is thrown.
    /// </summary>
    public class BusinessException : System.Exception
    {
        private readonly IList<Message> messages = new List<Message>();

        public BusinessException()
        {
        }

        public BusinessException(string format, params object[] args)
        {
            AddMessage(format, args);
        }

        public void AddMessage(string format, params object[] args)
        {
            messages.Add(new Message(MessageType.Error, format, args));
        }

        public void AddMessage(Message message)
        {
            messages.Add(message);
        }

        public bool HasMessage
        {
            get { return messages.Count > 0; }
        }

        public IEnumerable<Message> GetMessages()
        {
            return messages;
        }

        public override string Message
        {
            get { return HasMessage ? string.Join("\n", messages.Select(m => m.GetMessageString())) : base.Message; }
        }
    }
}
