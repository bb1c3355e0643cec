/*
 * Holds an immutable link from a level id and a principal id to an object id, and converts it to
 * and from one CSV line of three integer fields. ConvertToCsv, ConvertFromCsv and Header share the
 * order level, principal, object, so a change to one must be mirrored in the others.
 */
using System;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.SiteCollection
{
    internal class PrincipalPermission
    {
        public PrincipalPermission(int levelId, int principalId, int spoObjectId)
        {
            _levelId = levelId;
            _principalId = principalId;
            _spoObjectId = spoObjectId;
        }

        private readonly int _levelId;
        public int LevelId => _levelId;

        private readonly int _principalId;
        public int PrincipalId => _principalId;

        private readonly int _spoObjectId;
        public int SpoObjectId => _spoObjectId;

        #region Csv
        public static string ConvertToCsv(PrincipalPermission obj)
        {
            return CsvHelper.Join(new[]
            {
                obj.LevelId.ToString(),
                obj.PrincipalId.ToString(),
                obj.SpoObjectId.ToString()
            });
        }

        public static PrincipalPermission ConvertFromCsv(string csv)
        {
            var fields = CsvHelper.Split(csv, 3);

            // Each field goes through int.Parse, which throws on empty or non-numeric text, so no
            // field may be left blank.
            return new PrincipalPermission(int.Parse(fields[0]), int.Parse(fields[1]), int.Parse(fields[2]));
        }

        private static readonly string _header = CsvHelper.Join(new[]
        {
            nameof(LevelId),
            nameof(PrincipalId),
            nameof(SpoObjectId)
        });

        public static string Header => _header;
        #endregion
    }
}
