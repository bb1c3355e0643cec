/*
 * Represents the absence of a schedule, named "none", carrying only the base ForceFirst flag.
 */
using System.Text;
using System.Runtime.Serialization;

namespace Ellavan.Common.Sit.OperationService.Configuration.Schedule
{
	[DataContract(Name = "NoScheduleOptions", Namespace = "sqla")]
	public sealed class NoScheduleOptions : ScheduleOptions
	{
		public NoScheduleOptions(bool forceFirst)
			: base(forceFirst)
		{
		}

		public override string ClassName
		{
			get { return "none"; }
		}

		public override void FillAdditionalProperties(StringBuilder builder)
		{
		}

		/// <summary>
		/// Any NoScheduleOptions equals any other and null gives false, so the constant hash below
		/// stays consistent.
		/// </summary>
		public override bool Equals(object obj)
		{
			object options = obj;

			return options is NoScheduleOptions;
		}

		public override int GetHashCode()
		{
			return -1;
		}
	}
}
