/*
 * Fires once the watched number field is at most Value.
 */
namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeFieldNumberWaitLowerOrEqual : NodeFieldNumberWaitBase
	{
		protected override bool Compare(decimal left, decimal right) => left <= right;
	}
}
