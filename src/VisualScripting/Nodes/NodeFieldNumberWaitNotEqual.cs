/*
 * Fires once the watched number field differs from Value.
 */
namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeFieldNumberWaitNotEqual : NodeFieldNumberWaitBase
	{
		protected override bool Compare(decimal left, decimal right) => left != right;
	}
}
