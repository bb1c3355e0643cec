/*
 * Holds one integer upgrade timeout behind a plain get and set property.
 */
using Ellavan.Common;

namespace Ellavan.ADA.Workflow.Upgrade
{
    public class UpgradeSettings
    {
        int _updateTimeoutSec;

        public int UpgradeTimeoutSec
        {
            get { return _updateTimeoutSec; }
            set { _updateTimeoutSec = value; }
        }
    }
}
