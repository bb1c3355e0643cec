/*
 * Base class for handlers that turn a Command into a DataResponse. The public CreateResponse only
 * forwards to the abstract CreateResponseCore. Lifetime defaults to Singleton, and Dispose does
 * nothing unless a subclass overrides it.
 */
using System;
using System.Threading;
using Ellavan.AuditCore;

namespace Ellavan.Common.Messaging
{
    public abstract class CommandHandler : IDisposable
    {
        protected abstract DataResponse CreateResponseCore( Command command, CancellationToken cancellationToken );

        public DataResponse CreateResponse( Command command, CancellationToken cancellationToken )
        {
            return CreateResponseCore( command, cancellationToken );
        }
       
        public virtual Lifetime Lifetime
        {
            get
            {
                return Lifetime.Singleton;
            }
        }

        public virtual void Dispose()
        {
        }
    }
}
