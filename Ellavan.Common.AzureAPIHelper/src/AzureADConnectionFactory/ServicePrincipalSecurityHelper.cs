/*
 * Derives a service principal name from a GUID and a password string from that name.
 */
using System;
using System.Text;

namespace Ellavan.Common.AzureApiHelper.AzureADConnectionFactory
{
    public static class ServicePrincipalSecurityHelper
    {
        public static string CreateServiceSpn(Guid guid)
        {
            // Format N gives 32 hex digits, so the name has 33 characters.
            return "N" + guid.ToString("N");
        }

        public static string CreateServicePrincipalPassword(string ellavanSpn)
        {
            byte[] array = Encoding.UTF8.GetBytes(ellavanSpn);
            for (int i = 0; i < array.Length; i++)
            {
                // Each UTF-8 byte is XORed with 37 and the result is Base64-encoded; 33 bytes give
                // 44 characters.
                array[i] = (byte)(array[i] ^ 37);
            }
            return Convert.ToBase64String(array);
        }
	}
}
