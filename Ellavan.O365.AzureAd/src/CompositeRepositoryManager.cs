/*
 * Presents several event file repository managers as one by joining their file lists in the order
 * the collection yields them, with no sorting or removal of duplicates; an empty collection gives
 * an empty result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Ellavan.O365.AzureAd.ManagementApi;

namespace Ellavan.O365.AzureAd
{
    public class CompositeRepositoryManager : IEventFileRepositoryManager
    {
        private readonly ICollection<IEventFileRepositoryManager> _repositoryManagers;

        public CompositeRepositoryManager(ICollection<IEventFileRepositoryManager> repositoryManagers)
        {
            _repositoryManagers = repositoryManagers;
        }

        public Collection<EventFile> GetFiles()
        {
            return new Collection<EventFile>(
                _repositoryManagers.SelectMany(rm => 
                    rm.GetFiles()).ToList());
        }

        /// <summary>
        /// Each manager gets the same from/to range.
        /// </summary>
        public Collection<EventFile> GetFiles(DateTime from, DateTime to)
        {
            return new Collection<EventFile>(
                _repositoryManagers.SelectMany(rm => 
                    rm.GetFiles(from, to)).ToList());
        }
    }
}
