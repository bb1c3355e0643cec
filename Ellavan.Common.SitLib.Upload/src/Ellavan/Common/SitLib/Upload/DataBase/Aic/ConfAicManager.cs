using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Ellavan.Common.SitLib.Utils;

namespace Ellavan.Common.SitLib.Upload.DataBase.Aic
{
    public class ConfAicManager:ConfCommonManager<AicOperator>
    {        
        public ConfAicManager(String connectionString, Action<Action> iicp, int connectionTimeout
                    ,int operationTimeout, ITraceLogger trace)
            : base(connectionString, iicp, connectionTimeout, operationTimeout, trace)
        {
            // dbOperator is assigned only after the base constructor has finished, so the base
            // constructor cannot use it.
            dbOperator = new AicOperator(SQLProvider.sProvider, connectionString, connectionTimeout, operationTimeout);
        }


        public ConfAicManager(String connectionString, Action<Action> iicp, int connectionTimeout
                    , int operationTimeout, ITraceLogger trace, ICancellationToken cancellationToken)
            : base(connectionString, iicp, connectionTimeout, operationTimeout, trace, cancellationToken)
        {
            dbOperator = new AicOperator(SQLProvider.sProvider, connectionString, connectionTimeout, operationTimeout);
        }

        /// <summary>
        /// Writes collected data (access permissions information) to database.
        /// </summary>
        /// <param name="scanType">Information type (Folder, Share, Service).</param>
        /// <param name="hostName">Server name.</param>
        /// <param name="scanTime">Time of collecting information.</param>
        /// <param name="ra">Collected information.</param>
        public void MergeAccess(String scanType, String hostName, DateTime scanTime, IEnumerable<AicResourceAccess> ra)
        {
            // MergeAccess runs inside InvokeHelper, so the operator call goes through the same
            // wrapper as the other operations.
            InvokeHelper(()=>dbOperator.MergeAccess(scanType, hostName, scanTime, ra));
        }

        public IEnumerable<ScanInfo> EnumerateHosts()
        {
            return EnumerHelper(()=>dbOperator.EnumerateHosts());
        }

        /// <summary>
        /// Deletes all data about an indicated host.
        /// </summary>
        /// <param name="scanType">Information type (Share, Volume, Service, Mount point, Directory, Task).</param>
        /// <param name="hostName">Server name.</param>
        public void DeleteHost(String scanType, String hostName)
        {
            InvokeHelper(() => dbOperator.DeleteHost(scanType, hostName));
        }


        /// <summary>
        /// processes enumeration of any T items; the enumerator and the first item are obtained within protected part
        /// </summary>
        protected IEnumerable<T> EnumerHelper<T>(Func<IEnumerable<T>> f)
        {
            // Nothing here runs until the caller starts iterating. Only obtaining the enumerator
            // and its first item happen inside InvokeHelper; later items are fetched outside that
            // wrapper.
            IEnumerator<T> enumerator = null;
            T current = default(T);
            bool isEmpty = true;
            try
            {
                // obtain enumerator and first item inside special protected block
                InvokeHelper(() =>
                {
                    // If f or GetEnumerator throws, enumerator stays null and the finally block
                    // skips Dispose.
                    enumerator = f().GetEnumerator();
                    if (enumerator.MoveNext())
                    {
                        current = enumerator.Current;
                        isEmpty = false;
                    }
                });

                // The first item is yielded outside the lambda, because yield return cannot appear
                // inside an anonymous method.
                if (!isEmpty)
                    yield return current;

                // For an empty sequence this calls MoveNext once more after it returned false; the
                // loop then ends without yielding.
                while (enumerator.MoveNext())
                    yield return enumerator.Current;
            }
            finally
            {
                // This also runs when the caller stops early or disposes the iterator, so the
                // database enumerator is released.
                if (enumerator != null)
                    enumerator.Dispose();
            }
        }
    }

    /// <summary>
    /// Holds one host's scan entry; its values are fixed once constructed.
    /// </summary>
    public class ScanInfo
    {
        private readonly String hostName;
        private readonly String type;
        private readonly DateTime time;

        public ScanInfo(String hostName, String type, DateTime time)
        {
            this.hostName = hostName;
            this.type = type;
            this.time = time;
        }

        public string HostName
        {
            get { return hostName; }
        }

        public string Type
        {
            get { return type; }
        }

        public DateTime Time
        {
            get { return time; }
        }
    }
}
