using System;

namespace Ellavan.O365.ExchangeOnline.StateInTime.Synchronization
{
    /// <summary>
    /// Represents state-in-time container state
    /// </summary>
    public class StateInTimeStateConfiguration : StateInTimeConfiguration
    {

        /// <summary>
        /// Time of the last container update; the rest of the state describes that same update.
        /// </summary>
        private DateTime statusDateTime;


        /// <summary>
        /// Identifier of the command that made the last update, kept beside its status and
        /// description.
        /// </summary>
        private Guid updateCommandIdentificator;


        private StateInTimeState status;


        /// <summary>
        /// Free text about the update; may be null, because nothing here assigns it.
        /// </summary>
        private string description;


        /// <summary>
        /// Date of last state-in-time container updating
        /// </summary>
        public DateTime StatusDateTime
        {
            get
            {
                return this.statusDateTime;
            }

            set
            {
                this.statusDateTime = value;
            }
        }


        /// <summary>
        /// Identificator of last state-in-time container updating
        /// </summary>
        public Guid UpdateCommandIdentificator
        {
            get
            {
                return this.updateCommandIdentificator;
            }

            set
            {
                this.updateCommandIdentificator = value;
            }
        }


        /// <summary>
        /// Status of last state-in-time container updating
        /// </summary>
        public StateInTimeState Status
        {
            get
            {
                return this.status;
            }

            set
            {
                this.status = value;
            }
        }


        /// <summary>
        /// Description of state-in-time container updating
        /// </summary>
        public string Description
        {
            get
            {
                return this.description;
            }

            set
            {
                this.description = value;
            }
        }
    }
}
