using Ellavan.AuditCore;

namespace Ellavan.Common.Messaging
{
    /// <summary>
    /// The message class
    /// </summary>
    public class Message
    {
        /// <summary>
        /// Pairs a request node with the session it belongs to. Both are fixed at construction, and
        /// neither is checked for null.
        /// </summary>
        private readonly IACNode _data;

        /// <summary>
        /// Gets the message data content
        /// </summary>
        public IACNode Data 
        {
            get
            {
                return _data;
            }
        }

        private readonly Session _session;

        /// <summary>
        /// Gets the session information
        /// </summary>
        public Session Session
        {
            get
            {
                return _session;
            }
        }

        /// <summary>
        /// Initiates a new instance of the Message class
        /// </summary>
        /// <param name="session"></param>
        /// <param name="data"></param>
        public Message( Session session, IACNode data)
        {
            _session = session;
            _data = data;
        }
    }
}
