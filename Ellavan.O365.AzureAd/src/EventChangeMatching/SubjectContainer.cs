/*
 * Pairs an item with a Subjects collection that is created once and never replaced, so callers
 * clear and refill it in place.
 */
using Ellavan.O365.AzureAdAuditDataModel;
using System.Collections.ObjectModel;


namespace Ellavan.O365.AzureAd.EventChangeMatching
{
    internal class SubjectContainer<T>
    {
        private T item;
        private readonly Collection<Subject> subjects = new Collection<Subject>(); 
        public T Item
        {
            get { return item; }
            set { item = value; }
        }


        public Collection<Subject> Subjects
        {
            get { return subjects; }
        }
    }
}
