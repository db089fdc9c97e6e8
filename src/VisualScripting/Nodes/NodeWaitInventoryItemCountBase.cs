// ReSharper disable once RedundantUsingDirective

// ReSharper disable once CheckNamespace
namespace Elrolix.VisualScripting.Nodes
{
    /// <summary>
    /// Fires the event only when the item's new total satisfies the subclass's comparison against
    /// the VALUE number input. The six subclasses supply &gt;, &lt;, &gt;=, &lt;=, == and !=, with
    /// the count widened to decimal.
    /// </summary>
    internal abstract class NodeWaitInventoryItemCountBase : EventNodeInventoryItemCountBase
    {
        protected override void OnItemCountChanged(int count, INodeRun nodeRun, OnExitDelegate doneCallback)
        {
            // VALUE is read again on every inventory update, not once when the node starts.
            var value = nodeRun.GetNumberInputByPortName(VALUE);
            // Example: with count 5, VALUE 3 and Greater, the event fires. Updates that fail the
            // test are ignored, and the subscription stays in place.
            if (Compare(count, value))
            {
                EventTriggered(nodeRun, doneCallback);
            }
        }

        /// <summary>
        /// left is the item's total count and right is VALUE.
        /// </summary>
        protected abstract bool Compare(decimal left, decimal right);
    }

    internal class NodeWaitInventoryItemCountGreater : NodeWaitInventoryItemCountBase
    {
        protected override bool Compare(decimal left, decimal right) => left > right;
    }

    internal class NodeWaitInventoryItemCountLower : NodeWaitInventoryItemCountBase
    {
        protected override bool Compare(decimal left, decimal right) => left < right;
    }

    internal class NodeWaitInventoryItemCountGreaterOrEqual : NodeWaitInventoryItemCountBase
    {
        protected override bool Compare(decimal left, decimal right) => left >= right;
    }

    internal class NodeWaitInventoryItemCountLowerOrEqual : NodeWaitInventoryItemCountBase
    {
        protected override bool Compare(decimal left, decimal right) => left <= right;
    }

    internal class NodeWaitInventoryItemCountEqual : NodeWaitInventoryItemCountBase
    {
        /// <summary>
        /// This is an exact decimal comparison, so a VALUE of 2.5 never equals a whole count.
        /// </summary>
        protected override bool Compare(decimal left, decimal right) => left == right;
    }
    
    internal class NodeWaitInventoryItemCountNotEqual : NodeWaitInventoryItemCountBase
    {
        protected override bool Compare(decimal left, decimal right) => left != right;
    }
}
