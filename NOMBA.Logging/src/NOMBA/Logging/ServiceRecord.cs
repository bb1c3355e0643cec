/*
 * A serializable log entry holding a message, location, error code, severity and registration
 * time. Each property reads and writes its own backing field with no checks.
 */
namespace NOMBA.Logging
{
    using System;

    [Serializable]
    public class ServiceRecord
    {
        public ServiceRecord()
        {
            // Strings start empty rather than null, so a fresh record can be formatted without
            // null checks.
            this.Message = string.Empty;
            this.Location = string.Empty;
            this.ErrorCode = string.Empty;
            // Records local time, not UTC, at the moment the record is built.
            this.Registered = DateTime.Now;
            // Defaults to Warning. Callers set Information, Error or CriticalError themselves.
            this.Status = Status.Warning;
        }

        public string Message
        {
            get
            {
                return this.message;
            }

            set
            {
                this.message = value;
            }
        }

        public string Location
        {
            get
            {
                return this.location;
            }

            set
            {
                this.location = value;
            }
        }

        /// <summary>
        /// Status is a flags enum, so one record can carry a combination such as Warning | Error.
        /// </summary>
        public Status Status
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

        public DateTime Registered
        {
            get
            {
                return this.registered;
            }

            set
            {
                this.registered = value;
            }
        }

        public string ErrorCode
        {
            get
            {
                return this.errorCode;
            }

            set
            {
                this.errorCode = value;
            }
        }
        
        private string message;
        
        private string location;
        
        private Status status;
        
        private DateTime registered;
        
        private string errorCode;
    }
}
