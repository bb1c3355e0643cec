using System;
using System.Text;

namespace Ellavan.O365.ExchangeOnline.StateInTime.Synchronization
{
    /// <summary>
    /// Represents session of State-In-Time container
    /// </summary>
    public class StateInTimeSessionInfo
    {
        private Guid identificator;


        private DateTime sessionDateTime;


        /// <summary>
        /// Identificator of session of State-In-Time container
        /// </summary>
        public Guid Identificator
        {
            get
            {
                return identificator;
            }

            set
            {
                identificator = value;
            }
        }


        /// <summary>
        /// Date of session of State-In-Time container
        /// </summary>
        public DateTime SessionDateTime
        {
            get
            {
                return sessionDateTime;
            }

            set
            {
                sessionDateTime = value;
            }
        }


        /// <summary>
        /// Returns displayable string with information about session of State-In-Time container
        /// </summary>
        /// <returns>Displayable string with information about session of State-In-Time container</returns>
        public override string ToString()
        {
            var result = new StringBuilder();
            // Formats as "{identifier} at {date}", using the current culture's date format and
            // showing the DateTime as stored, with no conversion between local and UTC.
            result.AppendFormat("{0} at {1}", this.Identificator, this.SessionDateTime);

            return result.ToString();
        }
    }
}
