/*
 * Gives a remainder with the divisor's sign: for -7 and 3, -7 % 3 is -1, adding 3 gives 2, and 2 %
 * 3 gives 2.
 */
namespace Elrolix.VisualScripting.Nodes
{
    class NodeNumberModulo : NodeNumberOperation
    {
        protected override decimal GetResult(decimal left, decimal right)
        {
            return ((left % right) + right) % right;
        }
    }
}
