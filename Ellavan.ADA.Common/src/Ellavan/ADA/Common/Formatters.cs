/*
 * Formats network information as text. NetworkInfoExistenseFormatter reports "defined" only when
 * the sequence has at least one entry and none of them IsEmpty, and "unknown" otherwise;
 * NetworkInfoFormatter joins whichever of the workstation and MAC are present.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.EllaVanLists.Auditing;
using Ellavan.Auditing.Processing;
using Ellavan.AuditCore.Node.Audit;

namespace Ellavan.ADA.Common
{
    public class NetworkInfoExistenseFormatter : IFormatter<IEnumerable<NetworkInfo>>
    {
        public const string NotDefined = "unknown";
        public const string Defined = "defined";

        public string Format(IEnumerable<NetworkInfo> item)
        {
            // Count() walks the whole sequence and the loop walks it again, so item is enumerated
            // twice.
            var formattedResult = item.Count() > 0 ? Defined : NotDefined;
            foreach (var networkInfo in item)
            {
                if (networkInfo.IsEmpty())
                {
                    formattedResult = NotDefined;
                    break;
                }
            }
            return formattedResult;
        }
    }

    public class NetworkInfoFormatter : IFormatter<NetworkInfo>
    {
        public string Format(NetworkInfo item)
        {
            var items = new List<string>();
            if (!string.IsNullOrEmpty(item.Workstation))
            {
                items.Add(item.Workstation);
            }
            if (!string.IsNullOrEmpty(item.MAC))
            {
                items.Add(string.Format("MAC={0}",item.MAC));
            }

            // Workstation "WS1" with MAC "AA" gives "WS1, MAC=AA", a MAC alone gives "MAC=AA", and
            // neither gives an empty string.
            if (items.Count > 0)
                return string.Join(", ", items.ToArray());

            return string.Empty;
  
        }
    }
}
