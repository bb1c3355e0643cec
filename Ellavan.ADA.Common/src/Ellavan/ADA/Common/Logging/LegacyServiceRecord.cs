using System;

namespace Ellavan.ADA.Common.Logging
{
	/// <summary>
	/// Binary-serialized shape of the old log file; renaming or retyping fields breaks reading
	/// existing files.
	/// </summary>
	[Serializable]
	public class LegacyServiceRecord
	{
		#region members
		private string message;
		private string location;
		private Ellavan.Auditing.Services.EllavanLogging.Status status;
		private ProductModule productModule;
		private string source;
		private DateTime registered;
		private string errorCode;
		private ChangeProviderType changeProvider;
		#endregion

		#region constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="LegacyServiceRecord"/> class.
		/// </summary>
		public LegacyServiceRecord()
		{
			Message = string.Empty;
			Location = string.Empty;
			// The parameterless default status is Warning, not a neutral value.
			Status = Ellavan.Auditing.Services.EllavanLogging.Status.Warning;
			ProductModule = Ellavan.ADA.Common.Logging.ProductModule.General;
			ChangeProviderType = Ellavan.ADA.Common.Logging.ChangeProviderType.Common;
			Source = string.Empty;
			// Set through the field because the Registered setter is private; every new record is
			// stamped with the current UTC time.
			this.registered = DateTime.UtcNow;
			ErrorCode = string.Empty;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LegacyServiceRecord"/> class.
		/// </summary>
		/// <param name="message">message</param>
		/// <param name="location">location</param>
		/// <param name="status">status</param>
		/// <param name="productModule">product module</param>
		/// <param name="source">source</param>
		/// <param name="errorCode">error code</param>
		public LegacyServiceRecord(string message, string location, Ellavan.Auditing.Services.EllavanLogging.Status status, ProductModule productModule, string source, string errorCode)
		{
			// Only Message is defaulted from null; other strings keep null, which makes Equals
			// throw on a null Location, Source or ErrorCode.
			Message = message ?? string.Empty;
			Location = location;
			Status = status;
			this.ProductModule = productModule;
			Source = source;
			this.registered = DateTime.UtcNow;
			ErrorCode = errorCode;
		}
		#endregion

		#region properties
		/// <summary>
		/// Service message
		/// </summary>
		public string Message
		{
			get { return this.message; }
			set { this.message = value; }
		}

		/// <summary>
		/// Location
		/// </summary>
		public string Location
		{
			get { return this.location; }
			set { this.location = value; }
		}

		/// <summary>
		/// Message state
		/// </summary>
		public Ellavan.Auditing.Services.EllavanLogging.Status Status
		{
			get { return this.status; }
			set { this.status = value; }
		}

		/// <summary>
		/// Product module which generated this exception.
		/// </summary>
		public ProductModule ProductModule
		{
			get { return this.productModule; }
			set { this.productModule = value; }
		}

		/// <summary>
		/// Error source
		/// </summary>
		public string Source
		{
			get { return this.source; }
			set { this.source = value; }
		}

		/// <summary>
		/// Time when message was logged
		/// </summary>
		public DateTime Registered
		{
			get { return this.registered; }
			private set { this.registered = value; }
		}

		/// <summary>
		/// Error code from AuditCoreMessages.cs 
		/// </summary>
		public string ErrorCode
		{
			get { return this.errorCode; }
			set { this.errorCode = value; }
		}

		/// <summary>
		/// Change Provider Type
		/// </summary>
		public ChangeProviderType ChangeProviderType
		{
			get { return this.changeProvider; }
			set { this.changeProvider = value; }
		}
		#endregion

		public LegacyServiceRecord Clone()
		{
			LegacyServiceRecord result = new LegacyServiceRecord();
			result.Message = Message;
			result.Location = Location;
			result.Status = Status;
			result.ProductModule = ProductModule;
			result.Source = Source;
			// ChangeProviderType is not copied, so a clone always has the constructor default
			// Common.
			result.Registered = Registered;
			result.ErrorCode = ErrorCode;
			return result;
		}

		#region Equals
		public bool Equals(LegacyServiceRecord value, bool ignoreTime)
		{
			// The short overload compares all strings ignoring case.
			return Equals(value, StringComparison.OrdinalIgnoreCase, ignoreTime);
		}
		public bool Equals(LegacyServiceRecord value, StringComparison comparisonType, bool ignoreTime)
		{
			// ChangeProviderType is not part of equality. With ignoreTime true, records logged at
			// different times still match.
			return Message.Equals(value.Message, comparisonType)
					&& Location.Equals(value.Location, comparisonType)
					&& this.Status == value.Status
					&& this.ProductModule == value.ProductModule
					&& Source.Equals(value.Source, comparisonType)
					&& (ignoreTime || this.Registered == value.Registered)
					&& ErrorCode.Equals(value.ErrorCode, comparisonType);
		}
		#endregion
	}
}
