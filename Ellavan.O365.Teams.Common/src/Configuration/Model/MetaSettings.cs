/*
 * Carries the database version number read from the meta settings node; it is zero when that node
 * is absent.
 */
namespace Ellavan.O365.Teams.Common.Configuration.Model
{
    public class MetaSettings
    {
        private int _databaseVersion;
        public int DatabaseVersion
        {
            get { return _databaseVersion; }
            internal set { _databaseVersion = value; }
        }
    }
}
