/*
 * Fires when the watched string field differs from Value.
 */
namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeFieldStringWaitNotEqual : NodeFieldStringWaitBase
	{
		protected override bool Compare(string left, string right) => !string.Equals(left, right);
	}
}
