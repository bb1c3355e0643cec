/*
 * Supplies version numbers. Major and minor come from the executing assembly's version, which is
 * read once and then cached, while the EMC pair is copied from EMCVersionConstants.
 */
using System.Reflection;
using EllaVan.ChangeReporterProviderInterfaces;

namespace EllaVan.Shared.ChangeReporterProvider
{
    public class ProductVersionImpl : IProductVersion
    {
        /// <summary>
        /// The EMC values are copied from the constants when an instance is created.
        /// </summary>
        private readonly int emcMajorVersion = EMCVersionConstants.MajorVersion;
        private readonly int emcMinorVersion = EMCVersionConstants.MinorVersion;
        private System.Version _exeVersion;
        
        public int MajorVersion
        {
            get
            {
                return ExeVersion.Major;
            }
        }

        public int MinorVersion
        {
            get
            {
                return ExeVersion.Minor;
            }
        }

        public int EMCMajorVersion
        {
            get
            {
                return emcMajorVersion;
            }
        }

        public int EMCMinorVersion
        {
            get
            {
                return emcMinorVersion;
            }
        }
        private System.Version ExeVersion
        {
            get
            {
                // The version is read on first access and reused afterward. GetExecutingAssembly
                // returns the assembly that contains this class.
                if (_exeVersion == null)
                {
                    _exeVersion = Assembly.GetExecutingAssembly().GetName().Version;
                }

                return _exeVersion;
            }
        }
        
    }
}
