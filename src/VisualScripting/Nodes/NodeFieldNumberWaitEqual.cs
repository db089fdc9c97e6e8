/*
 * Fires when the watched number field equals the Value input.
 */
namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeFieldNumberWaitEqual : NodeFieldNumberWaitBase
	{
		protected override bool Compare(decimal left, decimal right) => left == right;
	}
}
