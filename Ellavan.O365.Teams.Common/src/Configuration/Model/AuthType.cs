namespace Ellavan.O365.Teams.Common.Configuration.Model
{
    /// <summary>
    /// How an account signs in: user name and password, or an application identity.
    /// </summary>
    public enum AuthType
    {
        Basic,
        App,
        /// <summary>The account (user name and password) form, as the scope item reader names it.</summary>
        GlobalAdmin = Basic
    }
}
