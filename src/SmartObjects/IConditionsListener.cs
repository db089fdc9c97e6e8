/*
 * Receives a condition's pass or fail outcome, each with an untyped data payload.
 */
namespace Elrolix.SmartObjects
{
    public interface IConditionsListener
    {
        void ConditionPassed(object data);
        void ConditionFailed(object data);
    }
}
