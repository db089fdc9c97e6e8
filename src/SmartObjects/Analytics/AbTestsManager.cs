using System;
using Elrolix.Data.SmartObjects;
using Elrolix.Models.SmartObjects.Analytics;
using Elrolix.Server;

namespace Elrolix.SmartObjects.Analytics
{
    /// <summary>
    /// Per-user A/B tests, kept in the profile's TestsInfo. The user joins each active test of the
    /// content once, in a variant drawn by weight, or is left out of it for good; a joined test
    /// ends for the user when the content marks it finished.
    /// </summary>
    internal class AbTestsManager
    {
        /// <summary>
        /// Variant weights are shares of this many users: weights adding up to less leave the rest
        /// out of the test, weights adding up to more are shares of their sum.
        /// </summary>
        private const int ALL_USERS_WEIGHT = 100;

        public event Action<UserData, AbTestInfo> AbTestStartedEvent;
        public event Action<UserData, AbTestInfo> AbTestEndedEvent;

        private readonly UserData _userData;

        public TestsInfo TestsInfo => _userData.Profile.TestsInfo;

        public AbTestsManager(UserData userData)
        {
            _userData = userData;
        }

        /// <summary>
        /// Ends the tests the content has finished, before the managers built after this one read
        /// them.
        /// </summary>
        public void Init()
        {
            var tests = TestsInfo.Tests;
            for (var i = 0; i < tests.Count; i++)
            {
                var info = tests[i];
                var status = info.Test?.Status;
                if (info.Finished || (status != AbTestStatus.Finished && status != AbTestStatus.FinishedWithoutChange))
                    continue;

                info.Finish();
                AbTestEndedEvent?.Invoke(_userData, info);
                InternalEvents.SmartObjects.InvokeAbTestEnded(info);
            }
        }

        /// <summary>
        /// Runs once the SDK is initialised with fresh content: the user is drawn into every active
        /// test not met before. Tests collecting results take no new users.
        /// </summary>
        public void InitAfterFullInitialization()
        {
            var tests = DataManager.GetModelsByTemplate(DataManager.GetClassName<ABTest>());
            if (tests == null)
                return;

            foreach (ABTest test in tests)
            {
                if (test.Status != AbTestStatus.Active || WasInTest(test) || TestsInfo.HasAvoidedTest(test))
                    continue;

                var variant = DrawVariant(test);
                if (variant != null)
                    StartABTest(test, variant);
                else
                    TestsInfo.AddAvoidedTest(test);
            }
        }

        /// <summary>
        /// Holds no subscriptions; the assignments live in the profile.
        /// </summary>
        public void Clear()
        {
        }

        /// <summary>
        /// Does nothing while the test is running for the user, whatever its variant.
        /// </summary>
        public void StartABTest(ABTest abTest, ABTestVariant abTestVariant)
        {
            if (HasABTest(abTest))
                return;

            var info = AbTestInfo.Instantiate(abTest, abTestVariant);
            TestsInfo.Tests.Add(info);
            AbTestStartedEvent?.Invoke(_userData, info);
            InternalEvents.SmartObjects.InvokeAbTestStarted(info);
        }

        public bool HasABTest(ABTest test)
        {
            return GetRunningTest(test) != null;
        }

        /// <summary>
        /// Null when the test is not running for the user.
        /// </summary>
        public ABTestVariant GetTestVariant(ABTest test)
        {
            return GetRunningTest(test)?.Variant;
        }

        private AbTestInfo GetRunningTest(ABTest test)
        {
            foreach (var info in TestsInfo.Tests)
            {
                if (!info.Finished && IsSameTest(info, test))
                    return info;
            }

            return null;
        }

        private bool WasInTest(ABTest test)
        {
            foreach (var info in TestsInfo.Tests)
            {
                if (IsSameTest(info, test))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// By id, as TestsInfo matches avoided tests; a test gone from the content matches nothing.
        /// </summary>
        private static bool IsSameTest(AbTestInfo info, ABTest test)
        {
            return test != null && info.Test?.IxvotraId == test.IxvotraId;
        }

        /// <summary>
        /// Null when the draw falls outside every variant's share.
        /// </summary>
        private static ABTestVariant DrawVariant(ABTest test)
        {
            var variants = test.Variants;
            var total = 0;
            foreach (var variant in variants)
                total += variant.Weight;

            var roll = Random.Range(0, Math.Max(total, ALL_USERS_WEIGHT));
            foreach (var variant in variants)
            {
                roll -= variant.Weight;
                if (roll < 0)
                    return variant;
            }

            return null;
        }
    }
}
