/*
 * Defines the abstract data-contract base for retry settings. Every subtype must supply its own
 * equality, hash code and text form.
 */
using System.Runtime.Serialization;

namespace Ellavan.Common.Sit.OperationService.Configuration.Retry
{
	[DataContract(
		Name = "RetryOptions",
		Namespace = "sqla"
	)]
	public abstract class RetryOptions
	{
		public abstract override int GetHashCode();
		public abstract override bool Equals(object obj);
		public abstract override string ToString();
	}
}
