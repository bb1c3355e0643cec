/*
 * Holds three string-keyed caches of ObjectsByClassesCacheData, for servers, shares and top
 * folders, created empty at construction and emptied by Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net.Sockets;
using Microsoft.SqlServer.Server;
using Ellavan.CommonAPI.Common;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification.Configuration;
using Ellavan.DataClassification.Interfaces;
using Ellavan.DataClassification.Model.ConfigModel;

namespace Ellavan.DataClassification.Core
{
    public class GroupObjectsCountByClasses : IDisposable
    {
        #region Construction
        public GroupObjectsCountByClasses()
        {
            Servers = new Dictionary<string, ObjectsByClassesCacheData>();
            Shares = new Dictionary<string, ObjectsByClassesCacheData>();
            TopFolders = new Dictionary<string, ObjectsByClassesCacheData>();
        }
        #endregion

        #region Properties

        /// <summary>
        /// The setters are private, so callers always get the same dictionary instance and fill or
        /// read it directly; keys use the default case-sensitive string comparison.
        /// </summary>
        public Dictionary<string, ObjectsByClassesCacheData> Servers { get; private set; }

        public Dictionary<string, ObjectsByClassesCacheData> Shares { get; private set; }

        public Dictionary<string, ObjectsByClassesCacheData> TopFolders { get; private set; }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            // Dispose only clears entries; the dictionaries stay non-null and the object can still
            // be used afterwards.
            Servers.Clear();
            Shares.Clear();
            TopFolders.Clear();
        }

        #endregion
    }
}
