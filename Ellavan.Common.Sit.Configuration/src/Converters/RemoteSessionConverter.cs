/*
 * Reads remote session settings from the AuditArchive child of the common settings node. It reads
 * whether a custom account is used and the archive path, with environment variables expanded. Only
 * when a custom account is used does it also read the account and password, taken from the node
 * that the injected delegate returns.
 */
using System;

using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.Sessions.Configuration;
using Ellavan.AuditCore;

namespace Ellavan.Common.Sit.Configuration.Converters
{
    public class RemoteSessionConverter : IConverter<IACNode, RemoteSessionsConfiguration>
    {
        private readonly Func<IACNode> _getActiveAuditArchiveNode;

        public RemoteSessionConverter(Func<IACNode> getActiveAuditArchiveNode)
        {
            _getActiveAuditArchiveNode = getActiveAuditArchiveNode;
        }


        public RemoteSessionsConfiguration Convert(IACNode commonNode)
        {


            using (var nodeAuditArchive = commonNode.GetChildByName(NodesReader.NodeNames.Root.CommonSettings.AuditArchive.Name))
            {

                // Guards against a missing AuditArchive child before any attribute is read.
                Throw.IfNullElseReturn(nodeAuditArchive);



                bool useCustomAccount = nodeAuditArchive.GetAttributeBool(NodesReader.NodeNames.Root.CommonSettings.AuditArchive.UseCustomAccount);
                string path = nodeAuditArchive.GetAttributeString(NodesReader.NodeNames.Root.CommonSettings.AuditArchive.Path);
                path = Environment.ExpandEnvironmentVariables(path);
                // User and password stay null unless the custom-account flag is set.
                string user = null;
                string password = null;
                if (useCustomAccount)
                {
                    // The active archive node is opened only on this path and is disposed as soon
                    // as both credentials are read.
                    using (var nodeWorkingFolder = _getActiveAuditArchiveNode())
                    {
                        user = nodeWorkingFolder.GetAttributeString(NodesReader.NodeNames.AuditArchiveRoot.LongTermStorage.ActiveStorage.Account);
                        password = nodeWorkingFolder.GetAttributeString(NodesReader.NodeNames.AuditArchiveRoot.LongTermStorage.ActiveStorage.Password);

                    }

                }


                return new RemoteSessionsConfiguration(useCustomAccount, path, user, password);
            }



        }



    }
}
