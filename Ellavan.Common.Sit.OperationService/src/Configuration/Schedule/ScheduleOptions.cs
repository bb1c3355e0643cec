/*
 * Defines the base of all schedule options. Each subclass must supply a class name, extra text
 * fields, equality and hashing, while ToString stays fixed here and frames the subclass text
 * between the name and the closing brace.
 */
using System.Text;
using System.Runtime.Serialization;

namespace Ellavan.Common.Sit.OperationService.Configuration.Schedule
{
	[DataContract(Name = "ScheduleOptions", Namespace = "sqla")]
	public abstract class ScheduleOptions
	{
		public abstract string ClassName { get; }

		public abstract void FillAdditionalProperties(StringBuilder builder);

		public abstract override int GetHashCode();

		public abstract override bool Equals(object obj);

		public ScheduleOptions(bool forceFirst)
		{
			this.ForceFirst = forceFirst;
		}

		[DataMember(Name = "ForceFirst")]
		public bool ForceFirst { get; protected set; }

		public sealed override string ToString()
		{
			var builder = new StringBuilder();
			builder.Append(this.ClassName).Append(" { ").Append("ForceFirst").Append(": ").Append(this.ForceFirst).Append(", ");
			this.FillAdditionalProperties(builder);
			return builder.Append('}').ToString();
		}
	}
}
