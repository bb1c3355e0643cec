namespace Ellavan.Spa.Services.SpaServiceHost.HostManagement
{
    /// <summary>
    /// This class stores the instance of this class in context of duplex channel
    /// </summary>
    internal class HostManagementParams
    {
        /// <summary>
        /// The one command provider that operations reaching the management service will use.
        /// </summary>
        private readonly HostManagementCommandProvider m_CommandProvider;

        public HostManagementParams(HostManagementCommandProvider commandProvider)
        {
            m_CommandProvider = commandProvider;
        }

        public HostManagementCommandProvider CommandProvider
        {
            get { return m_CommandProvider; }
        }
    }
}
