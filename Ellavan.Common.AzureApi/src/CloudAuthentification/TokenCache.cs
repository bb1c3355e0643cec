/*
 * Caches authentication results under a key built from the authority, user, password, certificate
 * content and client ID. It fetches a new result through GraphAPIAuthentificator when no entry is
 * cached or the cached one expires within a given number of seconds. Both public GetToken
 * overloads fill in the default client ID and forward to the private overload, which does the
 * lookup, refresh and store under a lock on the dictionary. Concurrent callers on the same
 * instance therefore wait on one another, even during the network fetch. Instance returns one
 * static instance, and objects made with the public constructor keep their own separate caches.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;
using Ellavan.Common.AzureAd.Authentication;

namespace Ellavan.Common.AzureApi.CloudAuthentification
{
    class TokenCache
    {
        private Dictionary<string, AuthResult> _mTokens = new Dictionary<string, AuthResult>();
        private static readonly TokenCache MdInstance = new TokenCache();
        
        public TokenCache()
        {

        }

        public static TokenCache Instance()
        {
            return MdInstance;
        }


        private static string GetSecureString(SecureString secureString)
        {
            if (secureString == null)
                return string.Empty;

            var result = string.Empty;

            int length = secureString.Length;
            IntPtr sstrContent = Marshal.SecureStringToCoTaskMemUnicode(secureString);
            for (int i = 0; i < length; i++)
            {
                // Each UTF-16 code unit becomes its decimal value followed by "|", so "ab" yields
                // "97|98|"; this puts the secure string's content into the cache key.
                result = result + Marshal.ReadInt16(sstrContent, i * 2).ToString() + "|";
            }
            // Zeroes the unmanaged copy before freeing it, so the characters do not stay in freed
            // memory.
            Marshal.ZeroFreeCoTaskMemUnicode(sstrContent);
            return result;
        }

        private static string GetCacheKey(string authority, string username, string password, SecureString clientAssertionCertificate, string clientId)
        {
            var pass = GetSecureString(clientAssertionCertificate);
            // authority, username and clientId are lowercased so the key ignores their case, while
            // password is kept exactly as given; a null authority or username throws here. For
            // example, authority "A", user "U", no password, a null certificate and client "C"
            // give "a|u||c", and password "p" gives "a|u|p||c".
            var result = authority.ToLower() + "|" + username.ToLower() + "|" + (string.IsNullOrEmpty(password)? string.Empty:password+ "|") + pass + "|" + clientId.ToLower();
            return result;
        }


        public AuthResult GetToken(string authority, string username, string password, SecureString clientAssertionCertificate, TimeSpan callTimeout, 
            string deviceId, TimeSpan? cacheTimeout, string clientId = null, int timeBeforExpireInterval = CloudConnection.DefaultTimeBeforExpireInterval)
        {
            clientId = clientId ?? AzureAdAuthenticationSettings.DefaultClientId;
            
            return GetToken(authority, username, password, clientAssertionCertificate, timeBeforExpireInterval, 
                clientId, callTimeout, deviceId, cacheTimeout);
        }

        public AuthResult GetToken(string authority, string username, SecureString clientAssertionCertificate, TimeSpan callTimeout,
            string deviceId, TimeSpan? cacheTimeout, string clientId = null, int timeBeforExpireInterval = CloudConnection.DefaultTimeBeforExpireInterval)
        {
            clientId = clientId ?? AzureAdAuthenticationSettings.DefaultClientId;

            // Passing null as the password makes the private overload use the authenticator call
            // that takes no password.
            return GetToken(authority, username, null, clientAssertionCertificate, timeBeforExpireInterval,
                clientId, callTimeout, deviceId, cacheTimeout);
        }

        private AuthResult GetToken(string authority, string username, string password, SecureString clientAssertionCertificate, int timeBeforExpireInterval, 
            string clientId, TimeSpan callTimeout, string deviceId, TimeSpan? cacheTimeout)
        {
            clientId = clientId ?? AzureAdAuthenticationSettings.DefaultClientId;
            AuthResult authResult = null;

            lock (this._mTokens)
            {
                string key = GetCacheKey(authority, username, password, clientAssertionCertificate, clientId);

                if (_mTokens.ContainsKey(key))
                    authResult = _mTokens[key];

                // Refreshes when the token expires within timeBeforExpireInterval seconds. With 60
                // and ExpiresOn 12:00:30, a call at 11:59:45 compares 12:00:45 >= 12:00:30 and
                // fetches a new token.
                if (authResult == null || DateTime.Now.AddSeconds(timeBeforExpireInterval) >= authResult.ExpiresOn)
                {
                    // When cacheTimeout has a value it goes to the authenticator; otherwise the
                    // authenticator gets only the call timeout and the device ID.
                    GraphAPIAuthentificator authentificator = cacheTimeout.HasValue? 
                        new GraphAPIAuthentificator(authority, callTimeout, cacheTimeout.Value, deviceId) : 
                        new GraphAPIAuthentificator(authority, callTimeout, deviceId);
                    
                    AuthResult tok = null;
                    
                    if (string.IsNullOrEmpty(password))
                       tok = authentificator.GetToken(clientId, username, clientAssertionCertificate);
                    else
                        tok = authentificator.GetToken(clientId, username, password, clientAssertionCertificate);


                    // A non-null authResult was read from the dictionary, so its key exists and
                    // the indexer replaces the entry; Add would throw for an existing key.
                    if (authResult != null)
                        _mTokens[key] = tok;
                    else
                        _mTokens.Add(key, tok);
                    authResult = tok;
                }

                ClearCache();
            }

            return authResult;
        }

        private void ClearCache()
        {
            
        }
    }
}
