/*
 * Returns left divided by right in decimal; a zero right throws DivideByZeroException.
 */
namespace Elrolix.VisualScripting.Nodes
{
    internal class NodeNumberDivide : NodeNumberOperation
    {
        protected override decimal GetResult(decimal left, decimal right)
        {
            return left / right;
        }
    }
}
