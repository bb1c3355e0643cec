/*
 * Holds a numeric id plus three strings and converts them to and from a four-column CSV line.
 * Header fixes the column order as Id, PrincipalName, PrincipalSid, DomainFQDN, and both
 * converters follow that order.
 */
using static Ellavan.Spa.Common.CsvHelper;

namespace Ellavan.O365.Spa.Sit.Snapshot.Entity.Common
{
    internal class WindowsActiveDirectoryPrincipalSource
    {
        private readonly int id;

        private readonly string principalName;

        private readonly string principalSid;

        private readonly string domainFQDN;

        /// <summary>
        /// The strings are stored as passed, including null or empty values. Id is the only typed
        /// member, so it is the one column whose parse can fail on read.
        /// </summary>
        public WindowsActiveDirectoryPrincipalSource(int id, string principalName, string principalSid, string domainFQDN)
        {
            this.id = id;
            this.principalName = principalName;
            this.principalSid = principalSid ;
            this.domainFQDN = domainFQDN;
        }

        public int Id => id;

        public string PrincipalName => principalName;

        public string PrincipalSid => principalSid;

        public string DomainFQDN => domainFQDN;

        private static readonly string csvHeader;

        static WindowsActiveDirectoryPrincipalSource()
        {
            csvHeader = Ellavan.Spa.Common.CsvHelper.Join(new[]
            {
                nameof(Id),
                nameof(PrincipalName),
                nameof(PrincipalSid),
                nameof(DomainFQDN),
            });
        }

        /// <summary>
        /// Each array slot must match its Header position. Only Id needs converting; the three
        /// strings go to Join unchanged.
        /// </summary>
        public static string ConvertToCsv(WindowsActiveDirectoryPrincipalSource instance)
        {
            string[] args = new string[4];
            args[0] = instance.Id.ToString();
            args[1] = instance.PrincipalName;
            args[2] = instance.PrincipalSid;
            args[3] = instance.DomainFQDN;

            return Ellavan.Spa.Common.CsvHelper.Join(args);
        }

        public static WindowsActiveDirectoryPrincipalSource ConvertFromCsv(string csv)
        {
            // Requests four fields. data[0] goes through int.Parse, which throws FormatException
            // if that column is not a whole number.
            string[] data = Ellavan.Spa.Common.CsvHelper.Split(csv, 4);

            return new WindowsActiveDirectoryPrincipalSource(
                int.Parse(data[0]),
                data[1],
                data[2],
                data[3]);
        }

        public static string Header => csvHeader;
    }
}
