/*
 * Fires once the watched number field exceeds the Value input.
 */
namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeFieldNumberWaitGreater : NodeFieldNumberWaitBase
	{
		protected override bool Compare(decimal left, decimal right) => left > right;
	}
}
