/*
 * Groups a profile object and four manager references as internal fields; the class has no
 * behaviour of its own.
 */
using Elrolix.Data.SmartObjects;
using Elrolix.SmartObjects.Analytics;

namespace Elrolix.SmartObjects
{
    public class UserConditionData
    {
        internal IxvotraProfile Profile;
        internal AbTestsManager AbTestsManager;
        internal Manager SmartManager;
        internal SegmentsManager SegmentsManager;
        internal InventoryManager InventoryManager;
    }
}
