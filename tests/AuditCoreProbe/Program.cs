// Test helper: the other process of tests/Security.Tests/AuditCore*Tests. It works in the data
// folder that ELLAVAN_AUDITCORE_DATA names.
//   store PATH NAME VALUE  stores a node with one attribute at PATH, creating the path.
//   serve SERVICE          serves SERVICE (reply: "echo" = request's "text" + "!") until stdin closes.
using System;
using Ellavan.AuditCore;

static class Program
{
    static int Main(string[] args)
    {
        if (args[0] == "store")
        {
            var node = ACNodeFactory.CreateNode(args[1]);
            node.SetAttribute(args[2], args[3]);
            ConfigServerFactory.GetInstance().Store(node, EnumStoreMode.CreatePath);
            return 0;
        }
        using (CServiceManager.RegisterACService(new Echo(), args[1]))
        {
            Console.WriteLine("ready");
            Console.In.ReadToEnd();
        }
        return 0;
    }

    sealed class Echo : IRequestProcessor
    {
        public IACNode ProcessRequest(IACNode request)
        {
            var reply = ACNodeFactory.CreateNode("Reply");
            reply.SetAttribute("echo", request.GetAttributeString("text") + "!");
            return reply;
        }

        public void Dispose() { }
    }
}
