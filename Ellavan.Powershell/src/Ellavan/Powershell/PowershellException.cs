/*
 * Defines a sealed, serializable exception that carries a string error identifier alongside the
 * usual message and inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.Powershell
{
	/// <summary>
	/// Generic powershell exception class
	/// </summary>
	[Serializable]
	public sealed class PowershellException:Exception,ISerializable
	{
		/// <summary>
		/// Starts as an empty string, so the constructor taking only a message and inner exception
		/// leaves it empty rather than null.
		/// </summary>
		public string ErrorID = string.Empty;

		public PowershellException(string ErrorID)
		{
			this.ErrorID = ErrorID;
		}
		public PowershellException(string ErrorID,	string message) :	base(message)
		{
			this.ErrorID = ErrorID;
		}

		public PowershellException(string message, Exception innerException) : base(message, innerException)
		{
		}

		public PowershellException(string ErrorID, string message, Exception innerException): base(message, innerException)
		{
			this.ErrorID = ErrorID;
		}

		private PowershellException(SerializationInfo info, StreamingContext context)	:	base(info, context)
		{

		}
	}
}
