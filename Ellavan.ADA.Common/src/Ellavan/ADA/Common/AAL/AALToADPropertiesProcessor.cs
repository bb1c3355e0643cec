using System;
using System.Collections.Generic;
using Ellavan.ADA.Common.EllavanLists;

namespace Ellavan.ADA.Common
{
	/// <summary>
	/// Reads the AD-to-AAL mapping list of a domain (the same file CmdletToADChangeMapper loads,
	/// EllaVanObjectMappingFile.ADChangeMapping) and gives it in the forms AALWhoUpdater and EcrSnapshot look
	/// up. Each row is "adObjectType&lt;sep&gt;adProperty;aalEntry,aalEntry..." and each AAL entry is
	/// "[(prefixes)]cmdlet&lt;sep&gt;property"; the prefixes tell how its values are formatted. Keys are
	/// lower-cased as the callers look them up.
	/// </summary>
	public class AALToADPropertiesProcessor
	{
		private readonly Dictionary<string, List<string>> _adToAal = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, int> _adKeys = new Dictionary<string, int>();
		private readonly Dictionary<string, int> _aalObjects = new Dictionary<string, int>();
		private readonly Dictionary<string, int> _aalProps = new Dictionary<string, int>();
		private readonly Dictionary<string, string> _aalPrefixes = new Dictionary<string, string>();

		public AALToADPropertiesProcessor(string domainName)
		{
			string fileName = PropertyNamesProcessor.GetFilePathByExecModule(EllaVanObjectMappingFile.ADChangeMapping, domainName);
			foreach (KeyValuePair<string, string> row in new TxtFileReader(fileName).GetData(false))
			{
				string adKey = row.Key.Trim();
				List<string> aalEntries = new List<string>();
				foreach (string item in (row.Value ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				{
					string entry = item.Trim();
					string prefixes = string.Empty;
					if (entry.StartsWith("(") && entry.IndexOf(')') > 0)
					{
						prefixes = entry.Substring(0, entry.IndexOf(')') + 1);
						entry = entry.Substring(prefixes.Length);
					}
					if (entry.Length == 0)
						continue;
					aalEntries.Add(entry);
					string aalKey = entry.ToLower();
					_aalProps[aalKey] = 1;
					_aalPrefixes[aalKey] = prefixes;
					_aalObjects[TypePart(aalKey)] = 1;
				}
				Add(adKey, aalEntries);
				Add(TypePart(adKey), aalEntries);
			}
		}

		/// <summary>"cmdlet&lt;sep&gt;property" of every AAL entry in the list.</summary>
		public Dictionary<string, int> GetListOfAALPropsFromADAndAALMapper()
		{
			return new Dictionary<string, int>(_aalProps);
		}

		/// <summary>"cmdlet&lt;sep&gt;property" of every AAL entry, with its prefixes ("" when none).</summary>
		public Dictionary<string, string> GetListOfAALPropsPrefixesFromADAndAALMapper()
		{
			return new Dictionary<string, string>(_aalPrefixes);
		}

		/// <summary>The cmdlets the list names.</summary>
		public Dictionary<string, int> GetListOfAALObjectsFromADAndAALMapper()
		{
			return new Dictionary<string, int>(_aalObjects);
		}

		/// <summary>The AD keys of the list: each "type&lt;sep&gt;property" and each type alone.</summary>
		public Dictionary<string, int> GetListOfADKeysFromADAndAALMapper()
		{
			return new Dictionary<string, int>(_adKeys);
		}

		/// <summary>The AAL entries mapped to an AD object type or "type&lt;sep&gt;property"; empty when none.</summary>
		public List<string> MapADAndAALProps(string adKey)
		{
			List<string> result;
			return adKey != null && _adToAal.TryGetValue(adKey, out result) ? new List<string>(result) : new List<string>();
		}

		private void Add(string adKey, List<string> aalEntries)
		{
			if (adKey.Length == 0)
				return;
			_adKeys[adKey.ToLower()] = 1;
			List<string> list;
			if (!_adToAal.TryGetValue(adKey, out list))
				_adToAal[adKey] = list = new List<string>();
			foreach (string entry in aalEntries)
				if (!list.Contains(entry))
					list.Add(entry);
		}

		/// <summary>The part before the first ':' or '.', or the whole key.</summary>
		private static string TypePart(string key)
		{
			int index = key.IndexOfAny(new[] { ':', '.' });
			return index > 0 ? key.Substring(0, index) : key;
		}
	}
}
