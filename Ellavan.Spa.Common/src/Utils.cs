// Written from its callers (141): the product's small helpers of Ellavan.Spa.Common (locking,
// disposal, file removal, exception routing, collection helpers), missing from the tree.
using System;
using System.Collections.Generic;
using System.IO;
using Ellavan.Common.Sit.LockPolicy;

namespace Ellavan.Spa.Common
{
    public static class Utils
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
    }

    public static class FileUtils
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
    }

    public static class ExceptionHelper
    {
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

    public static class CollectionExtensions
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

        /// <summary>Replaces the content of target with the items.</summary>
        public static void Assign<T>(this ICollection<T> target, IEnumerable<T> items)
        {
            target.Clear();
            foreach (var item in items)
                target.Add(item);
        }
    }
}
