/*
 * Supplies the sum of the two numbers as NodeNumberOperation's GetResult, in decimal arithmetic.
 */
namespace Elrolix.VisualScripting.Nodes
{
    class NodeNumberAdd : NodeNumberOperation
    {
        protected override decimal GetResult(decimal left, decimal right)
        {
            return left + right;
        }
    }
}
