/*
 * Forwards each snapshot holder call to the inner holder inside an impersonation context from the
 * Impersonable base. Typed readers and writers are also wrapped. Their wrapper comes from static
 * binder maps keyed by reader or writer type, which are given the inner object and the token
 * policy. Those maps are shared by all instances, so a wrapper type that is registered once
 * applies to every decorated holder.
 */
using System.IO;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.CreationPolicyBinder;
using Ellavan.Common.Sit.Impersonation;

namespace Ellavan.Common.Sit.Sessions.SnapshotHolder.Decorator
{
    internal class SnapshotHolderImpersonatingDecorator : Impersonable, ISnapshotHolder
    {
        /// <summary>
        /// These are static, so registrations on these binders are process-wide and affect every
        /// instance.
        /// </summary>
        private static readonly ICreationPolicyBinder readerDecoratorCreationPolicyBinder =
            new CreationPolicyBinderMap();

        private static readonly ICreationPolicyBinder writerDecoratorCreationPolicyBinder =
            new CreationPolicyBinderMap();

        private readonly ISnapshotHolder snapshotHolder;

        public SnapshotHolderImpersonatingDecorator(
            ISnapshotHolder snapshotHolder, ICreationPolicy<ImpersonationToken> impersonationTokenCreationPolicy)
            : base(impersonationTokenCreationPolicy)
        {
            this.snapshotHolder = Throw.IfNullElseReturn(snapshotHolder, nameof(snapshotHolder));
        }

        public static ICreationPolicyBinder ReaderDecoratorCreationPolicyBinder => readerDecoratorCreationPolicyBinder;

        public static ICreationPolicyBinder WriterDecoratorCreationPolicyBinder => writerDecoratorCreationPolicyBinder;

        public bool IsFullyWritten()
        {
            using (CreateImpersonationContext())
            {
                return snapshotHolder.IsFullyWritten();
            }
        }

        public void MarkAsFullyWritten()
        {
            using (CreateImpersonationContext())
            {
                snapshotHolder.MarkAsFullyWritten();
            }
        }

        public TReader GetReader<TReader>()
        {
            using (CreateImpersonationContext())
            {
                // The inner reader is taken under impersonation. The creation policy bound to
                // TReader then receives the array {inner reader, token policy} so that it can
                // build a reader which impersonates too.
                return ReaderDecoratorCreationPolicyBinder
                    .GetCreationPolicy<TReader>()
                    .Create(new object[] {snapshotHolder.GetReader<TReader>(), tokenCreationPolicy});
            }
        }

        public TWriter GetWriter<TWriter>()
        {
            using (CreateImpersonationContext())
            {
                // This mirrors GetReader, using the writer binder and the inner writer.
                return WriterDecoratorCreationPolicyBinder
                    .GetCreationPolicy<TWriter>()
                    .Create(new object[] {snapshotHolder.GetWriter<TWriter>(), tokenCreationPolicy});
            }
        }

        public Stream CreateRawReader()
        {
            using (CreateImpersonationContext())
            {
                // Only opening the stream runs under impersonation, because the context ends when
                // this method returns. Later reads on the stream happen outside it.
                return snapshotHolder.CreateRawReader();
            }
        }

        public Stream CreateRawWriter()
        {
            using (CreateImpersonationContext())
            {
                return snapshotHolder.CreateRawWriter();
            }
        }
    }
}
