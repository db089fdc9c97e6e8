/*
 * Callback contract telling a listener which reward is available and its day number; all members
 * carry Preserve.
 */
using Elrolix.Data.SmartObjects;
using Elrolix.Models.SmartObjects;
using Reward = Elrolix.Models.SmartObjects.Reward;

namespace Elrolix.Interfaces
{
    [Preserve(AllMembers = true)]
    public interface ILiveOpsEvents
    {
        void OnDailyRewardAvailable(Reward reward, int dayNumber);
    }
}
