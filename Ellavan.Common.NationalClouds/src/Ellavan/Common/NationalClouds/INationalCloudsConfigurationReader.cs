/*
 * Contract that reads a NationalCloudTemplateReference from a repository path for a given Guid
 * identity.
 */
using System;

namespace Ellavan.Common.NationalClouds
{
    public interface INationalCloudsConfigurationReader
    {
        NationalCloudTemplateReference Read(string repositoryPath, Guid Identity);
    }
}
