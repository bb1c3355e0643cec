/*
 * Classifier settings: enable flags for classification and for search, a REST API switch, user
 * name and host, a classified-pack receive timeout and retry settings.
 */
using System;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.ReflectionLogger;

namespace Ellavan.O365.Spa.Core.DataClassification.Configuration
{
    public interface IClassifierConfiguration
    {
        bool Enabled { get; }
        bool EnabledForSearch { get; }
        bool UseRestApi { get; }
        string UserName { get; }
        string Host { get; }
        TimeSpan ReceiveClassifiedPackTimeout { get; }
        RetryConfiguration RetryConfiguration { get; }
    }
}
