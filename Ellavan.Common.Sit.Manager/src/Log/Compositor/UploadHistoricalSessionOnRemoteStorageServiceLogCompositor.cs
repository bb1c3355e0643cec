/*
 * Joins ILog components, the ILog imported from UploadHistoricalSessionOnRemoteStorageService,
 * into one ILog. Any other ILog members are implemented by OperationServiceCoreLogCompositorBase.
 * This class adds only the remote-storage upload failure, which it relays with its session key and
 * exception through ExecuteActionForAllComponents.
 */
using Ellavan.Common.Sit.Sessions.ContainerSessions;
using System;

namespace Ellavan.Common.Sit.Manager.Log.Compositor
{
    using static Ellavan.Common.Sit.Manager.OperationService.Container.UploadHistoricalSessionOnRemoteStorageService;
    internal class UploadHistoricalSessionOnRemoteStorageServiceLogCompositor :
        OperationServiceCoreLogCompositorBase<ILog>, ILog
    {
        public UploadHistoricalSessionOnRemoteStorageServiceLogCompositor(params ILog[] components)
            : base(components)
        {
        }

        public void UploadHistoricalSessionOnRemoteStorageFailed( SessionKey sessionKey, Exception e )
        {
            ExecuteActionForAllComponents( c => c.UploadHistoricalSessionOnRemoteStorageFailed( sessionKey, e ) );
        }
    }
}
