/*
 * Holds the timing, state and result of one run of an operation and is written and read with the
 * data contract serializer. Setters are private, so only the constructor or deserialization fills
 * the properties. Subclasses supply ClassName, PreviousScheduleAttempt and
 * FillAdditionalProperties, and the sealed ToString uses all three.
 */
#pragma warning disable 1591
using System;
using System.Runtime.Serialization;
using System.Text;

namespace Ellavan.Common.Sit.OperationService.Attempts
{
	/// <summary>
	/// The KnownType entries let the serializer read a ForcedAttempt, RetryAttempt or
	/// ScheduleAttempt through a member typed as Attempt.
	/// </summary>
	[DataContract( Name = "Attempt", Namespace = "sqla" )]
	[KnownType( typeof ( ForcedAttempt ) )]
	[KnownType( typeof ( RetryAttempt ) )]
	[KnownType( typeof ( ScheduleAttempt ) )]
	public abstract class Attempt
	{
		[DataMember( Name = "ExpectedStart" )]
		public DateTime ExpectedStart { get; private set; }

		[DataMember( Name = "Started" )]
		public DateTime Started { get; private set; }

		[DataMember( Name = "State" )]
		public AttemptState State { get; private set; }

		[DataMember( Name = "Result" )]
		public OperationResult Result { get; private set; }

		[DataMember( Name = "Finished" )]
		public DateTime Finished { get; private set; }

		public abstract string ClassName { get; }
		public abstract ScheduleAttempt PreviousScheduleAttempt { get; }

		protected Attempt( DateTime expectedStart, DateTime started, AttemptState state, OperationResult result, DateTime finished )
		{
			ExpectedStart = expectedStart;
			Started = started;
			State = state;
			Result = result;
			Finished = finished;
		}

		/// <summary>
		/// Sealed so every subclass gets the same layout. The trailing ", " after Finished lets
		/// subclass fields follow directly, as in "ForcedAttempt{ExpectedStart: …, Finished: …,
		/// previousScheduleAttempt: …, }".
		/// </summary>
		public sealed override string ToString()
		{
			var builder = new StringBuilder();

			builder
				.Append( ClassName )
				.Append( "{" )
				.Append( "ExpectedStart: " )
				.Append( ExpectedStart )
				.Append( ", " )
				.Append( "Started: " )
				.Append( Started )
				.Append( ", " )
				.Append( "State: " )
				.Append( State )
				.Append( ", " )
				.Append( "Result: " )
				.Append( Result )
				.Append( ", " )
				.Append( "Finished: " )
				.Append( Finished )
				.Append( ", " );

			FillAdditionalProperties( builder );

			return builder
				.Append( '}' )
				.ToString();
		}

		/// <summary>
		/// Called by ToString before the closing brace, so each appended field should end with ",
		/// ".
		/// </summary>
		public abstract void FillAdditionalProperties( StringBuilder builder );
	}
}
