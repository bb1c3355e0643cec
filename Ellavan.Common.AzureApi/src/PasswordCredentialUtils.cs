/*
 * Builds password credentials with a key ID, a validity window that starts at the current UTC
 * time, and a secret value that is either supplied or generated from 32 cryptographically random
 * bytes.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography;
using Ellavan.Common.AzureApi.GraphAPI.Models;
using Ellavan.Common.AzureApi.Resources;
using AzureApi.Strings;

namespace Ellavan.Common.AzureApi
{
    public class PasswordCredentialUtils
    {
        public static PasswordCredential GenerateRandomCredentials(TimeSpan passwordAge)
        {
            var keyId = Guid.NewGuid();
            // A fresh GUID is used as the key ID for each call.
            return CreateCredentials(keyId, passwordAge, GenerateRandomValue());
        }

        /// <summary>
        /// Lets the caller keep a known key ID while still receiving a new random secret.
        /// </summary>
        public static PasswordCredential GenerateRandomCredentials(Guid keyId, TimeSpan passwordAge)
        {
            return CreateCredentials(keyId, passwordAge, GenerateRandomValue());
        }

        public static PasswordCredential CreateCredentials(
            Guid keyId,
            TimeSpan passwordAge,
            string value)
        {
            DateTime startDate;
            DateTime endDate;

            PasswordCredential passwordCredential = new PasswordCredential()
            {
                keyId = keyId.ToString(AppStrings.GuidFormat)
            };

            var currentDate = DateTime.UtcNow;
            startDate = currentDate;
            passwordCredential.startDate = startDate.ToString(AppStrings.ZuluDateTimeFormat);

            // The end date is the start plus passwordAge; for example, 30 days gives an endDate
            // exactly 30 days after startDate. A negative age puts the end before the start, and a
            // result past DateTime.MaxValue throws.
            endDate = startDate + passwordAge;
            passwordCredential.endDate = endDate.ToString(AppStrings.ZuluDateTimeFormat);

            passwordCredential.value = value;

            return passwordCredential;
        }

        public static string GenerateRandomValue()
        {
            try
            {
                RNGCryptoServiceProvider RNG = new RNGCryptoServiceProvider();

                byte[] random = new byte[32];
                RNG.GetBytes(random);

                // 32 bytes encode to a 44-character Base64 string that ends in one padding
                // character.
                return Convert.ToBase64String(random);
            }
            catch(Exception ex)
            {
                // The original exception is only traced; the thrown exception carries a generic
                // resource message and no inner exception.
                Trace.TraceError(AppStrings.UnexpectedError + ex.ToString());
                throw new Exception(AzureAPIResources.AzureUnexpectedError);
            }
        }
    }
}
