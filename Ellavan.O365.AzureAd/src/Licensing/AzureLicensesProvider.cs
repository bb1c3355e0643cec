/*
 * Builds the license catalog during construction by reading comma-separated lines of Guid, string
 * id and name into a license collection. Blank lines are skipped. Malformed lines are traced as
 * warnings and dropped. A missing file produces an empty catalog after a warning. Lookups then
 * reach the collection's indexers through the inherited Find methods.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Ellavan.O365.AzureAd.Licensing
{
    internal class AzureLicensesProvider : AzureLicensedUnitProvider<AzureLicense>
    {
        private readonly AzureLicenseCollection licenses = new AzureLicenseCollection();

        private AzureLicensesProvider(Stream stream)
        {
            Load(stream);
        }

        public static AzureLicensesProvider CreateFrom(Stream stream)
        {
            AzureLicensesProvider provider = new AzureLicensesProvider(stream);
            return provider;
        }

        public static AzureLicensesProvider CreateFrom(string filePath)
        {
            AzureLicensesProvider result;
            // A missing file is not treated as an error: an empty memory stream gives a provider
            // with no licenses.
            if (!File.Exists(filePath))
            {
                Trace.TraceWarning(l.mg(1794123072), filePath);
                AzureLicensesProvider emptyProvider = new AzureLicensesProvider(new MemoryStream());
                return emptyProvider;
            }
            // The file is opened read-only with shared read. Load finishes inside the constructor,
            // so the using block can close the stream as soon as the provider exists.
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                AzureLicensesProvider provider = new AzureLicensesProvider(stream);
                result = provider;
            }
            return result;
        }

        private void Load(Stream stream)
        {
            StreamReader reader = new StreamReader(stream);
            // Rewinds to the start, so a stream that was already read from still yields every
            // line. This needs a seekable stream, because setting Position on a non-seekable
            // stream throws NotSupportedException.
            stream.Position = 0L;
            while (!reader.EndOfStream)
            {
                string line = reader.ReadLine();
                if (!string.IsNullOrEmpty(line))
                {
                    // Exceptions such as a bad Guid or the wrong field count are caught per line,
                    // so one bad row does not stop the load. Duplicate ids raise nothing here; the
                    // collection skips them silently.
                    try
                    {
                        AzureLicense license = Parse(line);
                        licenses.Add(license);
                        continue;
                    }
                    catch
                    {
                        Trace.TraceWarning(l.mg(1794123070), line);
                    }
                }
            }
        }

        private static AzureLicense Parse(string line)
        {
            // Splits on every comma, so a name containing a comma gives more than three parts and
            // the line is rejected. For example, "x,y,Plan, Extra" splits into four fields and
            // throws. Fields are not trimmed, so spaces around the string id stay in the key.
            string[] parts = line.Split(',');
            if (parts.Length != 3)
            {
                throw new ArgumentException(l.mg(1794123032), line);
            }
            return new AzureLicense
            {
                Id = Guid.Parse(parts[0]),
                StringId = parts[1],
                Name = parts[2]
            };
        }

        protected override AzureLicense FindById(string stringId)
        {
            AzureLicense license = licenses[stringId];
            return license;
        }

        protected override AzureLicense FindById(Guid id)
        {
            AzureLicense license = licenses[id];
            return license;
        }
    }
}
