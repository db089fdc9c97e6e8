/*
 * Returns the product of the two numbers in decimal arithmetic.
 */
namespace Elrolix.VisualScripting.Nodes
{
    class NodeNumberMultiply : NodeNumberOperation
    {
        protected override decimal GetResult(decimal left, decimal right)
        {
            return left * right;
        }
    }
}
