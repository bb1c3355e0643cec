/*
 * Maps a diff-query request type to the resources it queries and creates one DeltaLinkStorage per
 * resource, all in the same working directory. For example, UsersGroupsMembershipSplitted yields
 * three storages: Users, Groups and GroupMembership.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;

namespace Ellavan.O365.AzureAd.DiffQuery.Repository
{
    internal class DeltaLinkStorageFactory
    {
        public static IEnumerable<DeltaLinkStorage> CreateDeltaLinkStorages(DiffQueryRequestType requestType, string workdir)
        {
            var res = new List<Resource>();
            switch (requestType)
            {
                case DiffQueryRequestType.DirectoryObjects:
                    res.Add(Resource.DirectoryObjects);
                    break;

                case DiffQueryRequestType.UsersGroupsSplitted:
                    res.Add(Resource.Users);
                    res.Add(Resource.UserMembership);
                    break;

                case DiffQueryRequestType.UsersGroupsMembershipSplitted:
                    res.Add(Resource.Users);
                    res.Add(Resource.Groups);
                    res.Add(Resource.GroupMembership);
                    break;

                default:
                    throw new ArgumentOutOfRangeException("requestType", requestType, null);
            }

            // ToList builds every storage now, so an empty workdir throws here rather than later
            // when the caller enumerates.
            return res.Select(r => new DeltaLinkStorage(workdir, r)).ToList();
        }
    }
}
