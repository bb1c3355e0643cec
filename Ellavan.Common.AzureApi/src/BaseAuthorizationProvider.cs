using System;
using System.Net;
using Ellavan.Common.NationalClouds;

namespace Ellavan.Common.AzureApi
{
    /// <summary>
    /// The class implements base request for Graph API authorization information.
    /// </summary>
    public abstract class BaseAuthorizationProvider
    {
        /// <summary>
        /// The authorization header name.
        /// </summary>
        protected const string AuthorizationHeader = "Authorization";

        /// <summary>
        /// The prefix before token.
        /// </summary>
        protected const string AuthPrefix = "Bearer ";

        /// <summary>
        /// Default for the time-before-expiry interval given to the constructor; the unit is not
        /// fixed by the code.
        /// </summary>
        public const int DefaultTimeBeforExpireInterval = 60;

        /// <summary>
        /// The time interval before token is expired.
        /// </summary>
        protected readonly int _timeBeforExpireInterval;

        /// <summary>
        /// The authorization timeout allows to inform user if something wrong during authorizing.
        /// </summary>
        protected readonly TimeSpan _timeout = DefaultTimeout;

        /// <summary>
        /// The interval between retry if authorization is unsuccessful.
        /// </summary>
        protected readonly TimeSpan? _retryTimeout = DefaultRetryTimeout;

        /// <summary>
        /// The default authorization request timeout.
        /// </summary>
        public static readonly TimeSpan DefaultTimeout = TimeSpan.FromMinutes(30);

        /// <summary>
        /// The default retry timeout.
        /// </summary>
        public static readonly TimeSpan? DefaultRetryTimeout = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseAuthorizationProvider"/> class.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        /// <param name="retryTimeout">The retry timeout.</param>
        /// <param name="timeBeforeExpireInterval">The time interval before token is expired.</param>
        protected BaseAuthorizationProvider()
            : this(DefaultTimeout, DefaultRetryTimeout, DefaultTimeBeforExpireInterval)
        {
        }

        protected BaseAuthorizationProvider(TimeSpan timeout, TimeSpan? retryTimeout, int timeBeforeExpireInterval)
        {
            _timeout = timeout;
            _retryTimeout = retryTimeout;
            _timeBeforExpireInterval = timeBeforeExpireInterval;
        }

        /// <summary>
        /// parse real address from request url
        /// Extracts the resource using a string.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns>the result</returns>
        protected static string ExtractResource(string url)
        {
            // The lowered copy is used only to find positions; the substring is cut from the
            // original so its case is kept.
            string urlLower = url.ToLower();
            var microsoftCom = urlLower.IndexOf(_OfficeConstParams.COMMA);
            // If the first marker is absent, IndexOf gives -1 and the search for the second marker
            // starts at index 1.
            var index = urlLower.IndexOf(_OfficeConstParams.DOT, microsoftCom + 2);
            // When the second marker is not found, or only at position 0, the whole URL is
            // returned.
            if (index > 0)
            {
                return url.Substring(0, index);
            }

            return url;
        }
    }
}
