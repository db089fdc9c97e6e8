/*
 * Fires when the watched boolean field equals the Value input.
 */
namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeFieldBoolWaitEqual : NodeFieldBoolWaitBase
	{
		protected override bool Compare(bool left, bool right) => left == right;
	}
}
