/*
 * Base for every node's logic: it holds the shared port-name constants, the default exit behaviour
 * and a per-run data cache. A subclass sets its outputs and calls RunExit or RunDefaultExit, which
 * pass the chosen exit port and a cleanUp flag to the done callback. Long-running nodes store
 * per-run state with CacheData and take it back with GetData in Stop.
 */
using System.Collections.Generic;

namespace Elrolix.VisualScripting.Nodes
{
    abstract class NodeLogicBase
    {
        /// <summary>
        /// These are the port names nodes look up; renaming one changes which port a node reads or
        /// writes.
        /// </summary>
        internal const string OUTPUT = "Output";
        internal const string INPUT = "Input";
        protected const string EXIT = "Exit";
        protected const string VALUE = "Value";
        protected const string COUNT = "Count";
        protected const string RESET = "Reset";
        protected const string DELTA = "Delta";
        protected const string RESULT = "Result";
        protected const string LIST = "List";
        protected const string BODY = "Body";
        protected const string INDEX = "Index";
        protected const string ITEM = "Item";
        protected const string ID = "Id";
        protected const string PATH = "Path";
        protected const string A = "A";
        protected const string B = "B";
        protected const string MIN = "Min";
        protected const string MAX = "Max";
        protected const string TRUE = "True";
        protected const string FALSE = "False";
        protected const string CACHE = "Cache";
        protected const string EVENT = "Event";
        protected const string STRING = "String";
        protected const string SUB_STRING = "Substring";
        protected const string DISCOUNT = "Discount";
        protected const string PRICE = "Price";
        protected const string TIME_STAMP = "TimeStamp";
        protected const string PRODUCT_ID = "ProductId";
        protected const string SESSION = "Session";
        protected const string MULTIPLIER = "Multiplier";
        protected const string TEMPLATE = "Template";
        protected const string ELEMENT = "Element";
        protected const string ITERATIONS = "Iterations";
        protected const string PURCHASED = "Purchased";
        protected const string ENDED = "Ended";
        
        internal const string GAME_EVENT = "GameEvent";

        protected const string INTERNAL_VARIABLE_ID = "INTERNAL_VARIABLE_ID";
        protected const string INTERNAL_SCRIPT_ID = "INTERNAL_SCRIPT_ID";

        /// <summary>
        /// NodesManager holds one instance per node type, so this state is keyed by run to keep
        /// concurrent runs apart.
        /// </summary>
        readonly Dictionary<INodeRun, object> _cachedData = new Dictionary<INodeRun, object>();
        
        /// <summary>
        /// By default the node leaves through its default exit with cleanUp true; simple nodes call
        /// this after setting their outputs.
        /// </summary>
        public virtual void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
        {
            RunDefaultExit(nodeRun, doneCallback, true);
        }

        public virtual void RunInnerLogic(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
        {
        }

        protected void RunExit(INodeRun nodeRun, OnExitDelegate doneCallback, bool cleanUp = true)
        {
            RunExit(nodeRun, doneCallback, EXIT, cleanUp);
        }
        
        /// <summary>
        /// Looks the exit up by name on the run's node; a null callback makes the exit do nothing.
        /// </summary>
        protected void RunExit(INodeRun nodeRun, OnExitDelegate doneCallback, string exitPortName, bool cleanUp = true)
        {
            var portExit = nodeRun.GetNode().GetPortExitByName(exitPortName);

            doneCallback?.Invoke(portExit, cleanUp);
        }

        protected void RunDefaultExit(INodeRun nodeRun, OnExitDelegate doneCallback, bool cleanUp)
        {
            var portExit = nodeRun.GetNode().GetDefaultPortExit();
            doneCallback?.Invoke(portExit, cleanUp);
        }

        protected virtual bool ShouldCleanUpBeforeExiting()
        {
            return true;
        }

        /// <summary>
        /// Calls Stop unless a subclass overrides ShouldCleanUpBeforeExiting to return false.
        /// </summary>
        public void StopBeforeExiting(INodeRun nodeRun)
        {
            if (ShouldCleanUpBeforeExiting())
                Stop(nodeRun);
        }

        public virtual void Stop(INodeRun nodeRun)
        {
        }

        /// <summary>
        /// Returns false unless the subclass allows auto-start. Otherwise it returns true only when
        /// no enter port is connected, which includes a node with no enter list.
        /// </summary>
        public bool ShouldAutoStartNode(Node node, INodeEnvironment environment)
        {
            if (!CanNodeBeAutoStarted())
                return false;

            var anyEnterIsConnected = false;
            if (node.Enter != null)
            {
                foreach (var port in node.Enter)
                {
                    if (environment.IsPortToConnected(port))
                    {
                        anyEnterIsConnected = true;
                        break;
                    }
                }
            }

            return !anyEnterIsConnected;
        }

        /// <summary>
        /// The result depends only on whether the node has any enter port.
        /// </summary>
        public bool ShouldRunNodeForOutput(Node node, INodeEnvironment environment)
        {
            return !node.HasAnyEnter;
        }

        protected virtual bool CanNodeBeAutoStarted()
        {
            return false;
        }

        /// <summary>
        /// A later call for the same run overwrites the earlier value.
        /// </summary>
        protected void CacheData(INodeRun nodeRun, object obj)
        {
            if (_cachedData.ContainsKey(nodeRun))
                _cachedData[nodeRun] = obj;
            else
                _cachedData.Add(nodeRun, obj);
        }

        /// <summary>
        /// Stores the action as object; GetData returns it untyped, so callers cast it back to
        /// Action.
        /// </summary>
        protected void CacheData(INodeRun nodeRun, System.Action obj)
        {
            CacheData(nodeRun, (object) obj);
        }
        
        /// <summary>
        /// Returns the cached value and removes it, so a second call for the same run returns null;
        /// a run with nothing cached also gets null.
        /// </summary>
        protected object GetData(INodeRun nodeRun)
        {
            if (_cachedData.ContainsKey(nodeRun))
            {
                var res = _cachedData[nodeRun];
                _cachedData.Remove(nodeRun);
                return res;
            }

            return null;
        }
    }
}
