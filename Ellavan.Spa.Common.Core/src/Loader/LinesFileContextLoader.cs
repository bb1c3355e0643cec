/*
 * Loads a file's lines as a set of strings, with the file name as the context, leaving the reading
 * to ManagedObjectConfigurationHelper.LoadLines. Being a set, the result keeps no line order.
 */
using System.Collections.Generic;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Loader;

namespace Ellavan.Spa.Common.Core.Loader
{
	public class LinesFileContextLoader : IContextLoader<string,HashSet<string>>
	{
		public HashSet<string> Load( string filename )
		{
			var result=LoadCore( filename );
			return result;
		}

        private static HashSet<string> LoadCore(string filename)
        {
            var lines = ManagedObjectConfigurationHelper.LoadLines(filename);
            return lines;
        }
    }
}
