// Part of Ellavan.DDC.Update, missing from the tree; written from its callers (088
// UpdateHelperBase and UpdateHelperFactory).

namespace Ellavan.DDC.Update
{
    /// <summary>
    /// One data source's upgrade step for its stored data classification settings.
    /// </summary>
    public interface IUpdateHelper
    {
        void Update();
    }
}
