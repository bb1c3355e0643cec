using Ellavan.Common.Services;

namespace Ellavan.ADA.Common
{
    /// <summary>
    /// Аргументы, передаваемые Media Agent'у, которому необходимо проиндексировать директорию AD
    /// </summary>
    public class AdArguments : AnalyzerArguments
    {
        /// <summary>
        /// Both modes are set only by the parser's early returns. In those modes no container IDs
        /// are filled in.
        /// </summary>
        private bool removeServiceMode;

        private bool auditMode;

        /// <summary>
        /// Gets or sets a value indicating whether the service removal mode is requested.
        /// </summary>
        public bool IsRemoveServiceMode
        {
            get { return this.removeServiceMode; }
            set { this.removeServiceMode = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether indexing required only to get AD-auditing status.
        /// </summary>
        public bool IsAuditMode
        {
            get { return this.auditMode; }
            set { this.auditMode = value; }
        }
    }
}
