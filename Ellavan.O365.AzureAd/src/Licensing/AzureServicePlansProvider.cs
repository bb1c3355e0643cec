/*
 * Builds a lookup of Azure service plans from comma-separated text, one plan per line in the form
 * Guid,string id,name, and answers the base class's lookups by string id or by Guid from that
 * collection. Loading happens entirely inside the private constructor, so a provider returned by
 * either CreateFrom already holds every line that parsed. Blank lines are skipped, and lines that
 * fail to parse are traced and dropped. A missing file gives a provider with an empty collection
 * instead of an error.
 */
using Ellavan.Auditing.Services.Lists;
using System;
using System.Diagnostics;
using System.IO;

namespace Ellavan.O365.AzureAd.Licensing
{
    class AzureServicePlansProvider : AzureLicensedUnitProvider<AzureServicePlan>
    {
        private readonly AzureServicePlanCollection _servicePlans = new AzureServicePlanCollection();

        private AzureServicePlansProvider(Stream data)
        {
            LoadProvidedData(data);
        }

        public static AzureServicePlansProvider CreateFrom(Stream data)
        {
            return new AzureServicePlansProvider(data);
        }

        public static AzureServicePlansProvider CreateFrom(string filename)
        {
            if(!File.Exists(filename))
            {
                Trace.TraceWarning("AzureServicePlansProvider.CreateFrom: file {0} was not found. Default services cover will be used", filename);
                // An empty stream makes LoadProvidedData read nothing, so every later lookup runs
                // against an empty collection.
                return new AzureServicePlansProvider(new MemoryStream());
            }
            // The file can be closed when the using block ends because the constructor has already
            // read it to the end.
            using (var file = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var result = new AzureServicePlansProvider(file);
                return result;
            }
        }

        #region private methods

        private void LoadProvidedData(Stream data)
        {
            var reader = new StreamReader(data);
            // Rewinding lets a stream that was already read or written load from its start;
            // setting Position needs a seekable stream and throws NotSupportedException otherwise.
            data.Position = 0;
            while(!reader.EndOfStream)
            {
                string line = reader.ReadLine();

                if (!String.IsNullOrEmpty(line))
                {
                    // An exception from parsing or adding drops only this line, and loading goes
                    // on with the next one.
                    try
                    {
                        AzureServicePlan lusd = ParseLine(line);
                        _servicePlans.Add(lusd);
                    }
                    catch
                    {
                        Trace.TraceWarning("AzureServicePlansProvider.CreateFrom(filename): Unable to parse line {0}", line);
                    }
                }
            }
        }

        private static AzureServicePlan ParseLine(string line)
        {
            // Example: "<guid>,planA,Plan A" splits into three items; a name containing a comma
            // gives four items and is rejected, and a first field that Guid.Parse cannot read
            // throws FormatException, which the caller also catches.
            var items = line.Split(new []{','});
            if (items.Length != 3)
            {
                throw new ArgumentException("The line must be in the format ServiceId,ServicePlanId,Name", line);
            }

            return new AzureServicePlan()
                {
                    Id = Guid.Parse(items[0]),
                    StringId = items[1],
                    Name = items[2]
                };
        }

        #endregion

        protected override AzureServicePlan FindById(string sku)
        {
            return _servicePlans[sku];
        }

        protected override AzureServicePlan FindById(Guid sku)
        {
            return _servicePlans[sku];
        }
    }
}
