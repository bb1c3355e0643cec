/*
 * Holds one permission row of three integer ids, a level, a principal and an object, and converts
 * it to and from a three-field CSV line.
 */
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.SiteCollection
{
    class PrincipalPermission
    {
        public PrincipalPermission(int levelId, int principalId, int spoObjectId)
        {
            LevelId = levelId;
            PrincipalId = principalId;
            SpoObjectId = spoObjectId;
        }

        public int LevelId { get; }
        public int PrincipalId { get; }
        public int SpoObjectId { get; }

        public static string ConvertToCsv(PrincipalPermission entry)
        {
            string[] parts = new string[]
            {
                entry.LevelId.ToString(),
                entry.PrincipalId.ToString(),
                entry.SpoObjectId.ToString(),
            };

            return CsvHelper.Join(parts);
        }

        public static PrincipalPermission ConvertFromCsv(string content)
        {
            // Field order must match ConvertToCsv: level, principal, object. For a line written
            // from ids 5, 12 and 40, parts 0 to 2 parse back to those same values; any non-numeric
            // part makes int.Parse throw.
            string[] parts = CsvHelper.Split(content, numberOfParts: 3);

            return new PrincipalPermission(levelId: int.Parse(parts[0]), principalId: int.Parse(parts[1]), spoObjectId: int.Parse(parts[2]));
        }
    }
}
