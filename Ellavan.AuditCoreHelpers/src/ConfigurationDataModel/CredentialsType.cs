namespace Ellavan.AuditCoreHelpers.ConfigurationDataModel
{
    /// <summary>
    /// Distinguishes credentials that belong to an account from credentials that belong to an
    /// application.
    /// </summary>
    public enum CredentialsType
    {
        Account,
        Application,

        /// <summary>
        /// 102's names. A user name and password (also sent as basic authentication) are an
        /// account's credentials, an application account an application's: aliases. An
        /// application signing in with a certificate, and the account the collector itself runs
        /// under, stand nowhere above: new values.
        /// </summary>
        UserCredential = Account,
        Basic = Account,
        ApplicationAccount = Application,
        CertificateBased,
        CurrentUser,

        /// <summary>
        /// 114's name (MailboxPermissionsWorkflowManager): credentials with which no Microsoft Graph
        /// connection is opened. It stands nowhere above: a new value.
        /// </summary>
        EWS,

        /// <summary>
        /// 113's names: a user name and password (classic, the default sign-in) are an account's
        /// credentials, modern authentication an application's. Aliases.
        /// </summary>
        Classic = Account,
        Default = Account,
        Modern = Application
    }
}
