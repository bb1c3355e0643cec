/*
 * Mirrors a collection of subscriptions to a directory, one XML file per subscription, named from
 * its XML-encoded Name plus the extension. Load reads each matching file and skips subscriptions
 * the collection already contains. Removals from the collection are queued through its remove
 * event. Save first deletes the files of queued subscriptions, then rewrites every subscription
 * still in the collection. A failure on one file is traced and the loop goes on, so neither Load
 * nor Save throws for a single bad file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;

using EllaVanLib;
using sessioninterfaces.Collection;

namespace EllaVan.SQLReportViewer.Subscription
{
    public class SubscriptionManager : CollectionManagerBase<Subscription, Collection<Subscription>>
    {
        private string _path;
        /// <summary>
        /// Default extension, replaced only by the two-argument constructor.
        /// </summary>
        private string _extension = SubscriptionDefaults.SubscriptionFileExtension;
        /// <summary>
        /// Subscriptions removed from the collection since the last Save, whose files Save deletes.
        /// </summary>
        private List<Subscription> _changedSubscription = new List<Subscription>();
        private bool _changesInProgress;

        public SubscriptionManager(string path)
        {
            _path = path;
            // Subscribing here means every removal after construction is queued for file deletion,
            // unless _changesInProgress is set.
            base.Collection.RemoveEvent += OnSubscriptionRemoved;
        }

        public SubscriptionManager(string path, string extension)
            : this(path)
        {
            _extension = extension;
        }

        #region Load and save operations

        public override void Save()
        {
            // Remove deleted subscriptions
            foreach (var subscription in _changedSubscription)
            {
                try
                {
                    DeleteSubscription(subscription);
                }
                catch (Exception e)
                {
                    Trace.TraceError(e.ToString());
                }
            }
            // Deletes run before the writes, so a subscription added under a removed one's name
            // keeps its file. The queue is cleared even if a delete failed.
            _changedSubscription.Clear();

            // Save new and changed subscriptions
            if (!Directory.Exists(_path))
                Directory.CreateDirectory(_path);
            foreach (var subscription in base.Collection)
            {
                try
                {
                    SaveSubscription(subscription);
                }
                catch (Exception e)
                {
                    Trace.TraceError(e.ToString());
                }
            }
        }

        public override void Load()
        {
            if (Directory.Exists(_path))
            {
                // The pattern is built from the extension, so with extension "xml" it is "*.xml".
                var files = Directory.GetFiles(_path, "*." + _extension);
                foreach (var file in files)
                {
                    try
                    {
                        var subscription = LoadSubscription(file);
                        // Contains decides whether a loaded subscription is a duplicate, so
                        // calling Load twice does not add the same subscription again.
                        if (!base.Collection.Contains(subscription))
                        {
                            base.Collection.Add(subscription);
                        }
                    }
                    catch (Exception e)
                    {
                        Trace.TraceError("Failed to load subscription from \"{0}\". {1}", file, e.ToString());
                    }
                }
                return;
            }
            // A missing directory only logs a warning, and the collection is left as it was.
            var message = String.Format(MessageResources.CannotAccessDirectory(), MessageResources.SubscriptionDirectory, _path);
            Trace.TraceWarning("Cannot load subscriptions. " + message);
        }

        protected Subscription LoadSubscription(string fullName)
        {
            var content = File.ReadAllText(fullName);
            return EllaVanLib.XmlUtility.XmlStr2Obj<Subscription>(content);
        }

        // Saving subscriptions

        protected void SaveSubscription(Subscription subscription)
        {
            // EncodeName escapes characters not allowed in XML names, e.g. "Daily report" becomes
            // "Daily_x0020_report" plus the extension. DeleteSubscription must build the same
            // name, or it would miss the file.
            string fullName = System.IO.Path.Combine(_path, string.Format("{0}.{1}", XmlConvert.EncodeName(subscription.Name), Extension));
            try
            {
                SaveSubscription(fullName, subscription);
            }
            catch (Exception e)
            {
                // Wraps the error with the subscription and path, and Save catches and traces it.
                throw new Exception(string.Format("Failed to save \"{0}\" subscription to \"{1}\". ", subscription.Name, fullName), e);
            }
        }

        protected void SaveSubscription(string fullName, Subscription subscription)
        {
            File.WriteAllText(fullName, XmlUtility.Obj2XmlStr(subscription));
        }

        #endregion Load and save operations

        public string Path
        {
            get
            {
                return _path;
            }
        }

        public string Extension
        {
            get
            {
                return _extension;
            }
        }

        public Collection<Subscription> Filter(SubscriptionFilter filter)
        {
            return filter.Filter(base.Collection);
        }

        private void DeleteSubscription(Subscription subscription)
        {
            // Uses the same naming rule as SaveSubscription, and deletes nothing if no such file
            // exists.
            var fileName = System.IO.Path.Combine(_path, string.Format("{0}.{1}", XmlConvert.EncodeName(subscription.Name), Extension));
            if (File.Exists(fileName))
                File.Delete(fileName);
        }

        private void OnSubscriptionRemoved(object sender, sessioninterfaces.Collection.CollectionChangedEventArgs<Subscription> e)
        {
            // Removals made while _changesInProgress is set are not queued, so their files stay on
            // disk.
            if (!_changesInProgress)
                _changedSubscription.Add(e.Element);
        }
    }
}
