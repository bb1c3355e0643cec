/*
 * Holds one permission grant as three integer ids (a level, a principal and an object) and
 * converts it to and from a single CSV row. ConvertToCsv writes the fields in the order level,
 * principal, object. ConvertFromCsv reads them back by the same positions, so both orders must
 * change together.
 */
using System;


using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Entity.SiteCollection
{
    internal class PrincipalPermission
    {
        public PrincipalPermission(int levelId, int principalId, int spoObjectId)
        {
            this.LevelId = levelId;
            this.PrincipalId = principalId;
            this.SpoObjectId = spoObjectId;
        }

        public int LevelId { get; }
        public int PrincipalId { get; }
        public int SpoObjectId { get; }

        public static string ConvertToCsv(PrincipalPermission instance)
        {
            string[] forCsv =
            {
                instance.LevelId.ToString(),
                instance.PrincipalId.ToString(),
                instance.SpoObjectId.ToString()
            };

            return CsvHelper.Join(forCsv);
        }

        public static PrincipalPermission ConvertFromCsv(string instance)
        {
            // int.Parse throws on any field that is not a valid Int32, such as an empty or
            // non-numeric field.
            var items = CsvHelper.Split(instance, totalItems: 3);
            return new PrincipalPermission(
                int.Parse(items[0]),
                int.Parse(items[1]),
                int.Parse(items[2]));
        }
    }
}
