// Part of Ellavan.Vma.Common, missing from the tree and written from its callers (176, 177): the
// licence of VMA auditing, read through 028's licence helpers (no licence stored: refused).
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.LicenseHelper;
using Ellavan.Vma.Common.Configurations;

namespace Ellavan.Vma.Common
{
    public interface ILicenseManager
    {
        bool CheckLicense();
        string Type { get; }
        int DaysLeft { get; }
        bool Trial { get; }
    }

    public class LicenseManager : ILicenseManager
    {
        private readonly AuditCoreHelpers.LicenseHelper.LicenseManager _license;

        public LicenseManager()
        {
            _license = new AuditCoreHelpers.LicenseHelper.LicenseManager(CollectorConfigStorePaths.CollectorId);
        }

        /// <summary>The licence is read from the store the factory serves; the server given names it.</summary>
        public LicenseManager(IConfigServer configServer) : this()
        {
        }

        public bool CheckLicense() => new LicenseVerifier().CheckLicense(CollectorConfigStorePaths.CollectorId);

        public string Type => _license.Type;

        public int DaysLeft => _license.GetDaysLeft;

        public bool Trial => _license.Trial;
    }
}
