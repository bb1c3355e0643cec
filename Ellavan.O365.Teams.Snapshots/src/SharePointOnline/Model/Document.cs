/*
 * Immutable model of one SharePoint Online document, holding its name, URL and sensitivity label
 * text.
 */
using System;
using System.Diagnostics;
using Ellavan.O365.Teams.Common.Utils;

namespace Ellavan.O365.Teams.Snapshots.SharePointOnline.Model
{
    [DebuggerDisplay("{Name}")]
    public class Document : TeamsObject
    {
        /// <summary>
        /// Pairs a source token with the name it is written under; SPOSnapshot.GetAllProperties
        /// yields these pairs.
        /// </summary>
        public static (string Token, string Path) URLProperty = ("$URL", "$FolderPath");

        public static (string Token, string Path) TaxonomiesProperty = ("SPO.DLP.Core.SensitivityLabelOWSText", "$SensitivityLabel");

        private readonly string _name;
        private readonly string _url;
        private readonly string _taxonomies;

        public Document(Guid objectId, string name, string url, string taxonomies) : base(objectId)
        {
            _name = name;
            _url = url;
            _taxonomies = taxonomies;
        }

        public string Name => _name;

        public string Url => _url;
        /// <summary>
        /// Computed from Url by DocumentHelper on each read rather than stored.
        /// </summary>
        public string PathInTeam => DocumentHelper.GetDocumentPath(Url);

        public string Taxonomies => _taxonomies;
    }
}
