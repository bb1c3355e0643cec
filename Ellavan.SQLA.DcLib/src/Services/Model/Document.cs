/*
 * Abstract base for service model documents, holding a timestamp fixed at construction.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.SQLA.DcLib.Services.Model
{
	[DataContract]
	public abstract class Document
	{
		public Document(DateTime ts)
		{
			TimeStamp = ts;
		}

		public DateTime TimeStamp { get; }
	}
}
