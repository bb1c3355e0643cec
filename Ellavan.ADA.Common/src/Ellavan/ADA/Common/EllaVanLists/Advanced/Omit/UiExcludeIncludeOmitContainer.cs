/*
 * Combines two containers into one omit decision. A value is reported as omitted unless the first
 * container matches it. A value that the first container does match is omitted only when the
 * second container also matches it. Both overloads follow this same rule.
 */
using System;
using System.Linq;
using Ellavan.ADA.Common.EllavanLists;

namespace Ellavan.ADA.Common.EllaVanLists.Advanced.Omit
{
    public class UiExcludeIncludeOmitContainer : IOmitContainer
    {
        private readonly IOmitContainer _includeContainer;
        private readonly IOmitContainer _excludeContainer;

        public UiExcludeIncludeOmitContainer(IOmitContainer includeContainer, IOmitContainer excludeContainer)
        {
            _includeContainer = includeContainer;
            _excludeContainer = excludeContainer;
        }

        public bool Contains(string data)
        {
            if (_includeContainer.Contains(data))
            {
                return _excludeContainer.Contains(data);
            }
            // Values outside the first container are always omitted: with the first holding only
            // A, B is omitted whatever the second holds.
            return true;
        }

        public bool Contains(string objectType, string objectProperty)
        {
            if (_includeContainer.Contains(objectType, objectProperty))
            {
                return _excludeContainer.Contains(objectType, objectProperty);
            }
            return true;
        }
    }
}
