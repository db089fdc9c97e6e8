/*
 * Joins A followed by B into one string as the string operation's result.
 */
namespace Elrolix.VisualScripting.Nodes
{
    class NodeStringConcat : NodeStringOperation
    {
        protected override string GetResult(string left, string right)
        {
            return left + right;
        }
    }
}
