/*
 * Links a team id to an owner id, both ints, with two-column CSV conversion and value equality, so
 * duplicate pairs can be detected in hashed collections.
 */
using System;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Entity.Common
{
    internal class TeamOwner : IEquatable<TeamOwner>
    {
        private readonly int _teamId;
        private readonly int _ownerId;

        public TeamOwner(int teamId, int ownerId)
        {
            _teamId = teamId;
            _ownerId = ownerId;
        }

        private static readonly string _header = CsvHelper.Join("\"TeamId\"", "\"OwnerId\"");

        public int TeamId => _teamId;
        public int OwnerId => _ownerId;

        public static string ConvertToCsv(TeamOwner target)
        {
            string[] records = new[] { target.TeamId.ToString(), target.OwnerId.ToString() };

            return CsvHelper.Join(records);
        }

        public static TeamOwner ConvertFromCsv(string csv)
        {
            string[] r = CsvHelper.Split(csv, 2);

            // int.Parse throws if either column is not an integer, so a malformed row fails
            // instead of producing zeros.
            return new TeamOwner(int.Parse(r[0]), int.Parse(r[1]));
        }

        public static string Header => _header;

        public bool Equals(TeamOwner other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return _teamId == other._teamId && _ownerId == other._ownerId;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact runtime type, so an instance of a derived type never equals a
            // TeamOwner.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((TeamOwner)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying by 397 makes (1,2) and (2,1) hash differently: 397^2 gives 399 while
                // 794^1 gives 795. unchecked lets large ids wrap instead of throwing.
                return (_teamId * 397) ^ _ownerId;
            }
        }
    }
}
