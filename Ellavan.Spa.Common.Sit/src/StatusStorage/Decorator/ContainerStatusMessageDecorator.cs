/*
 * Sits in front of an IContainerStatus and changes only free-text messages. The sourced AddError
 * and AddWarning overloads run the message through the matching formatter, and every other member,
 * including all exception-based import failure and warning records, forwards its arguments
 * unchanged. CommonStatusMessageDecorator.GetContainerStatus creates it with the parent's
 * formatters, so a container's sourced messages get the same rewriting as the common status's. No
 * locking or validation happens here.
 */
using Ellavan.Spa.Common.Core.Configurations;
using System;

namespace Ellavan.Spa.Common.Sit.StatusStorage.Decorator
{
  internal class ContainerStatusMessageDecorator : IContainerStatus, IStatusClient
  {
    private IContainerStatus containerStatus;
    private Func<string, string> formatErrorMessage;
    private Func<string, string> formatWarningMessage;

    public ContainerStatusMessageDecorator(IContainerStatus containerStatus, Func<string, string
> formatErrorMessage, Func<string, string> formatWarningMessage)
    {
      this.containerStatus = containerStatus;
      this.formatErrorMessage = formatErrorMessage;
      this.formatWarningMessage = formatWarningMessage;
    }

    public void Clear(string source) => this.containerStatus.Clear(source);

    public void AddError(string message) => this.containerStatus.AddError(message);

    public void AddWarning(string message) => this.containerStatus.AddWarning(message);

    /// <summary>
    /// The source is passed as given and only the message goes through the formatter, while the
    /// unsourced overload above skips formatting entirely.
    /// </summary>
    public void AddError(string source, string message) => this.containerStatus.AddError(source, this.formatErrorMessage(message));

    public void AddWarning(string source, string message) => this.containerStatus.AddWarning(source, this.formatWarningMessage(
message));

    /// <summary>
    /// The exception is forwarded as is. Neither formatter is applied to it, nor to itemName in the
    /// item methods below.
    /// </summary>
    public void AddZeroSessionImportContainerFailed(Exception exception) => this.containerStatus.
AddZeroSessionImportContainerFailed(exception);

    public void AddHistoricalSessionImportContainerFailed(Exception exception, DateTime sessionTime) 
=> this.containerStatus.AddHistoricalSessionImportContainerFailed(exception, sessionTime);

    public void AddZeroSessionImportItemFailed(
      Exception exception,
      string itemName,
      HostItemKey itemKey)
    {
      this.containerStatus.AddZeroSessionImportItemFailed(exception, itemName, itemKey);
    }

    public void AddZeroSessionImportItemWarning(
      Exception exception,
      string itemName,
      HostItemKey itemKey)
    {
      this.containerStatus.AddZeroSessionImportItemWarning(exception, itemName, itemKey);
    }

    public void AddHistoricalSessionImportItemFailed(
      Exception exception,
      string itemName,
      HostItemKey itemKey,
      DateTime sessionTime)
    {
      this.containerStatus.AddHistoricalSessionImportItemFailed(exception, itemName, itemKey, sessionTime);
    }

    public void AddHistoricalSessionImportItemWarning(
      Exception exception,
      string itemName,
      HostItemKey itemKey,
      DateTime sessionTime)
    {
      this.containerStatus.AddHistoricalSessionImportItemWarning(exception, itemName, itemKey, sessionTime);
    }
  }
}
