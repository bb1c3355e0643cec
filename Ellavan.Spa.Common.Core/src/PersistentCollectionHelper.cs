/*
 * Loads and saves an IPersistentCollection, turning expected I/O and access failures into a false
 * result instead of letting them escape. Each failure is reported twice: once to the class logger
 * and once as an event built by ILogEventFactory and written through IDataSetWriter. TryLoad and
 * TryLoadCollection pass IOException and UnauthorizedAccessException as the handled types to the
 * ...2 variants, which accept any list of types. TryLoadCollection2 wraps TryLoad2 with start and
 * outcome log lines, and TryLoad2 runs LoadCollection. GetCaption gives every error message and
 * event the same fallback caption when no collection name is given.
 */
using Common.Logging;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Ellavan.Spa.Common.Core
{
    public static class PersistentCollectionHelper
    {
        /// <summary>
        /// One logger shared by every method in the class, for both failure and progress messages.
        /// </summary>
        private static readonly ILog Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// All three arguments are checked before Save runs. Returns true when Save completes, and
        /// false after logging when Save throws IOException or UnauthorizedAccessException.
        /// </summary>
        public static bool TrySave<T>(
            IPersistentCollection<T> collection,
            IDataSetWriter<LogEventInfo> logWriter,
            ILogEventFactory logEventFactory,
            string collectionName = null)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            if (logWriter == null)
            {
                throw new ArgumentNullException(nameof(logWriter));
            }

            if (logEventFactory == null)
            {
                throw new ArgumentNullException(nameof(logEventFactory));
            }

            Exception exception = null;
            try
            {
                collection.Save();
            }
            catch (IOException ex)
            {
                exception = ex;
            }
            catch (UnauthorizedAccessException ex)
            {
                exception = ex;
            }

            // Both caught types are reported the same way: caption, error log with the exception,
            // then an event through logWriter. Any other exception type leaves Save uncaught and
            // propagates to the caller.
            if (exception != null)
            {
                string caption = GetCaption(collectionName);
                string message = string.Format(CultureInfo.InvariantCulture, IxdevoCommonCoreResources.CannotLoadMessage, caption);
                Log.Error(message, exception);
                logWriter.LogEvent(logEventFactory.CannotSaveCacheItemsEvent(caption, exception.Message));
            }

            return exception == null;
        }

        /// <summary>
        /// Unlike TrySave, this method does not check logWriter, so null is accepted here, and
        /// TryLoad2 only writes an event when a writer is present.
        /// </summary>
        public static bool TryLoad<T>(            
            IPersistentCollection<T> collection,
            IDataSetWriter<LogEventInfo> logWriter,
            ILogEventFactory logEventFactory,
            string collectionName = null)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            return TryLoad2(collection, logWriter, logEventFactory, collectionName, typeof(IOException), typeof(UnauthorizedAccessException));
        }

        // Note: The method is made static to prevent closure when the method invoked with null source and given action as parameter
        private static void LoadCollection<T>(IPersistentCollection<T> collection, string collectionName)
        {
            // A store that does not exist is not a failure: the method logs and returns normally,
            // so TryLoad2 still reports true.
            if (collection.IsExists())
            {
                collection.Load();
            }
            else
            {
                Log.InfoFormat(CultureInfo.InvariantCulture, "{0} were not initialized and skipped", collectionName);
            }
        }

        /// <returns>
        /// <c>false</c> if exception handled, <c>true</c> if exception not happen.
        /// </returns>
        public static bool TryLoad2<T>(IPersistentCollection<T> collection, IDataSetWriter<LogEventInfo> logWriter,
            ILogEventFactory logEventFactory, string collectionName, params Type[] handleExceptionsTypes)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            // Stays false unless the action runs to its end, so any exception leaves the result
            // false.
            bool result = false;
            ExceptionHelper.ExecuteWithHandleException<Exception>(
                () =>
                {
                    LoadCollection(collection, collectionName);
                    result = true;
                },
                ex =>
                {
                    string caption = GetCaption(collectionName);
                    Log.Error(string.Format(CultureInfo.InvariantCulture, IxdevoCommonCoreResources.CannotLoadMessage, caption), ex);
                    // Because of ?. the argument is not evaluated when logWriter is null, so
                    // logEventFactory is only used when a writer is supplied.
                    logWriter?.LogEvent(logEventFactory.CannotLoadCacheItemsEvent(caption, ex.Message));

                    // Handled types are checked with IsInstanceOfType, so derived types also count
                    // as handled. For example, FileNotFoundException derives from IOException, so
                    // it is logged and the method returns false. ArgumentException matches neither
                    // listed type, so it is logged and then rethrown. With no types passed, every
                    // exception is rethrown after logging.
                    if (!handleExceptionsTypes.Any(t => t.IsInstanceOfType(ex)))
                    {
                        throw ex;
                    }
                });

            return result;
        }

        public static bool TryLoadCollection<T>(IPersistentCollection<T> collection,
            ILogEventFactory logEventFactory, string collectionName, IDataSetWriter<LogEventInfo> logWriter = null)
        {
            // Same defaults as TryLoad, but the arguments of TryLoadCollection2 are in a different
            // order, with the name before the writer and the factory.
            return TryLoadCollection2(collection,
                collectionName, logWriter, logEventFactory, typeof(IOException), typeof(UnauthorizedAccessException));
        }

        public static bool TryLoadCollection2<T>(IPersistentCollection<T> collection, string collectionName,
            IDataSetWriter<LogEventInfo> logWriter, ILogEventFactory logEventFactory, params Type[] handleExceptionsTypes)
        {
            Log.InfoFormat(CultureInfo.InvariantCulture, "Loading {0}", collectionName);

            bool result = TryLoad2(collection, logWriter, logEventFactory, collectionName, handleExceptionsTypes);

            if (result)
            {
                Log.InfoFormat(CultureInfo.InvariantCulture, "{0} were successfully loaded", collectionName);
            }
            else
            {
                Log.WarnFormat(CultureInfo.InvariantCulture, "Failed to load {0}", collectionName);
            }

            return result;
        }

        private static string GetCaption(string collectionName)
        {
            // Only null falls back to the resource caption. An empty name stays empty.
            return collectionName ?? IxdevoCommonCoreResources.CachedItemsCaption;
        }
    }
}
