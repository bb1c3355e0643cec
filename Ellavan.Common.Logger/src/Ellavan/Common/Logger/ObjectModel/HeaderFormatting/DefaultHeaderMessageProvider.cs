/*
 * Supplies header text from the environment info helper, and returns the exception's string form
 * instead if that helper throws.
 */
using System;

namespace Ellavan.Common.Logger.ObjectModel.HeaderFormatting;

/// <inheritdoc cref="IHeaderMessageProvider"/>
public class DefaultHeaderMessageProvider : IHeaderMessageProvider
{
    public string GetHeaderMessage()
    {
        try
        {
            return EnvironmentHelper.GetEnvironmentInfoMessage();
        }
        catch (Exception ex)
        {
            return string.Format("{0}", ex);
        }
    }
}
