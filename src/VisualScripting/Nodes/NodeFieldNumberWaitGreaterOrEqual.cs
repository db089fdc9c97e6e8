/*
 * Fires once the watched number field reaches or exceeds Value.
 */
namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeFieldNumberWaitGreaterOrEqual : NodeFieldNumberWaitBase
	{
		protected override bool Compare(decimal left, decimal right) => left >= right;
	}
}
