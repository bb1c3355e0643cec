/*
 * Disposable contract whose only member, Start, takes no arguments and returns nothing.
 */
using System;

namespace Ellavan.DataClassification.Core
{
    public interface IDataClassificationSettingsEventsObserver : IDisposable
    {
        void Start();
    }
}
