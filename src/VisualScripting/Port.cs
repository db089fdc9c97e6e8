/*
 * Port kinds told apart only by their type; ids and names come from VSObject.
 */
namespace Elrolix.VisualScripting
{
    internal abstract class Port : VSObject
    {
    }

    internal class PortEnter : Port
    {
    }

    internal class PortExit : Port
    {
    }

    internal class PortOut : Port
    {
    }
}
