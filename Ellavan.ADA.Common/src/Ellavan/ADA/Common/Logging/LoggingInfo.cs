using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.Common.Logging
{
    /// <summary>
    /// Encapsulates logging context for service
    /// </summary>
    public class LoggingInfo
    {

        #region members

        /// <summary>
        /// Plain holder with no validation; every field starts at its type default, so Status is
        /// the first Status value until set.
        /// </summary>
        private Ellavan.Auditing.Services.EllavanLogging.Status status;
        private ProductModule productModule;
        private ChangeProviderType cType;
        /// <summary>
        /// No substitution happens in this class; the template is only carried to whoever formats
        /// the message.
        /// </summary>
        private string loggingTemplate;
        #endregion

        /// <summary>
        /// Status of message that will be logged
        /// </summary>
        public Ellavan.Auditing.Services.EllavanLogging.Status Status
        {
            get { return this.status; }
            set { this.status = value; }
        }

        /// <summary>
        /// Module/Policy/Provider type that the next message will be logged from
        /// This field IS of the type ProductModule instead of ModuleType, because it should not be 
        /// represented as Product Module + Policy,  just the Product Module
        /// </summary>
        public ProductModule ProductModule
        {
            get { return this.productModule; }
            set { this.productModule = value; }
        }

        /// <summary>
        /// Provider that the next message will be logged from; stays at the enum default until set.
        /// </summary>
        public ChangeProviderType ChangeProviderType
        {
            get { return this.cType; }
            set { this.cType = value; }
        }

        /// <summary>
        /// Logging template which will be substituted into log message
        /// </summary>
        public string LoggingTemplate
        {
            get { return this.loggingTemplate; }
            set { this.loggingTemplate = value; }
        }

    }
}
