/*
 * Holds one team's integer id, name, url, email and string team identifier, and converts it to and
 * from a five-column CSV row whose column order matches Header.
 */
using System.Text;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Data.Entities;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Entity.Common
{
    public class Team
    {
        private readonly int _id;
        private readonly string _name;
        private readonly string _url;
        private readonly string _email;
        private readonly string _teamId;

        /// <summary>
        /// The last argument backs TeamId, and its position differs from the CSV column order.
        /// </summary>
        public Team(int id, string name, string url, string email, string sharePointOnlineId)
        {
            _id = id;
            _name = name;
            _url = url;
            _teamId = sharePointOnlineId;
            _email = email;
        }

        public int Id => _id;
        public string Name => _name;
        public string Url => _url;
        public string TeamId => _teamId;
        public string TeamEmail => _email;

        public override string ToString()
        {
            return
                new StringBuilder("{").Append("\"Id\"").Append(":").Append(Id).Append(",")
                    .Append("\"Name\"").Append(":").Append(Name).Append(",")
                    .Append("\"Url\"").Append(":").Append(Url).Append(",")
                    .Append("\"TeamId\"").Append(":").Append(TeamId).Append(",")
                    .Append("\"TeamEmail\"").Append(":").Append(TeamEmail).Append(",").Append('}').ToString();
        }

        private static readonly string _header = CsvHelper.Join("\"Id\"", "\"Name\"", "\"Url\"", "\"TeamId\"", "\"TeamEmail\"");

        /// <summary>
        /// Id is the only non-string field; the other values are passed to CsvHelper.Join
        /// unchanged.
        /// </summary>
        public static string ConvertToCsv(Team target)
        {
            int v1 = target.Id;
            string[] records = new[] { v1.ToString(), target.Name, target.Url , target.TeamId, target.TeamEmail };

            return CsvHelper.Join(records);
        }

        public static Team ConvertFromCsv(string csv)
        {
            // Asks CsvHelper.Split for five fields; int.Parse throws if the first one is not an
            // integer.
            string[] r = CsvHelper.Split(csv, 5);

            int id = int.Parse(r[0]);

            // Columns 3 and 4 are swapped here because the constructor takes email before the team
            // id, while the CSV stores TeamId before TeamEmail.
            return new Team(id, r[1], r[2], r[4], r[3]);
        }

        public static string Header => _header;
    }
}
