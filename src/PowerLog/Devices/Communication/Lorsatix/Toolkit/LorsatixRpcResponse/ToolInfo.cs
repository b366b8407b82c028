/*
 * Property bag of descriptive strings about a tool plus an IsMarried flag; nothing here parses or
 * checks the values.
 */
namespace Devices.Communication.Lorsatix.Toolkit.LorsatixRpcResponse
{
    public class ToolInfo
    {
        public string Version { get; set; }
        public string Type { get; set; }
        public string Part { get; set; }
        public string Name { get; set; }
        public string Date { get; set; }
        public string Protocol { get; set; }
        public string Id { get; set; }
        public bool IsMarried { get; set; }
        public string RpcXmlProtocol { get; set; }
    }
}
