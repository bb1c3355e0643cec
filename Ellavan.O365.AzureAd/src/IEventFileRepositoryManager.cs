using System;
using System.Collections.ObjectModel;
using Ellavan.O365.AzureAd.ManagementApi;

namespace Ellavan.O365.AzureAd
{
    /// <summary>
    /// Provides access to the stored event files
    /// </summary>
    public interface IEventFileRepositoryManager
    {
        /// <summary>
        /// Returns every stored event file. The overload below limits the result to a from/to time
        /// range.
        /// </summary>
        Collection<EventFile> GetFiles();

        Collection<EventFile> GetFiles(DateTime from, DateTime to);
    }
}
