// Added: lost from the tree; written from its caller (RenvatiaUpgraderFactory): runs the wrapped
// upgrade as the scope's account.
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.Impersonation;

namespace Ellavan.ADA.Workflow.Upgrade
{
    public class ImpersonatedUpgrader : IUpgrader
    {
        readonly IUpgrader _upgrader;
        readonly AccountInfo _accountInfo;

        public ImpersonatedUpgrader(IUpgrader upgrader, AccountInfo accountInfo)
        {
            _upgrader = upgrader;
            _accountInfo = accountInfo;
        }

        public void Upgrade()
        {
            using (IImpersonator impersonator = ImpersonationFactory.CreateImpersonator(_accountInfo.UserName, _accountInfo.Password))
            using (impersonator.ImpersonateContext())
            {
                _upgrader.Upgrade();
            }
        }
    }
}
