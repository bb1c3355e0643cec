/*
 * Builds a signed client assertion in JWT form: a header naming RS256 and the certificate hash, a
 * payload that names the client as issuer and subject for a tenant-specific audience, and a
 * signature the certificate makes over the first two parts. GetClientAssertion calls GetHeader,
 * GetPayload and GetSignature in that order. The header and payload are serialized with
 * DataContractJsonSerializer, and all three parts go through Base64Encoder before being joined
 * with dots. Each assertion is valid for TokenValidityTime, counted from the moment its payload is
 * built.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Ellavan.Common.AzureAd.Authentication;

namespace Ellavan.Common.AzureApi.CloudAuthentification
{
    public static class JwtHelper
    {
        /// <summary>
        /// Lifetime written into exp, counted from the nbf time of the same payload.
        /// </summary>
        private static readonly TimeSpan TokenValidityTime = TimeSpan.FromMinutes(60);
        /// <summary>
        /// Epoch for exp and nbf; its kind is unspecified, and DateTime subtraction ignores kind,
        /// so seconds are counted as if this were midnight UTC.
        /// </summary>
        private static readonly DateTime UnixBaseDate = new DateTime(1970, 1, 1, 0, 0, 0);

        public static string GetClientAssertion(string tenant, string client_id, ICertificate certificate,string authEndpoint)
        {
            string header = GetHeader(certificate);
            string payload = GetPayload(tenant, client_id, authEndpoint);
            string msg = header + "." + payload;
            // The certificate signs exactly the encoded header and payload joined by one dot,
            // which is the same text that opens the returned string.
            string signature = GetSignature(msg, certificate);
            string clientAssertion = header + "." + payload + "." + signature;
            return clientAssertion;
        }

        /// <summary>
        /// The DataMember names set the JSON keys, so renaming a property does not change the
        /// output, but changing a Name does.
        /// </summary>
        [DataContract]
        private sealed class JwtHeader
        {
            [DataMember(Name = "alg")]
            public string Alg { get; set; }


            [DataMember(Name = "typ")]
            public string Type { get; set; }


            [DataMember(Name = "x5t")]
            public string X5t { get; set; }
        }

        [DataContract]
        private sealed class JwtPayload
        {
            [DataMember(Name = "aud")]
            public string Audience { get; set; }


            [DataMember(Name = "exp")]
            public long ValidTo { get; set; }


            [DataMember(Name = "iss")]
            public string Issuer { get; set; }


            [DataMember(Name = "jti")]
            public string JwtId { get; set; }


            [DataMember(Name = "nbf")]
            public long ValidFrom { get; set; }


            [DataMember(Name = "sub")]
            public string Subject { get; set; }
        }

        private static string GetHeader(ICertificate cert)
        {
            JwtHeader header = new JwtHeader
            {
                Alg = "RS256",
                Type = "JWT"
            };
            // x5t holds the certificate hash, passed through the same encoder as the three JWT
            // parts.
            header.X5t = Encode(cert.CertificateInfo.CertHash);
            string encodedHeader = Encode(JsonSerialize(header));
            return encodedHeader;
        }


        private static string GetPayload(string tenant, string clientId, string authEndpoint)
        {
            DateTime now = DateTime.UtcNow;
            // authEndpoint is a format string whose {0} receives the tenant, so "{0}/token" with
            // tenant "t1" gives "t1/token"; a template without {0} ignores the tenant.
            JwtPayload payload = new JwtPayload
            {
                Audience = string.Format(authEndpoint, tenant),
                Issuer = clientId
            };
            // A fresh GUID on each call gives every assertion its own jti.
            payload.JwtId = Guid.NewGuid().ToString();
            payload.Subject = clientId;
            payload.ValidFrom = ConvertToUnixTime(now);
            // Both times come from the same now, so exp minus nbf is always 3600 seconds.
            payload.ValidTo = ConvertToUnixTime(now + TokenValidityTime);
            string encodedPayload = Encode(JsonSerialize(payload));
            return encodedPayload;
        }

        private static string GetSignature(string msg, ICertificate cert)
        {
            string signature = Encode(cert.Sign(msg));
            return signature;
        }

        private static long ConvertToUnixTime(DateTime date)
        {
            // Convert.ToInt64 rounds the fractional seconds to the nearest whole number, with ties
            // going to even, so 1.5 s past the epoch becomes 2 and 2.5 s also becomes 2.
            return Convert.ToInt64((date - UnixBaseDate).TotalSeconds);
        }


        private static string Encode(byte[] content)
        {
            return Base64Encoder.Encode(content);
        }


        private static byte[] JsonSerialize<T>(T item)
        {
            byte[] output = null;
            using (MemoryStream memory = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(memory, item);
                // ToArray copies the bytes out before the using block disposes the stream.
                byte[] result = memory.ToArray();
                output = result;
            }
            return output;
        }


    }
}
