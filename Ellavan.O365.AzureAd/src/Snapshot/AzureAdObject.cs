/*
 * Holds one object identifier as a Guid behind a plain get/set property, with no validation.
 */
using System;

namespace Ellavan.O365.AzureAd.Snapshot
{
    public class AzureAdObject
    {
        private Guid _id;

        // ReSharper disable once InconsistentNaming
        public Guid ObjectId
        {
            get {return _id;}
            set { _id = value; }
        }
    }
}
