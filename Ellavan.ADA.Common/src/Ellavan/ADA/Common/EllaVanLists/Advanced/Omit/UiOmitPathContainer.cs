/*
 * Builds an omit container for one domain from a UI omit list and forwards both Contains overloads
 * to it. The exclude and include entries are reduced to their Value strings, and each set becomes
 * a path container that also tries inputs in translated form. With no include entries, only the
 * exclude set decides. Otherwise the two containers are combined so that only included paths that
 * are not excluded pass.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.ActiveDirectory.Services.ActiveDirectoryNamesConverter;
using Ellavan.AuditCoreHelpers.OmitLists;

namespace Ellavan.ADA.Common.EllaVanLists.Advanced.Omit
{
	public class UiOmitPathContainer : IOmitContainer
	{
		private readonly IOmitContainer _omitContainerImpl;

		public UiOmitPathContainer(string domainName, IUiOmitList omitList)
		{
			_omitContainerImpl = createOmitContainerImpl(domainName, omitList);
		}

		private IOmitContainer createOmitContainerImpl(string domainName, IUiOmitList omitList)
		{
			var excludeObjects = omitList.GetExcludeObjects().Select(ioo => ioo.Value).ToList();
			var includeObjects = omitList.GetIncludeObjects().Select(ioo => ioo.Value).ToList();
			// One translator for the domain is shared by every container built below.
			var pathToCanonicalNameTranslator = new EllavanPathToCnNameTranslator(domainName);
			// An empty include list means everything passes except excluded paths, so the combined
			// container is built only when include entries exist.
			if (includeObjects.Count > 0)
			{
				var includeOmitContainer = createOmitContainerImpl(excludeObjects, pathToCanonicalNameTranslator);
				var excludeOmitContainer = createOmitContainerImpl(includeObjects, pathToCanonicalNameTranslator);
				// Despite the local names, the container built from include paths goes in as the
				// first argument and the one built from exclude paths as the second.
				return new UiExcludeIncludeOmitContainer(excludeOmitContainer, includeOmitContainer);
			}
			return createOmitContainerImpl(excludeObjects, pathToCanonicalNameTranslator);
		}

		private CanonicalNameOmitContainer createOmitContainerImpl(IEnumerable<string> omitPaths, EllavanPathToCnNameTranslator ellavanPathToCnNameTranslator)
		{
			var omitCnImpl = new OmitPathContainer(omitPaths, false);
			return new CanonicalNameOmitContainer(omitCnImpl, ellavanPathToCnNameTranslator);
		}

		public bool Contains(string data)
		{
			return _omitContainerImpl.Contains(data);
		}

		public bool Contains(string type, string property)
		{
			return _omitContainerImpl.Contains(type, property);
		}
	}
} 
