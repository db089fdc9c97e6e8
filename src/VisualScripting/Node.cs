/*
 * A script node: the ports from BaseNode plus a node type and a meta string read from JSON.
 */
using System; using System.Collections.Generic; 
using Newtonsoft.Json;

namespace Elrolix.VisualScripting
{
    internal class Node : BaseNode
    {
        [JsonProperty] internal NodeType type;
        [JsonProperty] internal string meta;

        [JsonIgnore] public NodeType Type => type;
        [JsonIgnore] public string Meta => meta;
        
        /// <summary>
        /// Maps every port id on this node back to this node, in a dictionary shared by all nodes
        /// of a script.
        /// </summary>
        public void AddAllPortToNodeConnections(Dictionary<string, Node> portToNode)
        {
            AddPortsToNodeConnections(Enter, portToNode);
            AddPortsToNodeConnections(Exit, portToNode);
            AddPortsToNodeConnections(Input, portToNode);
            AddPortsToNodeConnections(Output, portToNode);
        }

        private void AddPortsToNodeConnections(Port[] ports, Dictionary<string, Node> portToNode)
        {
            if (ports == null) return;
            foreach (var v in ports)
            {
                // Add throws on a repeated port Id, so Ids must be unique across the whole
                // dictionary.
                portToNode.Add(v.Id, this);
            }
        }
    }
}
