/*
 * Parses rows of omit-list text files and builds the readers that supply them. ParseOmitListRow
 * splits an optional colon-separated prefix chain off a row and then, unless told not to, an
 * object.property pair; the Parse overrides in the container classes call it. CreateDataReader
 * turns a list file name into a path and falls back to an empty reader when the file is absent,
 * and LoadListData takes only the keys from that reader.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.Common.Data_Readers;
using Ellavan.ADA.Common.EllaVanLists.Trans;
using System.Linq;
using System.IO;

namespace Ellavan.ADA.Common.EllavanLists
{
	public static class EllaVanListsUtils
	{
		/// <summary>
		/// Wildcards symbols
		/// </summary>
		public const char Wildcard = '*';

		public const char PrefixDelimiter = ':';

		public const char ObjectPropertyDelimiter = '.';

		internal static bool IsValidPrefix(string data)
		{ 
			// True only for non-empty text holding at least one '*' and at least one other
			// character: "ab*" passes, while "**" and "abc" do not.
			bool res = !String.IsNullOrEmpty(data) && StringContainsWildcards(data);
			bool simbol = false;


			if (!string.IsNullOrEmpty(data))
			{
				foreach (char ch in data)
				{
					if (ch != Wildcard)
					{
						simbol = true;
						break;
					}
				}
			}
			
			return simbol && res;
			
		}

		internal static bool StringContainsWildcards(string data)
		{
			// Caller must pass non-null text, because a null string throws here.
			return data.IndexOf(Wildcard) >= 0;
		}

        internal static ContainerItem ParseOmitListRow(string data, bool parseProp, bool supportPrefixes)
		{
            bool parsed = false;

            ContainerItem containerItem = new ContainerItem();

			string buffer = data.Trim();

			if(supportPrefixes)
            if (buffer.Contains(PrefixDelimiter))
            {
                Stack<string> container = new Stack<string>();

                // Splits the untrimmed row but trims each part. The last part becomes the value
                // and the rest come off the stack in reverse: "A:B:x" gives value "x" and prefixes
                // [B, A].
                string[] temp = data.Split(PrefixDelimiter);

                foreach (var part in temp)
                {
                    container.Push(part.Trim()); 
                }

                buffer = container.Pop();
                containerItem.Prefixes = container.ToArray();
            }
			
			if (!parseProp && buffer.Contains(ObjectPropertyDelimiter))
			{
                parsed = true;

                // Only the first two dot segments are used: "a.b.c" gives type "a" and property
                // "b".
                string[] values = buffer.Split(ObjectPropertyDelimiter);
				containerItem.ObjectType = values[0].Trim();
				containerItem.PropertyName = values[1].Trim();
			}

		    if (!parsed)
		    {
		        containerItem.ObjectType = buffer.Trim();
		    }

			return containerItem;
		}

		public static string CreateObjectTypePropertyString(string type, string property)
		{
			return string.Format(@"({0}) AND (propertyName='{1}')", type, property);
		}

		public static string CreateObjectPropertiesString(string type, string property)
		{
            return string.Format(@"((classname eq '{0}') and (property eq '{1}'))", type, property);
		}

		public static IDataReader CreateDataReader(string domainName, string listName)
		{
			return CreateDataReader(PropertyNamesProcessor.GetFilePathByExecModule(string.Format(@"Configuration\{0}", listName), domainName));
		}

		public static IDataReader CreateDataReader(string fullPath)
		{
            // A missing file yields an EmptyDataReader, so callers get a reader rather than an
            // exception.
            if (!File.Exists(fullPath))
			    return new EmptyDataReader();

            return new TxtFileReader(fullPath);
		}
        public static IList<string> LoadListData(string domain, string listName)
        {
            return CreateDataReader(domain, listName).GetKeysOnly(false);
        }
	}
}
