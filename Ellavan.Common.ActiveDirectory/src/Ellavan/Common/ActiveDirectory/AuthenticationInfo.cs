using System.Security;

namespace Ellavan.Common.ActiveDirectory
{
    /// <summary>
    /// Authentication Info used to authenticate LDAP or other connections.
    /// <para>
    /// If <see cref="NeedToAuthenticate" /> is <c>True</c> and <see cref="Username"/> and <see cref="Password"/>
    /// are not <c>null</c>, then the connection will try to be authenticated for the provided username and password.
    /// </para>
    /// <para>
    /// If <see cref="NeedToAuthenticate" /> is <c>False</c>, then the <c>Default</c> authentication info instance
    /// should be used. <see cref="Username"/> and <see cref="Password"/> are <c>null</c> so the connection will
    /// be authenticated for the context's username and password.
    /// </para>
    /// </summary>
    public class AuthenticationInfo
    {
        #region .Ctor

        /// <summary>
        /// Initializes a new instance of AuthenticationInfo with the specified parameters.
        /// </summary>
        /// <param name="username">
        /// The username to use for the connection.
        /// </param>
        /// <param name="password">
        /// The password to use for the connection.
        /// </param>
        /// <remarks>
        /// When created this will set <see cref="NeedToAuthenticate"/> to <c>True</c>.
        /// </remarks>
        public AuthenticationInfo(string username, SecureString password)
        {
            // Username and password are stored as given, with no null check, so NeedToAuthenticate
            // can be true while either value is null.
            NeedToAuthenticate = true;
            Username = username;
            Password = password;
        }

        /// <summary>
        /// Initializes a new instance of AuthenticationInfo.
        /// </summary>
        /// <remarks>
        /// When created this will set <see cref="NeedToAuthenticate"/> to <c>False</c>.
        /// </remarks>
        private AuthenticationInfo()
        {
            // Username and Password stay null here. Only the shared Default instance is built this
            // way, because the constructor is private.
            NeedToAuthenticate = false;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Get's the default AuthenticationInfo for when authentication is not required.
        /// </summary>
        public static readonly AuthenticationInfo Default = new AuthenticationInfo();

        /// <summary>
        /// Get whether authentication is needed.
        /// </summary>
        public bool NeedToAuthenticate {get;}

        /// <summary>
        /// Get the username.
        /// </summary>
        public string Username {get;}

        /// <summary>
        /// Get the password.
        /// </summary>
        public SecureString Password {get;}

        #endregion
    }
}
