/*
 * Divides in decimal and rounds toward negative infinity, so -7 / 2 = -3.5 gives -4.
 */
using System;

namespace Elrolix.VisualScripting.Nodes
{
    class NodeNumberDivideAndFloor : NodeNumberOperation
    {
        protected override decimal GetResult(decimal left, decimal right)
        {
            return Math.Floor(left / right);
        }
    }
}
