/*
 * Loads and saves a list of group policy search filters as XML in a single file. Load replaces the
 * in-memory list with the file's content, or leaves it empty when the file is missing. Save writes
 * the current list back and overwrites the file.
 */
using EllaVanLib;
using System.Collections.Generic;
using System.IO;
using Ellavan.Common.Services.IO;

namespace Ellavan.ADA.GroupPolicy
{
    public class GroupPolicyFilterManager
    {
        #region Fields

        private string path;
        private List<GroupPolicySearchFilter> filters = new List<GroupPolicySearchFilter>();

        #endregion

        #region Constructor

        public GroupPolicyFilterManager( string path )
        {
            this.path = path;
        }

        #endregion

        #region Methods

        public void Load()
        {
            this.filters.Clear();

            if ( File.Exists( this.path ) )
            {
                this.filters.AddRange( XmlUtility.XmlStr2Obj<List<GroupPolicySearchFilter>>( File.ReadAllText( this.path ) ) );
            }
        }

        public void Save()
        {
            File.WriteAllText( this.path, XmlUtility.Obj2XmlStr<List<GroupPolicySearchFilter>>( this.filters ) );
        }

        #endregion

        #region Property

        public string Path
        {
            get { return this.path; }
        }

        public ICollection<GroupPolicySearchFilter> FilterCollection
        {
            // Exposes the live list, so edits made through it are what Save writes and what a
            // later Load discards.
            get { return this.filters; }
        }

        #endregion
    }
}
