/*
 * Wraps a session catalog and its snapshot holders so that each member shown runs inside an
 * impersonation context. SessionImpersonationDecorator forwards session calls inside
 * CreateImpersonationContext, and Decorate wraps each snapshot holder in
 * SnapshotHolderImpersonatingDecorator with the same token creation policy. That holder decorator
 * forwards state and stream calls the same way, and wraps typed readers and writers in decorators
 * looked up per type in two static binder maps.
 */
using Ellavan.Spa.Common.CreationPolicyBinders;
using Ellavan.Spa.Common.Impersonation;
using Ellavan.Spa.Common.Sit.Catalog.Session;
using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;
using Ellavan.Spa.Utils;

namespace Ellavan.Spa.Common.Sit.Catalog.Decorator
{
	internal class SessionImpersonationDecorator : CatalogImpersonationDecorator< SnapshotKey, ISnapshotHolder >, ISession
	{
		/// <summary>
		/// The session goes to the base and is also kept here, because IsComplete and
		/// MarkAsComplete are ISession members called on it directly.
		/// </summary>
		public SessionImpersonationDecorator( ISession session, ICreationPolicy< ImpersonationToken > creationPolicy ) : base( session, creationPolicy ) { _session = session; }

		protected override ISnapshotHolder Decorate( ISnapshotHolder item ) {
			return new SnapshotHolderImpersonatingDecorator( item, tokenCreationPolicy );
		}

		public bool IsComplete() {
			using( CreateImpersonationContext() )
			{
				return _session.IsComplete( );
			}
		}

		public void MarkAsComplete() {
			using( CreateImpersonationContext() )
			{
				_session.MarkAsComplete( );
			}
		}

		private readonly ISession _session;
	}

	internal class SnapshotHolderImpersonatingDecorator : Impersonable, ISnapshotHolder
	{
		public SnapshotHolderImpersonatingDecorator( ISnapshotHolder snapshotHolder, ICreationPolicy< ImpersonationToken > creationPolicy ) : base( creationPolicy ) {
			_snapshotHolder = Throw.IfNullElseReturn( snapshotHolder, nameof( snapshotHolder ) );
		}

		public bool IsFullyWritten() {
			using( CreateImpersonationContext() )
			{
				return _snapshotHolder.IsFullyWritten( );
			}
		}

		public void MarkAsFullyWritten() {
			using( CreateImpersonationContext() )
			{
				_snapshotHolder.MarkAsFullyWritten( );
			}
		}

		public System.IO.Stream CreateRawReader() {
			using( CreateImpersonationContext() )
			{
				return _snapshotHolder.CreateRawReader( );
			}
		}

		public System.IO.Stream CreateRawWriter() {
			using( CreateImpersonationContext() )
			{
				return _snapshotHolder.CreateRawWriter( );
			}
		}

		public TReader GetReader< TReader >() {

			using( CreateImpersonationContext() )
			{
				// The policy registered for TReader must be an IContextCreationPolicy<TReader,
				// object[]> that accepts the inner reader and then the token policy in that order;
				// any other type makes the cast throw InvalidCastException.
				return ( (IContextCreationPolicy< TReader, object[] >)ReaderDecoratorCreationPolicyBinder.GetCreationPolicy< TReader >() ).Create( new object[] { _snapshotHolder.GetReader< TReader >(), tokenCreationPolicy } );
			}
		}

		public TWriter GetWriter< TWriter >() {
			using ( CreateImpersonationContext( ) )
			{
				return ( (IContextCreationPolicy< TWriter, object[] >)WriterDecoratorCreationPolicyBinder.GetCreationPolicy< TWriter >() ).Create( new object[] { _snapshotHolder.GetWriter< TWriter >(), tokenCreationPolicy } );
			}
		}

		/// <summary>
		/// Static, so one registration applies to every holder; readers and writers are looked up
		/// in separate maps.
		/// </summary>
		public static ICreationPolicyBinder ReaderDecoratorCreationPolicyBinder { get; } = new CreationPolicyBinderMap();
		public static ICreationPolicyBinder WriterDecoratorCreationPolicyBinder { get; } = new CreationPolicyBinderMap();

		private readonly ISnapshotHolder _snapshotHolder;
	}
}
