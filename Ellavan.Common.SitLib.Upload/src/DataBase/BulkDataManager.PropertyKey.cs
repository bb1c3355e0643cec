// The rest of BulkDataManager.PropertyKey (partial; its other half is in 067's BulkDataManager.cs):
// the one-name constructor that GetConfObjectPropertyId calls was lost.
namespace Ellavan.Common.SitLib.Upload.DataBase
{
    public partial class BulkDataManager
    {
        private sealed partial class PropertyKey
        {
            /// <summary>
            /// A key of a property with no display name: its name is null.
            /// </summary>
            public PropertyKey(string originalName)
                : this(originalName, null)
            {
            }
        }
    }
}
