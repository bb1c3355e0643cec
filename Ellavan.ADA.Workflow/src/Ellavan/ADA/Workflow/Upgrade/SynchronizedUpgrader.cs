/*
 * Wraps another IUpgrader so its Upgrade runs inside a SingleInstance created for the given id,
 * calling MakeSingleInstance with the configured wait first and disposing the instance when the
 * wrapped upgrade returns or throws.
 */
using System;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.Workflow.Upgrade
{
    public class SynchronizedUpgrader:IUpgrader
    {
        readonly string _instanceId;
        readonly TimeSpan _waitOneTimeSpan;
        readonly IUpgrader _upgrader;

        public SynchronizedUpgrader(IUpgrader upgrader, string instanceId, TimeSpan waitOneTimeSpan)
        {
            _upgrader = upgrader;
            _instanceId = instanceId;
            _waitOneTimeSpan = waitOneTimeSpan;
        }

        public void Upgrade()
        {
            using (var singleInstance = new SingleInstance(_instanceId))
            {
                singleInstance.MakeSingleInstance(_waitOneTimeSpan);
                _upgrader.Upgrade();
            }
        }
    }
}
