/*
 * Keeps copies of group policy folders in a repository directory, one subfolder per policy, named
 * by its guid in Constants.GuidFormat. Find, Remove and Add all build that folder path through
 * ConstructDirectory. The static Load lists policy folders under any given path without needing an
 * instance.
 */
using System;
using System.IO;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.IO;

namespace Ellavan.ADA.GroupPolicy
{
    class GroupPolicyFileManager
    {
        #region Fields

        private string repository;

        #endregion

        public GroupPolicyFileManager(string repositoryPath)
        {
            SetRepositoryPath(repositoryPath);            
        }

        #region Property -Repository

        public string Repository
        {
            get { return this.repository; }
        }

        private void SetRepositoryPath(string repositoryPath)
        {
            this.repository = repositoryPath;
        }

        #endregion

        #region Methods

        public static string[] Load(string repositoryPath)
        {
            if (Directory.Exists(repositoryPath))
            {
                // Only subdirectories matching Constants.GroupPolicyObjectMask are returned; a
                // missing directory gives an empty array instead of an exception.
                return Directory.GetDirectories(repositoryPath, Constants.GroupPolicyObjectMask);
            }

            return new string[0];
        }

        #endregion

        #region Repository Methods

        public virtual string Find( Guid policyGuid )
        {
            string folder = ConstructDirectory( this.repository, policyGuid );

            if ( !Directory.Exists( folder ) )
            {
                // A missing folder yields null, so callers must check the result before using it.
                folder = null;
            }

            return folder;
        }

        protected static string ConstructDirectory( string repository, Guid policyGuid )
        {
            return Path.Combine( repository, policyGuid.ToString(Constants.GuidFormat ) );
        }

        public virtual bool Remove( Guid policyGuid )
        {
            bool result = false;

            string folder = ConstructDirectory( this.repository, policyGuid );

            if ( Directory.Exists( folder ) )
            {
                // Deletes the folder with all its contents. When the folder does not exist,
                // nothing is touched and false is returned.
                Directory.Delete( folder, true );
                result = true;
            }

            return result;
        }

        public virtual bool Add( Guid policyGuid, string path )
        {
            bool result = false;

            // path names a file inside a policy folder. If that file does not exist, nothing is
            // copied and false is returned.
            if ( File.Exists( path ) )
            {
                string destination = ConstructDirectory( this.repository, policyGuid );

                if ( Directory.Exists( destination ) )
                {
                    // Any earlier copy is deleted first, so the destination holds only the new
                    // content.
                    Directory.Delete( destination, true );
                }

                FileInfo fileInfo = new FileInfo( path );

                // The whole directory containing the file is copied, not just the file itself.
                DirectoryCopier.Copy( fileInfo.Directory.FullName, destination, true, true );

                result = true;
            }

            return result;
        }

        #endregion
    }
}
