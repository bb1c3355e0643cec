// Written from its callers (141, 120, 122, 143, 147, 171): the small contracts and value types of
// Ellavan.Spa.Common that stand nowhere else in the tree.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using Ellavan.Common.Sit.CreationPolicy;

namespace Ellavan.Spa.Common
{
    /// <summary>A typed copy.</summary>
    public interface ICloneable<out T>
    {
        T Clone();
    }

    /// <summary>A creation policy that also takes back what it created.</summary>
    public interface IFactory<T> : ICreationPolicy<T>
    {
        void Delete(T instance);
    }

    public static class CreationPolicyFactory
    {
        public static IFactory<T> Create<T>(Func<T> create, Action<T> delete)
        {
            return new FunctionFactory<T>(create, delete);
        }

        public static ICreationPolicy<T> Create<T>(Func<T> create)
        {
            return new FunctionFactory<T>(create, _ => { });
        }

        private sealed class FunctionFactory<T> : IFactory<T>
        {
            private readonly Func<T> create;
            private readonly Action<T> delete;

            public FunctionFactory(Func<T> create, Action<T> delete)
            {
                this.create = create ?? throw new ArgumentNullException(nameof(create));
                this.delete = delete ?? throw new ArgumentNullException(nameof(delete));
            }

            public T Create() => create();

            public void Delete(T instance) => delete(instance);
        }
    }

    /// <summary>The credentials a collector uses for a managed object.</summary>
    public class Account
    {
        public enum Type
        {
            Custom,
            Application,
            /// <summary>120's name for a user's own credentials (Custom).</summary>
            User = Custom,
            /// <summary>120's Teams search: the service account is a user account (Custom).</summary>
            ServiceAccount = Custom
        }

        public Account()
        {
        }

        /// <summary>A copy (121's Configuration copies its account).</summary>
        public Account(Account other)
        {
            UserName = other.UserName;
            Password = other.Password;
            AccountType = other.AccountType;
        }

        public string UserName { get; set; }

        public string Password { get; set; }

        public Type AccountType { get; set; }
    }

    /// <summary>Carries an error.</summary>
    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(Exception error)
        {
            Error = error;
        }

        public Exception Error { get; }

        /// <summary>The error carried (122, 170 read it so).</summary>
        public Exception GetException() => Error;
    }

    /// <summary>A version kept as text (for serialization) and read as a Version.</summary>
    [DataContract]
    public class VersionHolder
    {
        public VersionHolder()
        {
        }

        public VersionHolder(Version version)
        {
            Text = version?.ToString();
        }

        public VersionHolder(VersionHolder other)
        {
            Text = other?.Text;
        }

        [DataMember]
        public string Text { get; set; }

        /// <summary>The version, or null when the text is empty or no version.</summary>
        public Version GetVersionNumber()
        {
            return Version.TryParse(Text, out Version result) ? result : null;
        }
    }

    /// <summary>Writes events to an event log.</summary>
    public interface IEventLogWriter : IDisposable
    {
        void WriteEvent(long id, int category, EventLogEntryType type, string[] parameters);
    }

    public static class DictionaryUpdateExtensions
    {
        /// <summary>Adds the value, or replaces the stored one with update(key, stored).</summary>
        public static TValue AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue addValue, Func<TKey, TValue, TValue> update)
        {
            var value = dictionary.TryGetValue(key, out TValue stored) ? update(key, stored) : addValue;
            dictionary[key] = value;
            return value;
        }

        /// <summary>Sets the value under the key.</summary>
        public static TValue AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            dictionary[key] = value;
            return value;
        }
    }
}

namespace Ellavan.Spa.Common.Storage
{
    /// <summary>Loads and saves one item for each context.</summary>
    public interface IContextStorage<TContext, T>
    {
        T Load(TContext context);

        void Save(T instance, TContext context);
    }
}

namespace Ellavan.Spa.Common.Loader
{
    /// <summary>Loads the item of a context.</summary>
    public interface IContextLoader<TContext, T>
    {
        T Load(TContext context);
    }
}

namespace Ellavan.Spa.Common.ContextFactory
{
    /// <summary>
    /// Creates the object of a context and disposes with itself what it created; a context factory
    /// too (170's configuration container lists and deletes the health providers through it).
    /// </summary>
    public interface IDisposableContextFactory<T, TContext> : IContextFactory<T, TContext>, IDisposable
    {
    }
}
