/*
 * Extends NamedDocument with an optional GUID that the services fill from each result's
 * SiteGuidId, or leave null.
 */
using Ellavan.Common.DcLib.Ixdevo;
using System;

namespace Ellavan.O365.Spa.DcLib.Ixdevo
{
    public class Document : NamedDocument
    {

        private readonly Guid? _uniqueId;
        public Document(int srcId, string url, Guid? uniqueId) : base(srcId, url)
        {

            _uniqueId = uniqueId;
        }
        public Guid? UniqueId => _uniqueId;
    }
}
