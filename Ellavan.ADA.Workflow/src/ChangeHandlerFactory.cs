/*
 * Builds the change handlers that report Active Directory, Group Policy and Exchange changes for
 * one task. Each Create method first checks whether the task has recipient addresses for that
 * area. If it does, it builds one default handler from the area's configuration, a mail subject
 * and the current collection state. The result is always a SafeCompositeChangeHandler tagged with
 * the area's ChangeProviderType, holding that one handler or none.
 */
using System.Collections.Generic;
using System.IO;

using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Workflow;
using IChangeHandler = Ellavan.ADA.Workflow.IChangeHandler;
using Ellavan.ADA.Workflow.Common;

using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Reporting.MailNotification.Common;

internal sealed class ChangeHandlerFactory
{
    private CTaskInfo taskInfo;
    private ILogger logger;
    /// <summary>
    /// This domain is used only in mail subjects. The collection state is looked up by
    /// taskInfo.DomainName instead.
    /// </summary>
    private string domainName;

    public ChangeHandlerFactory(CTaskInfo taskInfo, ILogger logger, string aaDomain)
    {
        this.taskInfo = taskInfo;
        this.logger = logger;
        this.domainName = aaDomain;
    }

    private string GetSubject(string productName)
    {
        return ReportHelper.GetSubject(this.domainName, productName);
    }

    public IChangeHandler CreateActiveDirectoryHandler()
    {
        var listHandlers = new List<IChangeHandler>();

        // With no addresses the list stays empty, so the caller gets a composite with no handlers
        // rather than null.
        if (this.taskInfo.lstAdminAddrs.Count > 0)
        {
            CollectionState collectorState = ReportHelper.GetCollectionState(this.logger, this.taskInfo.DomainName);
            string subject = this.GetSubject(ProductInfo.ActiveDirectoryCollectorInfo.ProductDisplayName);
            // The extra data path is the repository base directory, then the e-mail data
            // directory, then the adcr subfolder.
            string additionalPath = Path.Combine(Path.Combine(this.taskInfo.Repository.BaseDirectory, UntranslatableRes.EMailDataDirectory), UntranslatableRes.adcr);
            listHandlers.Add(ConveyorFactoryHelper.CreateDefaultChangeHandler(this.taskInfo.ActiveDirectoryConfiguration, ProductInfo.ActiveDirectoryCollectorInfo, ResourceStrings.LookupString(2110817636), subject, collectorState, additionalPath));
        }

        // The last argument is passed as null for every handler this factory builds.
        return new SafeCompositeChangeHandler(listHandlers, ChangeProviderType.ActiveDirectory, this.logger, null);
    }

    public IChangeHandler CreateGroupPolicyHandler()
    {
        var listHandlers = new List<IChangeHandler>();

        if (this.taskInfo.lstPolicyAdminAddrs.Count > 0)
        {
            CollectionState collectorState = ReportHelper.GetCollectionState(this.logger, this.taskInfo.DomainName);
            string subject = this.GetSubject(ProductInfo.ActiveDirectoryCollectorInfo.ProductDisplayName);
            // Unlike the other two handlers, this one gets the repository base directory itself as
            // its extra path.
            listHandlers.Add(ConveyorFactoryHelper.CreateDefaultChangeHandler(this.taskInfo.GroupPolicyConfiguration, ProductInfo.GroupPolicyCollectorInfo, ResourceStrings.LookupString(2110818053), subject, collectorState, this.taskInfo.Repository.BaseDirectory));
        }

        return new SafeCompositeChangeHandler(listHandlers, ChangeProviderType.GroupPolicy, this.logger, null);
    }

    public IChangeHandler CreateExchangeHandler()
    {
        var listHandlers = new List<IChangeHandler>();

        if (this.taskInfo.lstExchangeAdminAddrs.Count > 0)
        {
            CollectionState collectorState = ReportHelper.GetCollectionState(this.logger, this.taskInfo.DomainName);
            string subject = this.GetSubject(ProductInfo.ExchangeCollectorInfo.ProductDisplayName);
            // Same layout as the Active Directory path, ending in the ecr subfolder.
            string additionalPath = Path.Combine(Path.Combine(this.taskInfo.Repository.BaseDirectory, UntranslatableRes.EMailDataDirectory), UntranslatableRes.ecr);
            listHandlers.Add(ConveyorFactoryHelper.CreateDefaultChangeHandler(this.taskInfo.ExchangeConfiguration, ProductInfo.ExchangeCollectorInfo, ResourceStrings.LookupString(2110818096), subject, collectorState, additionalPath));
        }

        return new SafeCompositeChangeHandler(listHandlers, ChangeProviderType.Exchange, this.logger, null);
    }
}
