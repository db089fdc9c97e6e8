/*
 * Carries user data together with segment and test info as one object that has no behavior of its
 * own.
 */
using Elrolix.Server;

namespace Elrolix.SmartObjects.Conditions
{
    internal class UserConditionData
    {
        public UserData User;
        public Data.SmartObjects.SegmentsInfo Segments;
        public Data.SmartObjects.TestsInfo TestsData;
    }
}
