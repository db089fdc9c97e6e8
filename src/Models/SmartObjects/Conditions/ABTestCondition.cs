/*
 * Condition that passes when the user's A/B test state matches a configured test and, optionally,
 * one variant of it. The test and variant are kept as ids and resolved through DataManager on
 * every property access. Whenever any test starts or ends for the user, the handler checks the
 * test id and hands matching changes to the single-argument OnUpdate.
 */
using Elrolix.Data.SmartObjects;
using Elrolix.Models.SmartObjects.Analytics;
using Elrolix.SmartObjects;
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects.Conditions
{
    internal class ABTestCondition : Base
    {
        [JsonProperty]
        private string ixvotraIdTest;
        [JsonProperty]
        private string ixvotraIdVariant;

        [JsonIgnore]
        public ABTest Test => DataManager.GetModelByIxvotraId<ABTest>(ixvotraIdTest);

        [JsonIgnore]
        public ABTestVariant Variant => DataManager.GetModelByIxvotraId<ABTestVariant>(ixvotraIdVariant);

        public override PassType CanPass(IUserConditionEnvironment environment)
        {
            // With no variant configured, being in the test is enough; with one, the user's
            // variant must equal it, so variant B configured and user assigned A gives False.
            if (Variant == null)
            {
                if (!environment.ConditionData.AbTestsManager.HasABTest(Test))
                    return PassType.False;
            }
            else
            {
                if (environment.ConditionData.AbTestsManager.GetTestVariant(Test) != Variant)
                    return PassType.False;
            }

            return PassType.True;
        }

        public override void Subscribe(IUserConditionEnvironment environment)
        {
            base.Subscribe(environment);
            environment.ConditionData.AbTestsManager.AbTestStartedEvent += OnUpdate;
            environment.ConditionData.AbTestsManager.AbTestEndedEvent += OnUpdate;
        }

        public override void Unsubscribe(IUserConditionEnvironment environment)
        {
            base.Unsubscribe(environment);
            // Removes the same two handlers Subscribe added, so the condition stops reacting to
            // test events.
            environment.ConditionData.AbTestsManager.AbTestStartedEvent -= OnUpdate;
            environment.ConditionData.AbTestsManager.AbTestEndedEvent -= OnUpdate;
        }

        private void OnUpdate(Server.UserData userData, AbTestInfo abTestInfo)
        {
            // Events for other tests are ignored; a null Test in the info only matches when no
            // test id is configured.
            if (abTestInfo.Test?.IxvotraId == ixvotraIdTest)
                OnUpdate(userData);
        }
    }
}
