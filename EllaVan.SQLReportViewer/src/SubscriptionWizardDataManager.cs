/*
 * Backs the subscription wizard: it builds a summary of the subscription being created and, when
 * applied, adds it to the stored subscription collection. State formats the mail addresses,
 * visible parameters, schedule, send-if-empty choice and delivery extension into one localized
 * string. Storage goes through a SubscriptionManager built from the path that the provider's
 * IChangeReporterSubscriptionProvider supplies. That manager is loaded before its collection is
 * read or extended, and Apply saves it afterwards. State and Apply both lock the shared wizard
 * data object, so they never run at the same time.
 */
using System;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVan.SQLReportViewer.Subscription;
using sessioninterfaces.Collection;

internal sealed class SubscriptionWizardDataManager : IWizardDataManager
{
    private SubscriptionWizardData _WizardData;

    public SubscriptionWizardDataManager(SubscriptionWizardData wizardData)
    {
        _WizardData = wizardData;
    }

    /// <summary>
    /// Generates a message about the operation that will be applied on the box click
    /// </summary>
    public string State
    {
        get
        {
            // Locking the wizard data stops the summary from being built while Apply, or other
            // code locking the same object, is using it.
            lock (_WizardData)
            {
                string MailSting = string.Empty;

                foreach (MailAddress address in _WizardData.Subscription.MailAddresses)
                {
                    // Each address ends with a newline, so the list is newline-terminated, last
                    // entry included. With no addresses the string stays empty.
                    MailSting += address.Mail + Environment.NewLine;
                }

                string ParametersInfo = string.Empty;
                foreach (ReportParameterInfoEx param in _WizardData.Subscription.ReportParameters.ReportParameters)
                {
                    // Parameters marked not visible, as the parameter handlers in this program
                    // mark them, are left out of the summary.
                    if (param.Visible)
                    {
                        ParametersInfo += String.Format(LocalizedResources.LocalizedString60(), param.DisplayName, param.SummaryString) + Environment.NewLine;
                    }
                }

                // The argument order fixes the placeholder order in the localized format:
                // subscription name, report name, mail list, parameters, schedule, send-if-empty
                // text and extension name.
                return String.Format(LocalizedResources.LocalizedString71(),
                                     new object[]
                                     {
                                         _WizardData.Subscription.Name,
                                         _WizardData.Subscription.Report.Name,
                                         MailSting,
                                         ParametersInfo,
                                         _WizardData.Subscription.ScheduleInfo.ToString(),
                                         _WizardData.Subscription.SendIfEmpty
                                             ? StringDecoder.LookupString(-310019707)
                                             : StringDecoder.LookupString(-310019586),
                                         _WizardData.Subscription.Extension.Name
                                     });
            }
        }
    }


    /// <summary>
    /// Retrieve manager of the subscriptions collection
    /// </summary>
    SubscriptionManager GetSubscriptionManager()
    {
        // Each call builds and loads a new manager, so the collection reflects what is stored at
        // the time of the call.
        IChangeReporterSubscriptionProvider subscriptionSupport = _WizardData.ProviderReference.SupportedInterface<IChangeReporterSubscriptionProvider>();

        SubscriptionManager subscriptionManager = new SubscriptionManager(subscriptionSupport.GetSubscriptionDataPath(_WizardData.ProviderReference));
        subscriptionManager.Load();

        return subscriptionManager;
    }


    /// <summary>
    /// Retrieves a collection of subscriptions that exist right now
    /// </summary>
    public Collection<Subscription> GetSubscriptions()
    {
        // Returns the collection of a manager loaded for this call only. Adding to it stores
        // nothing, because nothing here saves that manager.
        return GetSubscriptionManager().Collection;
    }

    #region IWizardDataManager Members

    public void Apply()
    {
        lock (_WizardData)
        {
            // Repeats GetSubscriptionManager's steps inline and then saves. Loading first means
            // the stored subscriptions are already in the collection when the new one is added and
            // the whole collection is saved.
            IChangeReporterSubscriptionProvider subscriptionSupport = _WizardData.ProviderReference.SupportedInterface<IChangeReporterSubscriptionProvider>();

            SubscriptionManager subscriptionManager = new SubscriptionManager(subscriptionSupport.GetSubscriptionDataPath(_WizardData.ProviderReference));
            subscriptionManager.Load();
            subscriptionManager.Collection.Add(_WizardData.Subscription);
            subscriptionManager.Save();
        }
    }

    #endregion

}
