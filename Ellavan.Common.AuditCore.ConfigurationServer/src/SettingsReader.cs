/*
 * Reads two optional integer settings from one configuration node and owns that node, disposing it
 * when the reader is disposed.
 */
using System;
using Ellavan.AuditCore;

internal sealed class SettingsReader : IDisposable {
    private readonly IACNode node;
    
    public SettingsReader(IACNode root) {
        this.node = (root ?? throw new ArgumentNullException(nameof(root)));
    }
    
    public int? GetPrimaryValue() {
        IACNodeAttribute iACNodeAttribute = this.node.CheckAttribute(LicenseKeys.ProductLicenseKeys.ProductSettingKeyBm);
        // An absent attribute yields null rather than a default, so callers can tell a missing
        // setting from zero.
        if (iACNodeAttribute == null)
        {
            return null;
        }
        return new int?(iACNodeAttribute.GetInt32());
    }
    
    public int? GetSecondaryValue() {
        IACNodeAttribute iACNodeAttribute = this.node.CheckAttribute(LicenseKeys.ProductLicenseKeys.ProductSettingKeyBl);
        if (iACNodeAttribute == null)
        {
            return null;
        }
        return new int?(iACNodeAttribute.GetInt32());
    }
    
    public void Dispose() {
        ((IDisposable)this.node).Dispose();
    }
}
