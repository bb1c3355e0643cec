/*
 * Represents an attempt run on demand rather than by the schedule. Each static factory returns a
 * new instance that copies the earlier fields, which moves the attempt from Planned to Started to
 * Finished. Every step carries forward the schedule attempt that preceded it.
 */
#pragma warning disable 1591
using System;
using System.Runtime.Serialization;
using System.Text;

namespace Ellavan.Common.Sit.OperationService.Attempts
{
	[DataContract( Name = "ForcedAttempt", Namespace = "sqla" )]
	public sealed class ForcedAttempt : Attempt
	{
		private readonly ScheduleAttempt m_previosScheduleAttempt;

		private ForcedAttempt( DateTime expectedStart, DateTime started, AttemptState state, OperationResult result, DateTime finished, ScheduleAttempt previousScheduleAttempt )
			: base( expectedStart, started, state, result, finished )
		{
			m_previosScheduleAttempt = previousScheduleAttempt;
			this.previousScheduleAttempt = previousScheduleAttempt;
		}

		/// <summary>
		/// This field is the one serialized and the one PreviousScheduleAttempt returns.
		/// Deserialization does not run the constructor, so it is filled from the wire.
		/// </summary>
		[DataMember( Name = "previousScheduleAttempt" )]
		private ScheduleAttempt previousScheduleAttempt;

		public override string ClassName
			=> GetType().Name;

		public override ScheduleAttempt PreviousScheduleAttempt
			=> previousScheduleAttempt;

		public override void FillAdditionalProperties( StringBuilder builder )
		{
			builder
				.Append( "previousScheduleAttempt: " )
				.Append( PreviousScheduleAttempt )
				.Append( ", " );
		}

		/// <summary>
		/// Stores the previous attempt's own PreviousScheduleAttempt, not the previous attempt
		/// itself. A null previousAttempt gives null. Started and Finished stay default(DateTime)
		/// until later steps set them.
		/// </summary>
		public static ForcedAttempt Schedule( DateTime expectedStart, Attempt previousAttempt )
		{
			return new ForcedAttempt
			(
				expectedStart,
				default( DateTime ),
				AttemptState.Planned,
				OperationResult.NotExecutedYet,
				default( DateTime ),
				previousAttempt?.PreviousScheduleAttempt
			);
		}

		/// <summary>
		/// Keeps ExpectedStart and the schedule link, and keeps Result as NotExecutedYet until
		/// Finish.
		/// </summary>
		public static ForcedAttempt Start( ForcedAttempt origin, DateTime started )
		{
			return new ForcedAttempt
			(
				origin.ExpectedStart,
				started,
				AttemptState.Started,
				OperationResult.NotExecutedYet,
				default( DateTime ),
				origin.PreviousScheduleAttempt
			);
		}

		/// <summary>
		/// Copies Started from origin, so origin should already have gone through Start.
		/// </summary>
		public static ForcedAttempt Finish( ForcedAttempt origin, OperationResult result, DateTime finished )
		{
			return new ForcedAttempt
			(
				origin.ExpectedStart,
				origin.Started,
				AttemptState.Finished,
				result,
				finished,
				origin.PreviousScheduleAttempt
			);
		}
	}
}
