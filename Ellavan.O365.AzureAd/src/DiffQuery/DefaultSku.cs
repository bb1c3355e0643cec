/*
 * Parses the default SKU list from an embedded text resource, one SKU per line, using a new
 * converter on each call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ellavan.O365.AzureAd.Licensing;
using Ellavan.O365.AzureAd.Resources;
using Ellavan.O365.AzureAd.Snapshot;
using System.Diagnostics;

namespace Ellavan.O365.AzureAd.DiffQuery
{
    public class DefaultSku
    {
        public static IEnumerable<Sku> GetDefaultSkuReader()
        {
            var skuList = new List<Sku>();
            var skuConverter = new SkuObjectTextConverter(AzureLicenseManager.Create());
            using (var reader = new StringReader(TechnicalResources.DefaultSku))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    try
                    {
                        // A line that fails to convert is traced as a warning and skipped, and a
                        // null result is dropped, so one bad line does not stop the rest. A
                        // resource with no parsable lines gives an empty list.
                        Sku parsedSku = skuConverter.ConvertFromString(line);
                        if (parsedSku != null)
                            skuList.Add(parsedSku);
                    }
                    catch (Exception exc)
                    {
                        Trace.TraceWarning("DefaultSkuParser error: Cannot parse line '{0}' with error '{1}'", line ?? String.Empty, exc.ToString());
                    }
                }
            }
            return skuList;
        }
    }
}
