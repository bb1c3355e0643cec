/*
 * Abstract base that creates one SingleInstance for each container configuration and disposes them
 * together. Each instance is named with a resource-string prefix followed by the container Id.
 * Subclasses decide in MoveNext what to do with the collected instances.
 */
using System.Collections.ObjectModel;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using System.Collections.Generic;
using System;
using Ellavan.Common.Services.Threading;

internal abstract class SingleInstanceGuard2 : IDisposableCursor, IDisposable
{
    public abstract bool MoveNext();

    private readonly System.Collections.ObjectModel.Collection<SingleInstance> m_SingleInstances = new System.Collections.ObjectModel.Collection<SingleInstance>();
    protected SingleInstanceGuard2(IEnumerable<CommonContainerConfiguration> containerConfigurations)
    {
        foreach (CommonContainerConfiguration containerConfiguration in containerConfigurations)
        {
            // Two configurations with the same Id give two SingleInstance objects with the same
            // name.
            GetSingleInstances().Add(new SingleInstance(string.Format("{0}{1}", ResourceStrings.GetString(761927478), containerConfiguration.Id)));
        }
    }

    /// <summary>
    /// Disposes the instances in the order the constructor created them.
    /// </summary>
    public virtual void Dispose()
    {
        foreach (SingleInstance singleInstance in GetSingleInstances())
        {
            singleInstance.Dispose();               
        }
       
    }

    protected System.Collections.ObjectModel.Collection<SingleInstance> GetSingleInstances()
    {
        return m_SingleInstances;
    }
}
