/*
 * Holds one immutable record that ties an object id and a principal id to a Permissions value, and
 * converts it to and from a single CSV line. ConvertToCsv, ConvertFromCsv and Header all use the
 * same three-field order: object id, principal id, permissions. Changing the order in one of them
 * means changing it in the other two. ToString gives a readable name-value form for diagnostics
 * and plays no part in the CSV round trip.
 */
using System;
using System.Text;
using Ellavan.Spa.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.SiteCollection
{
    internal class EffectivePrincipalPermission
    {
        public EffectivePrincipalPermission(int objectId, int principalId, Permissions permissions)
        {
            _objectId = objectId;
            _principalId = principalId;
            _permissions = permissions;
        }

        private readonly int _objectId;
        public int ObjectId => _objectId;

        private readonly int _principalId;
        public int PrincipalId => _principalId;

        private readonly Permissions _permissions;
        public Permissions Permissions => _permissions;

        public override string ToString()
        {
            // The builder starts with the first property name, and each later Append chain adds ":
            // value, ", so the text ends with a trailing ", ", for example "ObjectId: 4,
            // PrincipalId: 9, Permissions: ..., ".
            var stringBuilder = new StringBuilder(nameof(ObjectId));

            return stringBuilder.Append(": ")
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
        #region Csv
        public static string ConvertToCsv(EffectivePrincipalPermission obj)
        {
            // Permissions is written as its numeric value through a ulong cast, not as its enum
            // name, so a combined flag value stays one number that ulong.Parse in ConvertFromCsv
            // reads back.
            return CsvHelper.Join(new[]
            {
                obj.ObjectId.ToString(),
                obj.PrincipalId.ToString(),
                ((ulong) obj.Permissions).ToString()
            });
        }

        public static EffectivePrincipalPermission ConvertFromCsv(string csv)
        {
            // int.Parse and ulong.Parse throw FormatException on non-numeric text, so a malformed
            // line fails instead of producing a default record.
            var fields = CsvHelper.Split(csv, 3);

            return new EffectivePrincipalPermission(int.Parse(fields[0]), int.Parse(fields[1]),
                (Permissions)ulong.Parse(fields[2]));
        }

        private static readonly string _header = CsvHelper.Join(new[]
        {
            nameof(ObjectId),
            nameof(PrincipalId),
            nameof(Permissions)
        });

        public static string Header => _header;
        #endregion
    }
}
