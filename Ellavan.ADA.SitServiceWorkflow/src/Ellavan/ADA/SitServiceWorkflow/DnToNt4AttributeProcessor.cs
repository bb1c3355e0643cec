/*
 * Wraps another IAttributeProcessor and, for attributes listed in a settings file, rewrites the
 * value. The new value is the NetBIOS name, a decoded separator and a name read from the
 * snapshot's DnStorage, where the original value is the lookup key. Process first lets the inner
 * processor change name and value. It then checks the original attribute name against the list and
 * resolves the value, first from an in-memory cache and then from storage. TryGetName forwards
 * unchanged to the inner processor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Snapshot;

namespace Ellavan.ADA.SitServiceWorkflow
{
    public class DnToNt4AttributeProcessor : IAttributeProcessor
    {
        private readonly IAttributeProcessor _processor;
        private readonly SnapshotReadOnlyStorage<string> _dnStorage;
        private readonly string _netbios;
        private readonly string _settingsDirectory;
        private readonly bool _useCache;
        /// <summary>
        /// Maps a lookup key to its finished rewritten text, prefix included, so a cache hit is
        /// assigned as is. Keys use the default case-sensitive comparer.
        /// </summary>
        private readonly Dictionary<string, string> _namesCache;

        /// <summary>
        /// Set on the first Process call so the list file is read only once per instance.
        /// </summary>
        private bool _readNetlogonParams;

        private List<string> _netlogonParams;

        public DnToNt4AttributeProcessor(string settingsDirectory, string netbios, SnapshotStorageHolder storage, IAttributeProcessor processor, bool useCache = true)
        {
            _processor = processor;
            _dnStorage = storage.DnStorage;
            _namesCache = new Dictionary<string, string>();
            _useCache = useCache;
            _netbios = netbios;
            _settingsDirectory = settingsDirectory;
        }

        public void Process(string objectType, ref string name, ref string value)
        {
            try
            {
                ReadNetlogonParams();

                // Captured before the inner call because name is passed by ref and may be changed.
                // The list check uses this original name.
                string sourceName = name;

                _processor.Process(objectType, ref name, ref value);

                // A null or empty value left by the inner processor is returned as is.
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                // The list match ignores case, so an attribute listed in a different case still
                // qualifies.
                if (!_netlogonParams.Any(s => s.Equals(sourceName, StringComparison.OrdinalIgnoreCase)))
                {
                    return;
                }

                string ntName;

                if(!_namesCache.TryGetValue(value, out ntName))
                {
                    // Only the first properties context is used. If there is none, or it lacks the
                    // property, value stays unchanged and nothing is cached, so the same lookup
                    // repeats on the next call.
                    IObjectPropertiesContext context = _dnStorage.GetObjectProperties(value).FirstOrDefault();

                    if(context!=null && context.TryGetPropertyValue(StringDecoder.GetString(67865494), out ntName))
                    {
                        // With useCache false, every listed value goes to storage on every call.
                        if(_useCache)
                        {
                            _namesCache.Add(value, _netbios + StringDecoder.GetString(67864685) + ntName);
                        }

                        value = _netbios + StringDecoder.GetString(67864685) + ntName;
                    }
                }
                else
                {
                    value = ntName;
                }
            }
            catch(Exception ex)
            {
                // Any exception, including one from the inner processor, is traced and swallowed.
                // At that point name may already be changed by the inner processor, while value
                // keeps whatever it held.
                Trace.TraceError(StringDecoder.GetString(67864693), ex);
            }
        }

        private void ReadNetlogonParams()
        {
            if (_readNetlogonParams)
            {
                return;
            }

            _readNetlogonParams = true;

            // The list is kept for the instance's lifetime, so later edits to the file are not
            // seen.
            _netlogonParams = ListFileHelper.ReadListItems(_settingsDirectory).ToList();
        }

        /// <summary>
        /// Performs no rewriting: the result is exactly what the inner processor returns.
        /// </summary>
        public bool TryGetName(string objectType, string sourceName, out string name)
        {
            return _processor.TryGetName(objectType, sourceName, out name);
        }
    }
}
