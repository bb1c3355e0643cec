using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.O365.AzureAd.Workflow
{
    internal static class RealTimeProviderHelper
    {
        /// <summary>
        /// Joins the GUIDs with ':', and an empty collection gives an empty string.
        /// </summary>
        internal static string GetStringFromGuidICollection(ICollection<Guid> e)
        {
            return !e.Any()
                ? String.Empty
                : String.Join(":", e.Select(n => n.ToString()).ToArray());
        }

        internal static ICollection<Guid> GetGuidICollectionFromString(string e)
        {
            // Splits on the ':' used above (and on ','), so the output of GetStringFromGuidICollection
            // is parsed back here. An element that is not a GUID throws FormatException.
            return string.IsNullOrEmpty(e)
                ? new List<Guid>()
                : e.Split(':', ',').Select(n => new Guid(n)).ToList();
        }
    }
}
