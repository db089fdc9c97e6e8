/*
 * Returns left minus right in decimal arithmetic.
 */
namespace Elrolix.VisualScripting.Nodes
{
    class NodeNumberSubtract : NodeNumberOperation
    {
        protected override decimal GetResult(decimal left, decimal right)
        {
            return left - right;
        }
    }
}
