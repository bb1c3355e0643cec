/*
 * Removes mail folders whose display name is on an omit list. The list is loaded once, in the
 * constructor, from a file found through the executing module. The sequence overload yields only
 * the folders for which the single-item overload returns false, so a true result from
 * Filter(MailboxFolder) means the folder is dropped.
 */
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.Lists;
using Ellavan.O365.AzureAd.MsGraph;
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd.Lists
{
    /// <summary>
    /// Filters out mail folders whose display names are listed in the omit list.
    /// </summary>
    public class MailFolderFilter : IFilter<MailboxFolder>
    {
        #region Fields

        private readonly IOmitContainer _omitContainer;

        #endregion

        #region Constructors

        public MailFolderFilter()
        {
            var filePath = ListsUtils.GetFilePathByExecModule(Constants.DefaultMailFolderFilter);
            _omitContainer = OmitContainersLoader.LoadOmitContainer(filePath);
        }
        #endregion

        #region Implementation of IFilter<in MailboxFolder>
        public void Dispose()
        {
        }

        public IEnumerable<MailboxFolder> Filter(IEnumerable<MailboxFolder> items)
        {
            foreach (var item in items)
            {
                if (!Filter(item))
                {
                    yield return item;
                }
            }
        }
        /// <summary>
        /// Returns true when the folder must be omitted. Only DisplayName is matched against the
        /// list, and the comparison rules are whatever the loaded container applies.
        /// </summary>
        public bool Filter(MailboxFolder item)
        {
            return _omitContainer.Contains(item.DisplayName);
        }

        #endregion
    }
}
