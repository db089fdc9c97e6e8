/*
 * Fires when the watched string field equals the Value input.
 */
namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeFieldStringWaitEqual : NodeFieldStringWaitBase
	{
		protected override bool Compare(string left, string right) => string.Equals(left, right);
	}
}
