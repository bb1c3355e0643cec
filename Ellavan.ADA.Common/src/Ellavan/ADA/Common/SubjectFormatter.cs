/*
 * Turns subjects into text by passing their network info to an injected formatter, so the output
 * depends entirely on that formatter. The collection overload concatenates every subject's network
 * info in input order and formats it in one call.
 */
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using System.Collections.Generic;

namespace Ellavan.ADA.Common
{
  public class SubjectFormatter : IFormatter<Subject>
  {
    private IFormatter<IEnumerable<NetworkInfo>> _networkInfoFormatter;

    public SubjectFormatter(IFormatter<IEnumerable<NetworkInfo>> formatter)
    {
      _networkInfoFormatter = formatter;
    }

    public string Format(Subject item)
    {
      return _networkInfoFormatter.Format(item.NetworkInfo);
    }

    public string Format(IEnumerable<Subject> subjects)
    {
      List<NetworkInfo> allNetworkInfo = new List<NetworkInfo>();
      foreach(var subject in subjects)
      {
        // Duplicates across subjects are kept; no deduplication happens here.
        allNetworkInfo.AddRange(subject.NetworkInfo);
      }

      return _networkInfoFormatter.Format(allNetworkInfo);
    }
  }
}
