using System;

using Common.Logging;
using Ellavan.Utils;

namespace Ellavan.O365.Spa.AzureApi
{
    /// <summary>
    /// Options that customize behavior of request token
    /// </summary>
    public class TokenRequestOptions
    {
        
        /// <summary>
        /// Both TimeSpan fields default to TimeSpan.Zero until a value is set.
        /// </summary>
        private TimeSpan minGapBeforeExpiration;
        /// <summary>
        /// Defines the time gap before token expires when the new token should be requested
        /// </summary>
        public TimeSpan MinGapBeforeExpiration 
        { 
            get { 
                TimeSpan result=this.minGapBeforeExpiration;
                return result; 
            } set { 
                this.minGapBeforeExpiration=value; 
            } 
        }
        
        private TimeSpan requestTimeout;
        /// <summary>
        /// Request timeout applied while requesting new token
        /// </summary>
        public TimeSpan RequestTimeout 
        { 
            get { 
                return this.requestTimeout; 
            } set { 
                this.requestTimeout=value; 
            } 
        }

        /// <summary>
        /// Null until set; the property is a plain field wrapper with no fallback.
        /// </summary>
        private IErrorHandler errorHandler;
        /// <summary>
        /// Error handler
        /// </summary>
        public IErrorHandler ErrorHandler
        {
            get { 
                return this.errorHandler; 
            }
            set {
                this.errorHandler = value;
            }
        }

        /// <summary>
        /// Held separately from RequestTimeout; nothing here keeps the two timeouts in step.
        /// </summary>
        private RequestOptions webRequestOptions;
        /// <summary>
        /// Request options
        /// </summary>
        public RequestOptions WebRequestOptions
        {
            get
            {
                return this.webRequestOptions;
            }
            set
            {
                this.webRequestOptions = value;
            }
        }

        private readonly string authEndpoint;
        /// <summary>
        /// Azure Active Directory authentication endpoint
        /// </summary>
        public string AuthEndpoint { 
            get {
                return this.authEndpoint;
            } 
        }

        /// <summary>
        /// Set AuthEndpoint in the constructor
        /// </summary>
        public TokenRequestOptions(string authEndpoint) {
            // Only set here, so the token endpoint stays the same for the life of this options
            // object. No check is made, so null or empty is stored as given.
            this.authEndpoint = authEndpoint;
        }        
    }
}
