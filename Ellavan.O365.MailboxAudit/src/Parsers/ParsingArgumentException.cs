/*
 * An exception for a failed parse that records which input attribute caused it.
 */
using System;

namespace Ellavan.O365.MailboxAudit.Parsers
{
	public class ParsingArgumentException : Exception
	{
		public ParsingArgumentException(string message, string parameterName, Exception innerException = null) : base(message, innerException) 
		{
			ParameterName = parameterName;
		}
		
		/// <summary>
		/// For example, "Id is blank." with "Guid" reads "Id is blank. Argument name is 'Guid'."
		/// </summary>
		public override string Message => $"{base.Message} Argument name is '{ParameterName}'.";
		
		private readonly string ParameterName; 
	}
}
