/*
 * Fires once the watched number field drops below Value.
 */
namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeFieldNumberWaitLower : NodeFieldNumberWaitBase
	{
		protected override bool Compare(decimal left, decimal right) => left < right;
	}
}
