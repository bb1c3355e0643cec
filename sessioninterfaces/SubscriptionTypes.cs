// Part of sessioninterfaces, missing from the tree and written from its callers (156 SQL Report Viewer
// subscriptions): a collection that tells when items come and go and its manager base, a filter over a
// collection by property values, a value validator, a single-instance base, and the subscription mailer
// contract the console hands its mail settings to.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace sessioninterfaces.Collection
{
    public class CollectionChangedEventArgs<T> : EventArgs
    {
        public CollectionChangedEventArgs(T element)
        {
            Element = element;
        }

        public T Element { get; private set; }
    }

    /// <summary>A list that raises AddEvent and RemoveEvent for each item added or removed.</summary>
    public class Collection<T> : System.Collections.ObjectModel.Collection<T>
    {
        public event EventHandler<CollectionChangedEventArgs<T>> AddEvent;

        public event EventHandler<CollectionChangedEventArgs<T>> RemoveEvent;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (AddEvent != null)
                AddEvent(this, new CollectionChangedEventArgs<T>(item));
        }

        protected override void RemoveItem(int index)
        {
            T item = this[index];
            base.RemoveItem(index);
            if (RemoveEvent != null)
                RemoveEvent(this, new CollectionChangedEventArgs<T>(item));
        }

        protected override void ClearItems()
        {
            List<T> items = new List<T>(this);
            base.ClearItems();
            if (RemoveEvent != null)
                foreach (T item in items)
                    RemoveEvent(this, new CollectionChangedEventArgs<T>(item));
        }
    }

    /// <summary>Holds a collection that a subclass loads from and saves to its store.</summary>
    public abstract class CollectionManagerBase<T, TCollection> where TCollection : Collection<T>, new()
    {
        private readonly TCollection collection = new TCollection();

        public TCollection Collection
        {
            get { return collection; }
        }

        public abstract void Load();

        public abstract void Save();
    }
}

namespace sessioninterfaces.Filter
{
    public enum FilterClause
    {
        Equal,
        NotEqual,
        Greater,
        GreaterOrEqual,
        Less,
        LessOrEqual,
        // The name the VMware provider (164) uses.
        Lt = Less
    }

    /// <summary>How a condition joins the ones before it.</summary>
    public enum FilterOperand
    {
        And,
        Or
    }

    /// <summary>Keeps the items whose named properties compare to the given values as asked, conditions joined in order.</summary>
    public class ReflectiveFilter<T, TCollection> where TCollection : ICollection<T>, new()
    {
        private sealed class Condition
        {
            public string Property;
            public IComparable Value;
            public FilterClause Clause;
            public FilterOperand Operand;
        }

        private readonly List<Condition> conditions = new List<Condition>();

        public void AddFilter(string property, IComparable value, FilterClause clause, FilterOperand operand)
        {
            conditions.Add(new Condition { Property = property, Value = value, Clause = clause, Operand = operand });
        }

        public void AddFilter(string property, IComparable value, FilterClause clause)
        {
            AddFilter(property, value, clause, FilterOperand.And);
        }

        public TCollection Filter(TCollection collection)
        {
            TCollection result = new TCollection();
            foreach (T item in collection)
                if (Matches(item))
                    result.Add(item);
            return result;
        }

        private bool Matches(T item)
        {
            bool result = true;
            bool first = true;
            foreach (Condition condition in conditions)
            {
                PropertyInfo property = typeof(T).GetProperty(condition.Property);
                object value = property.GetValue(item, null);
                int order = condition.Value == null ? (value == null ? 0 : 1) : -condition.Value.CompareTo(value);
                bool match;
                switch (condition.Clause)
                {
                    case FilterClause.NotEqual: match = order != 0; break;
                    case FilterClause.Greater: match = order > 0; break;
                    case FilterClause.GreaterOrEqual: match = order >= 0; break;
                    case FilterClause.Less: match = order < 0; break;
                    case FilterClause.LessOrEqual: match = order <= 0; break;
                    default: match = order == 0; break;
                }
                result = first ? match : condition.Operand == FilterOperand.Or ? result || match : result && match;
                first = false;
            }
            return result;
        }
    }
}

namespace sessioninterfaces.Common
{
    /// <summary>One shared instance of T, made on first use through T's non-public constructor.</summary>
    public abstract class Singleton<T> where T : class
    {
        private static readonly Lazy<T> instance = new Lazy<T>(() => (T)Activator.CreateInstance(typeof(T), true));

        public static T Instance
        {
            get { return instance.Value; }
        }
    }
}

namespace sessioninterfaces
{
    public interface IValidator<T>
    {
        bool Validate(T value, out string message);
    }

    /// <summary>What a subscription delivery run mails: product, provider, managed object, subscription file and mail texts.</summary>
    public interface ISubscriptionMailParameters
    {
        string ProductName { get; }
        eSessionProvider Provider { get; }
        string ManagedObjectName { get; }
        string SubscriptionFilePath { get; }
        string Sender { get; }
        string Header { get; }
        string Footer { get; }
    }

    /// <summary>Sends the due report subscriptions and single mails (156 SubscriptionMailer).</summary>
    public interface ISubscriptionMailer
    {
        void SendSrsReports(EllaVanLib.ISMTPSettings serverParams, ISubscriptionMailParameters mailParameters, out string[] warnings);

        void SendMail(EllaVanLib.ISMTPSettings serverParams, string sender, string body, string subject, List<string> recipients, List<string> attachments);
    }
}

namespace sessioninterfaces
{
    /// <summary>A text box for a value that has a default (156 subscription wizard: the description).</summary>
    public class DefaultValueTextBox : System.Windows.Forms.TextBox
    {
    }
}
