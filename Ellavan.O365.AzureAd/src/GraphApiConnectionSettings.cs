using Ellavan.Common.AzureApi.Common;

namespace Ellavan.O365.AzureAd
{
    /// <summary>
    /// Contains transport settings for Graph API connections
    /// </summary>
    public sealed class GraphApiConnectionSettings : IGraphApiConnectionSettings
    {
        /// <summary>
        /// Groups operations default to a different API version than contacts and sign-ins.
        /// </summary>
        private GraphApiVersion graphApiVersion = (GraphApiVersion)11;
        private GraphApiVersion contactsGraphApiVersion = (GraphApiVersion)10;
        private GraphApiVersion signInsGraphApiVersion = (GraphApiVersion)10;

        /// <summary>
        /// Gets or sets the Graph API version for read/write gropus operations
        /// </summary>
        public GraphApiVersion GraphApiVersion
        {
            get => this.graphApiVersion;
            set => this.graphApiVersion = value;
        }

        /// <summary>
        /// Gets or sets the Graph API version for read/write contact operations
        /// </summary>
        public GraphApiVersion ContactsGraphApiVersion
        {
            get => this.contactsGraphApiVersion;
            set => this.contactsGraphApiVersion = value;
        }

        /// <summary>
        /// Gets or sets the Graph API version for read sign-ins operations
        /// </summary>
        public GraphApiVersion SignInsGraphApiVersion
        {
            get => this.signInsGraphApiVersion;
            set => this.signInsGraphApiVersion = value;
        }

        /// <summary>
        /// Gets default <see cref="T:Ellavan.O365.AzureAd.GraphApiConnectionSettings" /> object.
        /// </summary>
        public static GraphApiConnectionSettings Default() => new GraphApiConnectionSettings();
    }
}
