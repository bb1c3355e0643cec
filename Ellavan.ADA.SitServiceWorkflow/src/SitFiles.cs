/*
 * Builds file paths under a base folder and scans directory objects for a domain identifier.
 * StoragePaths treats two ADAICFiles names as subfolders of the base folder and gives every file
 * an .xml name. ObjectTypeHandler keeps the identifier of the first matching domain object it is
 * given and ignores all later objects.
 */
using Ellavan.ADA.AicIntegration;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.DN;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.SitServiceWorkflow;
using System;
using System.IO;

sealed class StoragePaths
{
    private readonly string mFolder;

    public StoragePaths(string folder)
    {
        mFolder = folder;
    }

    public string GetBasePath()
    {
        return mFolder;
    }

    public string GetConfigFolder()
    {
        return Path.Combine(GetBasePath(), ADAICFiles.ADA_DB_FILE_NAME);
    }

    public string GetLogFolder()
    {
        return Path.Combine(GetBasePath(), ADAICFiles.ADA_TACT_INDEX_FILE_NAME);
    }

    public string GetConfigFilePath(string fileName)
    {
        return Path.Combine(GetConfigFolder(), GetXmlFileName(fileName));
    }

    public string GetLogFilePath(string fileName)
    {
        return Path.Combine(GetLogFolder(), GetXmlFileName(fileName));
    }

    private string GetXmlFileName(string fileName)
    {
        // The directory part and only the last extension are dropped: sub\a.b.txt becomes a.b.xml.
        return Path.GetFileNameWithoutExtension(fileName) + ".xml";
    }
}

internal sealed class ObjectTypeHandler : IADObjectHandler
{
    string mDomainId;
    public void Process(ADObject obj)
    {
        if (mDomainId != null)  // Search it once
            return;
        if (!obj.m_strObjectType.Equals(ADAICConsts.AD_DOMAIN_DNS_OBJECT_TYPE, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }
        // An object is taken only if it has the AD_DOMAIN_DNS_OBJECT_TYPE type and a matching
        // AD_OBJECT_CATEGORY_PROP. A match without an identifier property, or with a null
        // identifier value, leaves the handler waiting for a later object.
        if (obj.m_arrProps.Contains(ADAICConsts.AD_OBJECT_CATEGORY_PROP) &&
            String.Equals(((ADProp) obj.m_arrProps[ADAICConsts.AD_OBJECT_CATEGORY_PROP]).m_value, ADAICConsts.AD_OBJECT_CATEGORY_DOMAIN_DNS, StringComparison.OrdinalIgnoreCase))
        {
            if (obj.m_arrProps.Contains(ADAICConsts.AD_OBJECT_IDENTIFIER_PROP))
            {
                ADProp ob = (ADProp) obj.m_arrProps[ADAICConsts.AD_OBJECT_IDENTIFIER_PROP];
                mDomainId = ob.m_value;
            }
        }
    }
    /// <summary>
    /// Returns null until a matching object with an identifier has been processed.
    /// </summary>
    public string GetResolvedValue()
    {
        return mDomainId;
    }
}
