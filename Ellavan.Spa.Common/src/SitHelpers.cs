using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

// Ellavan.Spa.Common helpers that 143 (Ellavan.Spa.Common.Sit) calls and that stand nowhere in the
// tree; written from their callers, with only the members they call.
namespace Ellavan.Spa.Common
{
    /// <summary>Tells whether two objects hold equal values in all their public readable properties.</summary>
    public static class ReflectionEqualityComparer
    {
        public static bool GetEqualsCheckingPublicProperties<T>(T x, T y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            if (x == null || y == null || x.GetType() != y.GetType())
            {
                return false;
            }
            return x.GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .All(p => Equals(p.GetValue(x), p.GetValue(y)));
        }
    }

    public static class StreamUtils
    {
        /// <summary>Copies the rest of source into target through a buffer of the given size.</summary>
        public static void CopyTo(Stream source, Stream target, int bufferSize)
        {
            var buffer = new byte[bufferSize];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                target.Write(buffer, 0, read);
            }
        }
    }

    public static class StringBuilderExtensions
    {
        /// <summary>Appends each line followed by a line break.</summary>
        public static StringBuilder AppendLines(this StringBuilder builder, IEnumerable<string> lines)
        {
            foreach (var line in lines)
            {
                builder.AppendLine(line);
            }
            return builder;
        }

        public static StringBuilder AppendLines<T>(this StringBuilder builder, IEnumerable<T> items, Func<T, string> toLine)
        {
            return builder.AppendLines(items.Select(toLine));
        }
    }

    /// <summary>Holds a mutex from construction to Dispose (an abandoned mutex counts as taken).</summary>
    public sealed class AutoMutexLock : IDisposable
    {
        private readonly Mutex mutex;

        public AutoMutexLock(Mutex mutex)
        {
            this.mutex = mutex ?? throw new ArgumentNullException(nameof(mutex));
            try
            {
                this.mutex.WaitOne();
            }
            catch (AbandonedMutexException)
            {
            }
        }

        public void Dispose()
        {
            mutex.ReleaseMutex();
        }
    }
}

namespace Ellavan.Spa.Common
{
    /// <summary>Small extensions 143 calls (written from their callers).</summary>
    public static class SitExtensions
    {
        /// <summary>Throws ArgumentNullException when the value is null.</summary>
        public static void IfNull<T>(this T value, string name = null) where T : class
        {
            if (value == null)
                throw new ArgumentNullException(name ?? typeof(T).Name);
        }

        /// <summary>The value, or ArgumentNullException when it is null.</summary>
        public static T IfNullElseReturn<T>(this T value, string name = null) where T : class
        {
            value.IfNull(name);
            return value;
        }

        public static IEnumerable<T> ToEnumerable<T>(this T item)
        {
            yield return item;
        }

        /// <summary>Any for a collection, read from its count.</summary>
        public static bool AnyFast<T>(this ICollection<T> items) => items != null && items.Count > 0;

        /// <summary>A read-only copy (null stays null).</summary>
        public static System.Collections.ObjectModel.ReadOnlyDictionary<TKey, TValue> ToReadOnlyDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> items)
        {
            return items == null ? null : new System.Collections.ObjectModel.ReadOnlyDictionary<TKey, TValue>(items.ToDictionary(x => x.Key, x => x.Value));
        }

        public static System.Collections.ObjectModel.ReadOnlyDictionary<TKey, TValue> ToReadOnlyDictionary<T, TKey, TValue>(this IEnumerable<T> items, Func<T, TKey> key, Func<T, TValue> value)
        {
            return items == null ? null : new System.Collections.ObjectModel.ReadOnlyDictionary<TKey, TValue>(items.ToDictionary(key, value));
        }

        /// <summary>Adds (or replaces) each pair.</summary>
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> target, IEnumerable<KeyValuePair<TKey, TValue>> items)
        {
            foreach (var item in items)
                target[item.Key] = item.Value;
        }
    }
}

namespace Ellavan.Spa.Common
{
    public static class Execute
    {
        /// <summary>
        /// Runs every action even when some throw; the exceptions thrown are then raised together
        /// as one AggregateException.
        /// </summary>
        /// <summary>The same, for the actions listed (126's CollectConsumerAdapter).</summary>
        public static void AllThrowingAggregatedException(params Action[] actions)
        {
            AllThrowingAggregatedException((IEnumerable<Action>)actions);
        }

        public static void AllThrowingAggregatedException(IEnumerable<Action> actions)
        {
            var exceptions = new List<Exception>();
            foreach (var action in actions)
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                }
            }
            if (exceptions.Count > 0)
            {
                throw new AggregateException(exceptions);
            }
        }
    }
}
