/*
 * Turns each given file name into an event-file entry through the supplied converter and returns
 * them in input order, dropping names for which the converter returns null.
 */
using System.Collections.Generic; 
namespace Ellavan.ADA.Common.EventFileEngine
{
    public class EllaVanFileConvertationManager
    {
        public static List<EllaVanEventFile> ConvertFiles(IEnumerable<string> files, IEllaVanFileConverter converter)
        {
            List<EllaVanEventFile> result = new List<EllaVanEventFile>(); 
            foreach (string filename in files)
            {
                if (converter.ConvertToEllaVanFile(filename) == null)
                    continue;
                result.Add(converter.ConvertToEllaVanFile(filename));
            }
            return result;
        }

    }
}
