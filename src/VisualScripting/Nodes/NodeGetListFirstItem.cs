/*
 * Reuses the index lookup with a fixed index of 0, so an empty list is logged as out of bounds.
 */
using UnityEngine;

namespace Elrolix.VisualScripting.Nodes
{
    internal class NodeGetListFirstItem : NodeGetListItemAtIndex
    {
        protected override int GetItemIndex(INodeRun nodeRun)
        {
            return 0;
        }
    }
}
