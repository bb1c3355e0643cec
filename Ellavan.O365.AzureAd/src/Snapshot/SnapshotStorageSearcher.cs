/*
 * Looks up entries in a Guid-keyed data map for a search criterion and returns the matches as a
 * list. SearchObjectId accepts only object-id searches with a Guid value and throws
 * ArgumentException for anything else. Search returns all values stored under the key, or just the
 * first when asked, and an empty list when the key is absent.
 */
using Ellavan.Common.Services;
using System;
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd.Snapshot
{
    static class SnapshotStorageSearcher
    {

        internal static List<T> SearchObjectId<T>( IDataMap<Guid, T> map, SearchCriteria searchCriteria, bool burstOnFirst )
        {
            var result = new List<T>();
            //This hack powered by residual assumption that Guid is object id.
            if ( searchCriteria.SearchedAttribute == SearchedAttribute.ObjectId && searchCriteria.Value.ValueType == ValueType.Guid )
            {
                result = Search(map, searchCriteria, burstOnFirst);
            }
            else
            {
                throw new ArgumentException();
            }
            return result;
        }

        internal static List<T> Search<T>( IDataMap<Guid, T> map, SearchCriteria searchCriteria, bool exitOnOnFindOne)
        {
            var result = new List<T>();
            if ( map.TryGetData( searchCriteria.Value.GetGuid(), out var foundedData ) )
            {
                foreach ( var data in foundedData )
                {
                    result.Add( data );
                    // Stops after the first value, so the list holds at most one entry.
                    if ( exitOnOnFindOne )
                    {
                        break;
                    }
                }
            }
            return result;
        }
    }
}
