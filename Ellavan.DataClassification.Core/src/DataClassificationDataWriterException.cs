/*
 * These are the exception types raised by the reader and writer wrappers. Both copy the wrapped
 * exception's message and keep it as the inner exception, and the writer exception also records
 * which operation failed.
 */
using System;

namespace Ellavan.DataClassification.Core
{

	/// <summary>
	/// Whatever a wrapped reader call threw, rewrapped by DataClassificationDataReader.
	/// </summary>
	public class DataClassificationDataReaderException : Exception
	{
		public DataClassificationDataReaderException(Exception exc) : base(exc.Message, exc)
		{
		}
	}

	public class DataClassificationDataWriterException : Exception
	{
		private readonly ErrorType m_type;

		/// <summary>
		/// Unspecified is what untagged calls use; Open and ReadDatabaseVersion mark the two writer
		/// operations that pass an explicit tag.
		/// </summary>
		public enum ErrorType
		{
			Unspecified = 0,
			Open,
			ReadDatabaseVersion
		}

		public DataClassificationDataWriterException(Exception exc, ErrorType type = ErrorType.Unspecified) : base(exc.Message, exc)
		{
			m_type = type;
		}

		public ErrorType Type
		{
			get
			{
				return m_type;
			}
		}
	}

}
