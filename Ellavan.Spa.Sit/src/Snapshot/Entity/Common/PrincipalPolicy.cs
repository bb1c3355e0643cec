// Current snapshot entity, joined from its Obsolete/Version1_Alcyone copy (same fields and CSV form).
using System;
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;
using Ellavan.Spa.Sit.Snapshot.Entity.Enums;

namespace Ellavan.Spa.Sit.Snapshot.Entity.Common
{
    /// <summary>
    /// Immutable user policy record stored as Id, PrincipalId, WebAppId, OperateAsSystem, Zone,
    /// Name.
    /// </summary>
    internal class PrincipalPolicy
    {
        private readonly int _id;
        private readonly int _principalId;
        private readonly int _webAppId;
        private readonly bool _operateAsSystem;
        private readonly Zone _zone;
        private readonly string _name;

        public int Id => _id;

        public int PrincipalId => _principalId;

        public int WebAppId => _webAppId;

        public bool OperateAsSystem => _operateAsSystem;

        public Zone Zone => _zone;

        public string Name => _name;

        public PrincipalPolicy(int id, int principalId, int webAppId, bool operateAsSystem,
            Zone zone, string name)
        {
            _id = id;
            _principalId = principalId;
            _webAppId = webAppId;
            _operateAsSystem = operateAsSystem;
            _zone = zone;
            _name = name;
        }

        /// <summary>
        /// Name comes last here, unlike the other records, and Zone is written as its integer
        /// value.
        /// </summary>
        internal static string ConvertToCsv(PrincipalPolicy data)
        {
            string[] items =
            {
                data.Id.ToString(),
                data.PrincipalId.ToString(),
                data.WebAppId.ToString(),
                data.OperateAsSystem.ToString(),
                ((int) data.Zone).ToString(),
                data.Name
            };
            return CsvHelper.Join(items);
        }

        /// <summary>
        /// Field positions must stay in step with ConvertToCsv; the Zone cast accepts any integer
        /// without checking it is defined, and a bool field other than "True" or "False" throws.
        /// </summary>
        internal static PrincipalPolicy ConvertFromCsv(string data)
        {
            string[] items = CsvHelper.Split(data, 6);
            return new PrincipalPolicy(
                int.Parse(items[0]),
                int.Parse(items[1]),
                int.Parse(items[2]),
                bool.Parse(items[3]),
                (Zone) int.Parse(items[4]),
                items[5]
            );
        }
    }
}
