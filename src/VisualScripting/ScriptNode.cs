/*
 * A whole script definition read from JSON: its own ports, child nodes, links and variables. After
 * deserialization it builds maps from port id to port and to owning node, and from each link's
 * input id to its output id, with a reverse map from output to all inputs. Execution code uses
 * these maps to follow links and find nodes. Run hands the script to the current user's data to
 * start it.
 */
using System; using System.Collections.Generic; 
using System.Runtime.Serialization; 
using Elrolix.VisualScripting.Nodes; 
using Newtonsoft.Json;

namespace Elrolix.VisualScripting
{
    public class ScriptNode : BaseNode
    {
        [JsonProperty] internal Node[] nodes;
        [JsonProperty] internal LinkInfo[] links;
        [JsonProperty] internal ScriptVariable[] variables;
        
        private Dictionary<string, Node> portToNode; 
        private Dictionary<string, Port> allPorts;
        private Dictionary<string, string> directLinks;
        private Dictionary<string, List<string>> reverseLinks;

        [JsonIgnore] internal Node[] Nodes => nodes;
        [JsonIgnore] internal ScriptVariable[] Variables => variables;
        
        /// <summary>
        /// True when the port id is the input end of some link.
        /// </summary>
        public bool IsPortFromConnected(string portId) => directLinks.ContainsKey(portId);
        /// <summary>
        /// True when at least one link has this port id as its output.
        /// </summary>
        public bool IsPortToConnected(string portId) => reverseLinks.ContainsKey(portId);

        internal Port GetConnectedPort(Port portIn)
        {
            var id = GetConnectedPortId(portIn?.Id);
            return id != null ? GetPortById(id) : null;
        }

        internal Port GetPortById(string portId)
        {
            if (string.IsNullOrEmpty(portId))
                return null;
            return allPorts.TryGetValue(portId, out var port) ? port : null;
        }

        private string GetConnectedPortId(string portId)
        {
            return string.IsNullOrEmpty(portId) || !directLinks.TryGetValue(portId, out var v) ? null : v;
        }

        internal Node GetNodeWithPort(Port port)
        {
            // The script's own ports are in allPorts but not in portToNode, so they yield null
            // here.
            return portToNode.TryGetValue(port.Id, out var node) ? node : null;
        }

        internal Node GetNodeById(string nodeId)
        {
            // Linear scan that returns the first node with the given id.
            foreach (var node in Nodes)
            {
                if (node.Id == nodeId)
                    return node;
            }

            return null;
        }

        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context) //this method is automatically called when the object is deserialized from json
        {
            portToNode = new Dictionary<string, Node>();
            allPorts = new Dictionary<string, Port>();
            // The script's own ports are added first, then each node's; a repeated Id anywhere
            // throws from Dictionary.Add. Nodes and links must be present in the JSON, or these
            // loops throw.
            AddAllPorts(allPorts);
            foreach (var n in Nodes)
            {
                n.AddAllPortToNodeConnections(portToNode);
                n.AddAllPorts(allPorts);
            }
            OptimizeLinks();
        }

        private void OptimizeLinks()
        {
            directLinks = new Dictionary<string, string>();
            reverseLinks = new Dictionary<string, List<string>>();
            foreach (var v in links)
            {
                // Each input id maps to exactly one output, and a second link with the same input
                // throws. Outputs can fan out: links A→X and B→X give reverseLinks[X] = [A, B].
                directLinks.Add(v.Input, v.Output);
                if (!reverseLinks.TryGetValue(v.Output, out var list))
                {
                    list = new List<string>();
                    reverseLinks.Add(v.Output, list);
                }
                list.Add(v.Input);
            }
        }

        public bool ValidateScript()
        {
            foreach (var v in Nodes)
            {
                // The script is valid only if NodesManager knows every node type; the first
                // unknown type is logged and ends the check.
                if (NodesManager.GetNode(v.Type) == null)
                {
                    IxvotraLogger.Critical(
                        $"{Name} [{Id}] Script Validation Failed. Unknown Node Type {v.Type.ToString()}", true);
                    return false;
                }
            }

            return true;
        }

        public void Run(Dictionary<string, object> inputs, OnExitDelegatePublic onExit)
        {
            var data = DataManager.GetCurrentUserData();
            // Nothing runs when there is no current user data.
            data?.RunScript(this, onExit, inputs);
        }
    }
}
