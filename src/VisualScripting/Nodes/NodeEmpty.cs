/*
 * Adds no logic of its own; all behavior comes from NodeLogicBase.
 */
namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeEmpty : NodeLogicBase
	{
		
	}
}
