/*
 * Builds a common configuration from the configuration and audit archive roots, and container
 * configurations keyed by Guid from the configuration root alone.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common.Core.Configurations.Nodes;

namespace Ellavan.Spa.Common.Sit.Config.Extractor
{
	internal interface IConfigurationExtractor
	{
		CommonConfiguration GetCommonConfiguration(IConfigurationRootNode cfgRoot, IAuditArchiveRootNode aaConfigRoot);

		Dictionary<Guid, ContainerConfiguration> GetContainerConfiguration(IConfigurationRootNode cfgRoot);
	}
}
