/*
 * Wraps another omit container so that a string counts as matched either as given or after it is
 * converted by the supplied name translator. The two-argument type and property check goes
 * straight to the wrapped container without any conversion.
 */
using System;
using Ellavan.ADA.Common.EllavanLists;

namespace Ellavan.ADA.Common.EllaVanLists.Advanced.Omit
{
    public class CanonicalNameOmitContainer : IOmitContainer
    {
        private readonly IOmitContainer _omitContainerImpl;
        private readonly Ellavan.ADA.ActiveDirectory.Services.INameTranslator _ellavanPathToCnNameTranslator;

        public CanonicalNameOmitContainer(IOmitContainer omitContainerImpl, Ellavan.ADA.ActiveDirectory.Services.INameTranslator ellavanPathToCnNameTranslator)
        {
            _omitContainerImpl = omitContainerImpl;
            _ellavanPathToCnNameTranslator = ellavanPathToCnNameTranslator;
        }

        public bool Contains(string data)
        {
            // The raw value is tried first, and the translator is called only when that fails, so
            // a direct match never pays for a conversion.
            return _omitContainerImpl.Contains(data) || _omitContainerImpl.Contains(_ellavanPathToCnNameTranslator.ConvertName(data));
        }

        public bool Contains(string type, string property)
        {
            return _omitContainerImpl.Contains(type, property);
        }
    }
}
