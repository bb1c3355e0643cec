using System;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.Auditing.Services
{
    // Missing from the tree; written from their implementations (MessageThrottling,
    // SystemHealthEventThrottlingNotifier, MessageThrottlingNotificationStore,
    // MessageThrottlingSettingsManager). The first name is spelt as its implementation spells it.

    public interface IMesageThrottling
    {
        void ProcessEvent(ServiceRecord record);
    }

    public interface IMessageThrottlingNotifier
    {
        bool TryNotify(ServiceRecord record);
    }

    public interface IMessageThrottlingNotificationStorage
    {
        bool TryLoad(out DateTime timestamp);

        void Save(DateTime timestamp);
    }

    public interface IMessageThrottlingNotificationSettingsManager
    {
        MessageThrottlingNotificationSettings Load();

        void Save(MessageThrottlingNotificationSettings settings);
    }
}
