/*
 * Computes the power in double and converts the result back to decimal; a NaN or out-of-range
 * result throws OverflowException.
 */
using System;


namespace Elrolix.VisualScripting.Nodes
{
    class NodeNumberPower : NodeNumberOperation
    {
        protected override decimal GetResult(decimal left, decimal right)
        {
            return Convert.ToDecimal(Math.Pow(decimal.ToDouble(left), decimal.ToDouble(right)));
        }
    }
}
