// Written from its callers (141): the product's small helpers of Ellavan.Spa.Common (locking,
// disposal, file removal, exception routing, collection helpers), missing from the tree.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.Common.Sit.LockPolicy;

namespace Ellavan.Spa.Common
{
    public static partial class Utils
    {
        public static void ExecuteWithLock(ILockPolicy lockPolicy, Action action)
        {
            using (new AutoLock(lockPolicy))
                action();
        }

        public static T ExecuteWithLock<T>(ILockPolicy lockPolicy, Func<T> function)
        {
            using (new AutoLock(lockPolicy))
                return function();
        }

        /// <summary>The CustomResourceWrapper strategy for a resource its wrapper does not own (120).</summary>
        public static void NoDisposeStrategy<T>(T resource, bool disposing)
        {
        }

        /// <summary>Disposes the resource; with ignoreErrors an exception from Dispose is swallowed.</summary>
        public static void SafeDisposeManagedResource(IDisposable resource, bool ignoreErrors)
        {
            if (resource == null)
                return;
            try
            {
                resource.Dispose();
            }
            catch (Exception) when (ignoreErrors)
            {
            }
        }

        /// <summary>Disposes every item that is not null; without throwOnError an exception from Dispose is swallowed.</summary>
        public static void Dispose<T>(this IEnumerable<T> items, bool throwOnError = true)
            where T : IDisposable
        {
            if (items == null)
                return;
            foreach (var item in items.ToList())
            {
                if (item != null)
                    SafeDisposeManagedResource(item, !throwOnError);
            }
        }
    }

    public static partial class FileUtils
    {
        /// <summary>Deletes the folder (with its content when recursive); a missing folder is no error.</summary>
        public static void DeleteDirectory(string path, bool recursive)
        {
            if (Directory.Exists(path))
                Directory.Delete(path, recursive);
        }

        /// <summary>Deletes the file; with ignoreIfMissing a missing file is no error.</summary>
        public static void DeleteFile(string path, bool ignoreIfMissing)
        {
            if (!ignoreIfMissing || File.Exists(path))
                File.Delete(path);
        }

        /// <summary>The error of a file that could not be loaded, naming the file and keeping the cause.</summary>
        public static FileLoadException CreateFileLoadException(string fileName, Exception innerException)
        {
            return new FileLoadException(string.Format(System.Globalization.CultureInfo.CurrentCulture,
                "Cannot load the file '{0}': {1}", fileName, innerException?.Message), fileName, innerException);
        }
    }

    public static partial class ExceptionHelper
    {
        /// <summary>
        /// Runs every action even when some throw (126's snapshot writer disposal); the exceptions of
        /// type TException are then raised together, under the message, as one AggregateException.
        /// </summary>
        public static void ExecuteWithCollectAllException<TException>(IEnumerable<Action> actions, string message)
            where TException : Exception
        {
            var exceptions = new List<Exception>();
            foreach (var action in actions)
            {
                try
                {
                    action();
                }
                catch (TException ex)
                {
                    exceptions.Add(ex);
                }
            }
            if (exceptions.Count > 0)
                throw new System.AggregateException(message, exceptions);
        }

        /// <summary>The exception type that ends a job on cancellation; callers keep it from their error handlers.</summary>
        public static readonly Type OperationCanceledExceptionType = typeof(OperationCanceledException);

        /// <summary>Writes the message and the exception to the log as an error.</summary>
        public static void LogException(global::Common.Logging.ILog logger, Exception exception, string message)
        {
            logger?.Error(message, exception);
        }

        /// <summary>The same, in the generic form 172's TaskService calls.</summary>
        public static void LogException<TException>(global::Common.Logging.ILog logger, TException exception, string message)
            where TException : Exception
        {
            LogException(logger, (Exception)exception, message);
        }

        /// <summary>Runs action; an exception of type TException goes to handler (which may rethrow).</summary>
        public static void ExecuteWithHandleException<TException>(Action action, Action<TException> handler)
            where TException : Exception
        {
            try
            {
                action();
            }
            catch (TException ex)
            {
                handler(ex);
            }
        }
    }

    public static partial class CollectionExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }

        /// <summary>The value stored under key, or the default of TValue.</summary>
        public static TValue TryGetValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            return dictionary.TryGetValue(key, out TValue value) ? value : default(TValue);
        }

        /// <summary>The sequence, or an empty one for null.</summary>
        public static IEnumerable<T> AsSafeEnumerable<T>(this IEnumerable<T> source)
        {
            return source ?? Enumerable.Empty<T>();
        }

        /// <summary>A hash code built from every element in order (0 for null elements).</summary>
        public static int GetHashCodeForAllElements<T>(this IEnumerable<T> source)
        {
            unchecked
            {
                int result = 17;
                foreach (var item in source)
                    result = result * 31 + (item == null ? 0 : item.GetHashCode());
                return result;
            }
        }

        /// <summary>A new set with the same elements and comparer; CreateNoCopy keeps the element instances themselves.</summary>
        public static HashSet<T> Clone<T>(this HashSet<T> source, CreateStrategy strategy)
        {
            return new HashSet<T>(source, source.Comparer);
        }

        /// <summary>The distinct items of all the sequences, in order of first appearance.</summary>
        public static IEnumerable<T> Union<T>(this IEnumerable<IEnumerable<T>> sources)
        {
            return sources.SelectMany(source => source).Distinct();
        }

        /// <summary>Removes every entry whose key matches the predicate.</summary>
        public static void RemoveWhere<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Func<TKey, bool> predicate)
        {
            foreach (var key in dictionary.Keys.Where(predicate).ToList())
                dictionary.Remove(key);
        }

        /// <summary>Replaces the content of target with the items.</summary>
        public static void Assign<T>(this ICollection<T> target, IEnumerable<T> items)
        {
            target.Clear();
            foreach (var item in items)
                target.Add(item);
        }
    }

    /// <summary>How a collection copy treats its elements.</summary>
    public enum CreateStrategy
    {
        /// <summary>The copy holds the same element instances.</summary>
        CreateNoCopy
    }

    public static class EnumerableExtensions
    {
        /// <summary>The item count times.</summary>
        public static IEnumerable<T> Repeat<T>(T item, uint count)
        {
            for (uint i = 0; i < count; i++)
                yield return item;
        }

        /// <summary>Appends the items' texts, separated by ", " (read by 143's CommonStatusStub).</summary>
        public static System.Text.StringBuilder Append<T>(System.Text.StringBuilder builder, IEnumerable<T> items, Func<T, string> toText)
        {
            return builder.Append(string.Join(", ", items.Select(toText)));
        }
    }
}
