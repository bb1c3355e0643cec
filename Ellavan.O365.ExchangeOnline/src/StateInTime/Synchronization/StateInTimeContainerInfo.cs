using System;
using System.Collections.Generic;
using System.Text;

namespace Ellavan.O365.ExchangeOnline.StateInTime.Synchronization
{
    /// <summary>
    /// Represents information about State-In-Time container
    /// </summary>
    public class StateInTimeContainerInfo
    {
        private Guid containerGuid;


        private Guid zeroSessionIdentificator;


        /// <summary>
        /// The list is created once and never replaced, so callers fill it through Sessions rather
        /// than assigning a new list.
        /// </summary>
        private readonly List<StateInTimeSessionInfo> sessions = new List<StateInTimeSessionInfo>();


        /// <summary>
        /// Identificator of State-In-Time container
        /// </summary>
        public Guid ContainerGuid
        {
            get
            {
                return this.containerGuid;
            }

            set
            {
                this.containerGuid = value;
            }
        }


        /// <summary>
        /// Identificator of zero-session of State-In-Time container
        /// </summary>
        public Guid ZeroSessionIdentificator
        {
            get
            {
                return this.zeroSessionIdentificator;
            }

            set
            {
                this.zeroSessionIdentificator = value;
            }
        }


        /// <summary>
        /// List with information about sessions of State-In-Time container
        /// </summary>
        public List<StateInTimeSessionInfo> Sessions
        {
            get
            {
                return this.sessions;
            }
        }


        /// <summary>
        /// Returns displayable string with information about State-In-Time container
        /// </summary>
        /// <returns>Displayable string with information about State-In-Time container</returns>
        public override string ToString()
        {
            // Produces one labelled line for the container, one for the zero-session and one line
            // per session after the "Sessions:" header; an empty list leaves only the header.
            StringBuilder result = new StringBuilder();

            result.AppendFormat("Container identificator: {0}", this.ContainerGuid);
            result.AppendLine();

            result.AppendFormat("Zero-session identificator: {0}", this.ZeroSessionIdentificator);
            result.AppendLine();

            result.AppendLine("Sessions:");

            foreach (var session in this.Sessions)
            {
                result.AppendLine(session.ToString());
            }

            return result.ToString();
        }
    }
}
