/*
 * Holds one logged service event with a fresh Guid id and a UTC registration time. The
 * constructors chain to the six-argument one, which stamps Id and Registered itself, so callers
 * that need a given id or time set the properties afterwards, as Clone does. Records can be
 * compared field by field, with or without their timestamps.
 */
using System;
namespace Ellavan.Auditing.Services.EllavanLogging
{
    [Serializable]
    public class ServiceRecord
    {
        private Guid _id;
        private string _message;
        private string _location;
        private Status _status;
        private string _productModule;
        private string _source;
        private DateTime _registered;
        private string _errorCode;
        /// <summary>
        /// Sets the text fields it assigns to empty strings rather than null and defaults Status to
        /// Warning; Clone starts from this state.
        /// </summary>
        public ServiceRecord()
        {
            Id = Guid.NewGuid();
            Message = string.Empty;
            Location = string.Empty;
            Status = Status.Warning;
            ProductModule = string.Empty;
            Source = string.Empty;
            Registered = DateTime.UtcNow;
            ErrorCode = string.Empty;
        }

        /// <summary>
        /// The form most callers use: no product module and no error code.
        /// </summary>
        public ServiceRecord(string message, string location, Status status, string source)
            : this(message, location, status, string.Empty, source, string.Empty)
        {
        }

        /// <summary>
        /// The form 102's container workflows call: no location (a general event), and the event
        /// source the record was raised under as its source header.
        /// </summary>
        public ServiceRecord(string message, Status status, string source, string sourceHeader = null)
            : this(message, null, status, string.Empty, source, string.Empty)
        {
            // Set after the chained constructor runs, because that constructor takes no source
            // header; it stays null when the caller omits it.
            SourceHeader = sourceHeader;
        }

        public ServiceRecord(string message, string location, Status status, string productModule, string source)
            : this(message, location, status, productModule, source, string.Empty)
        {
        }

        /// <summary>
        /// Only message is null-checked, so a null message becomes an empty string; location,
        /// product module, source and error code are stored as given, so null passes through.
        /// </summary>
        public ServiceRecord(
            string message,
            string location,
            Status status,
            string productModule,
            string source,
            string errorCode)
        {
            // A new Guid and the current UTC time are taken on each construction, so two records
            // built from the same arguments still differ in Id.
            Id = Guid.NewGuid();
            Message = message ?? string.Empty;
            Location = location;
            Status = status;
            ProductModule = productModule;
            Source = source;
            Registered = DateTime.UtcNow;
            ErrorCode = errorCode;
        }

        public Guid Id
        {
            get => _id;
            set => _id = value;
        }

        public string Message
        {
            get => _message;
            set => _message = value;
        }

        public string Location
        {
            get => _location;
            set => _location = value;
        }

        public Status Status
        {
            get => _status;
            set => _status = value;
        }

        public string ProductModule
        {
            get => _productModule;
            set => _productModule = value;
        }

        public string Source
        {
            get => _source;
            set => _source = value;
        }

        public DateTime Registered
        {
            get => _registered;
            set => _registered = value;
        }

        public string SourceHeader { get; set; }

        public string ErrorCode
        {
            get => _errorCode;
            set => _errorCode = value;
        }

        /// <summary>
        /// Overwrites the fresh Id and Registered from the parameterless constructor with this
        /// record's values, so the copy keeps the original identity and time.
        /// </summary>
        public ServiceRecord Clone() => new ServiceRecord()
        {
            Id = Id,
            Message = Message,
            Location = Location,
            Status = Status,
            ProductModule = ProductModule,
            Source = Source,
            Registered = Registered,
            ErrorCode = ErrorCode
        };

        /// <summary>
        /// Uses ordinal, case-insensitive text comparison.
        /// </summary>
        public bool Equals(ServiceRecord value, bool ignoreTime) => Equals(value, StringComparison.OrdinalIgnoreCase, ignoreTime);

        /// <summary>
        /// Id is not compared, so a clone equals its source. string.Equals treats two nulls as
        /// equal but null and empty as different. A null value gives false.
        /// </summary>
        public bool Equals(
            ServiceRecord value,
            StringComparison comparisonType,
            bool ignoreTime)
        {
            return value != null && 
                string.Equals(Message, value.Message, comparisonType) && 
                string.Equals(Location, value.Location, comparisonType) && 
                Status == value.Status &&
                string.Equals(ProductModule, value.ProductModule, comparisonType) &&
                string.Equals(Source, value.Source, comparisonType) && 
                (ignoreTime || Registered == value.Registered) &&
                string.Equals(ErrorCode, value.ErrorCode, comparisonType);
        }
    }
}
