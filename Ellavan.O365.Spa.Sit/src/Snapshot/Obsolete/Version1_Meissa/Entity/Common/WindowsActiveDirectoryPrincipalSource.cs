/*
 * Holds one Windows Active Directory principal entry, a numeric id plus name, SID and domain FQDN
 * strings, and converts it to and from a four-field CSV line in constructor order.
 */
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.Common
{
    class WindowsActiveDirectoryPrincipalSource
    {
        public WindowsActiveDirectoryPrincipalSource(int id, string principalName, string principalSid, string domainFqdn)
        {
            Id = id;
            PrincipalName = principalName;
            PrincipalSid = principalSid;
            DomainFQDN = domainFqdn;
        }

        public int Id { get; }
        public string PrincipalName { get;  }
        public string PrincipalSid { get; }
        public string DomainFQDN { get; }

        public static string ConvertToCsv(WindowsActiveDirectoryPrincipalSource entry)
        {
            string[] parts = new string[]
            {
                entry.Id.ToString(),
                entry.PrincipalName,
                entry.PrincipalSid,
                entry.DomainFQDN,
            };

            return CsvHelper.Join(parts);
        }

        public static WindowsActiveDirectoryPrincipalSource ConvertFromCsv(string content)
        {
            // Reads four parts from the same positions ConvertToCsv writes. Only the id is parsed,
            // so a non-numeric first field throws; the three strings are taken as they are.
            string[] parts = CsvHelper.Split(content, numberOfParts: 4);

            return new WindowsActiveDirectoryPrincipalSource(id: int.Parse(parts[0]), principalName: parts[1], principalSid: parts[2], domainFqdn: parts[3]);
        }
    }
}
