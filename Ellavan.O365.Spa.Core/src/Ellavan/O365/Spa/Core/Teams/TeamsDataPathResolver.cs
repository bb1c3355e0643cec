/*
 * Wraps the registry-based data path resolver and places the short-term data path inside a Teams
 * subfolder, returning every other path unchanged.
 */
using System;
using System.IO;

using Ellavan.Common.DataPathResolver;

namespace Ellavan.O365.Spa.Core.Teams
{
	public class TeamsDataPathResolver : IDataPathResolver
	{
		IDataPathResolver _prototype;

		public TeamsDataPathResolver()
		{
			_prototype = RegistryDataPathResolver.CreateInstance();
		}

		/// <summary>
		/// Gives the same result as ResolveDataPath for the short-term path.
		/// </summary>
		public String GetBaseDataPath()
		{
			string path = Path.Combine(_prototype.ResolveDataPath(WellKnownDataPath.ShortTerm), TeamsProductInfoConsts.TeamsShortTermFolder);
			return path;
		}

		public String ResolveDataPath(String pathToResolve)
		{
			var dataPath = _prototype.ResolveDataPath(pathToResolve);
			if (pathToResolve == WellKnownDataPath.ShortTerm)
			{
				dataPath = Path.Combine(dataPath, TeamsProductInfoConsts.TeamsShortTermFolder);
			}
			return dataPath;
		}
	}
}
