/*
 * Ties an object id and a principal id to a Permissions value and stores the three as a
 * three-column CSV line. ConvertToCsv writes Permissions as an unsigned 64-bit number and
 * ConvertFromCsv parses it back with ulong.Parse. ToString shows the enum's text form for reading.
 */
using System.Text;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using static Ellavan.Spa.Common.CsvHelper;

namespace Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection
{
    /// <summary>
    /// Entity for effective permission with link to principal applied
    /// </summary>
    internal class EffectivePrincipalPermission
    {
        private readonly int objectId;

        private readonly int principalId;

        private readonly Permissions permissions;

        /// <summary>
        /// The itemId argument is stored as ObjectId.
        /// </summary>
        public EffectivePrincipalPermission(int itemId, int principalId, Permissions permissions)
        {
            objectId = itemId;
            this.principalId = principalId;
            this.permissions = permissions;
        }

        public int ObjectId => objectId;

        public int PrincipalId => principalId;

        public Permissions Permissions => permissions;

        private static readonly string csvHeader;

        static EffectivePrincipalPermission()
        {
            csvHeader = Ellavan.Spa.Common.CsvHelper.Join(new[]
            {
                nameof(ObjectId),
                nameof(PrincipalId),
                nameof(Permissions)
            });
        }

        /// <summary>
        /// Produces text such as "ObjectId: 7, PrincipalId: 3, Permissions: &lt;enum text&gt;, "
        /// with a separator after the last pair as well. The enum is printed through its own
        /// ToString rather than as a number, so this text is not the CSV form.
        /// </summary>
        public override string ToString()
        {
            return new StringBuilder(nameof(ObjectId))
                .Append(": ")
                .Append(ObjectId)
                .Append(", ")
                .Append(nameof(PrincipalId))
                .Append(": ")
                .Append(PrincipalId)
                .Append(", ")
                .Append(nameof(Permissions))
                .Append(": ")
                .Append(Permissions)
                .Append(", ")
                .ToString();
        }

        public static string ConvertToCsv(EffectivePrincipalPermission instance)
        {
            string[] args = new string[3];
            args[0] = instance.ObjectId.ToString();
            args[1] = instance.PrincipalId.ToString();
            // Writing the number rather than a name lets ConvertFromCsv restore any value,
            // including one that is not a single named member.
            args[2] = ((ulong)instance.Permissions).ToString();
            
            return Ellavan.Spa.Common.CsvHelper.Join(args);
        }

        public static EffectivePrincipalPermission ConvertFromCsv(string csv)
        {
            string[] data = Ellavan.Spa.Common.CsvHelper.Split(csv, 3);
            
            // ulong.Parse throws on negative or non-numeric text, and the cast back to Permissions
            // does not check the value.
            return new EffectivePrincipalPermission(int.Parse(data[0]), int.Parse(data[1]), (Permissions)ulong.Parse(data[2]));
        }

        public static string Header => csvHeader;
    }
}
