/*
 * Holds a node's four port arrays (enter, exit, input and output) as JSON fields and provides
 * lookups over them. Each lookup walks one array in order and treats a null array as empty, so a
 * node without ports of a kind yields null or false instead of throwing. AddAllPorts registers
 * ports by Id into a dictionary that the caller fills across many nodes.
 */
using System; using System.Collections.Generic; 
using Newtonsoft.Json;

namespace Elrolix.VisualScripting
{
    public abstract class BaseNode : VSObject
    {
        [JsonProperty] internal PortEnter[] enter;
        [JsonProperty] internal PortExit[] exit;
        [JsonProperty] internal PortIn[] input;
        [JsonProperty] internal PortOut[] output;

        [JsonIgnore] internal PortEnter[] Enter => enter;
        [JsonIgnore] internal PortExit[] Exit => exit;
        [JsonIgnore] internal PortIn[] Input => input;
        [JsonIgnore] internal PortOut[] Output => output;

        /// <summary>
        /// The null-conditional makes a null array compare as false instead of throwing.
        /// </summary>
        [JsonIgnore] internal bool HasAnyEnter => Enter?.Length > 0;

        internal void AddAllPorts(Dictionary<string, Port> allPorts)
        {
            AddPorts(Enter, allPorts);
            AddPorts(Exit, allPorts);
            AddPorts(Input, allPorts);
            AddPorts(Output, allPorts);
        }

        private void AddPorts(Port[] ports, Dictionary<string, Port> allPorts)
        {
            if (ports == null) return;
            foreach (var v in ports)
            {
                // Dictionary.Add throws on a repeated Id, so port Ids must be unique across
                // everything added to the same dictionary, not just within this node.
                allPorts.Add(v.Id, v);
            }
        }

        internal bool ContainsExitPort(PortExit portExit)
        {
            return ContainsPort(Exit, portExit);
        }
        
        internal bool ContainsInPort(Port portIn)
        {
            return ContainsPort(Input, portIn);
        }
        
        private bool ContainsPort(Port[] ports, Port port)
        {
            if (ports == null) return false;
            foreach (var v in ports)
            {
                // These classes do not override ==, so this is a reference comparison: only the
                // same port object matches, not another port with an equal Id.
                if (v == port) return true;
            }
            return false;
        }

        internal PortExit GetPortExitByName(string portName)
        {
            return GetPortByName(Exit, portName) as PortExit;
        }

        internal PortEnter GetPortEnterByName(string portName)
        {
            return GetPortByName(Enter, portName) as PortEnter;
        }

        internal PortIn GetPortInByName(string portName)
        {
            return GetPortByName(Input, portName) as PortIn;
        }

        internal PortOut GetPortOutByName(string portName)
        {
            return GetPortByName(Output, portName) as PortOut;
        }

        private Port GetPortByName(Port[] ports, string portName)
        {
            if (ports == null) return null;
            foreach (var v in ports)
            {
                // The first match wins, so a later port with the same name can't be reached by
                // name.
                if (v.Name == portName) return v;
            }
            return null;
        }

        internal PortExit GetDefaultPortExit()
        {
            // The first exit port is the default; a null or empty Exit array gives null.
            return (Exit?.Length ?? 0) <= 0 ? null : Exit[0];
        }
    }
}
