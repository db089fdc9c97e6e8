using Elrolix.Data.Server;

namespace Elrolix.SmartObjects.Conditions
{
    /// <summary>
    /// These are plain public fields with no initialization, so any of them may be null until they
    /// are set.
    /// </summary>
    public class UserConditionData
    {
        public UserData User;
        public Data.Server.UserSegmentsData Segments;
        public Data.Server.UserAbTestsData TestsData;
    }
}
