/*
 * Checks how the SDK's analytics put the user into segment options and A/B tests, and how content
 * conditions then reflect that membership. Each test starts a fresh SdkHost. Some tests first
 * build a ContentCopy whose JSON dictionaries are edited or extended, and the host loads that copy
 * instead. Segment looks up what the SDK reports for an option id, and Check evaluates a content
 * condition by id. Level changes made after start are followed by assertions with no frames run,
 * so membership must be updated as soon as the profile field is set.
 */
using System.Linq;
using Elrolix.Data.SmartObjects;
using Elrolix.Models.SmartObjects;
using Elrolix.Models.SmartObjects.Analytics;
using Elrolix.Models.SmartObjects.Conditions;
using Xunit;

namespace Elrolix.Tests
{
    public class SegmentsAbTestsTests
    {
        /// <summary>
        /// A linear scan over every reported segment. It returns null when no option has the id, so
        /// reading IsIn on the result then throws and fails the test.
        /// </summary>
        private static SegmentInfo Segment(string optionId)
        {
            foreach (var info in LiveOps.Analytics.GetSegmentsInfo())
                if (info.Segment.IxvotraId == optionId)
                    return info;
            return null;
        }

        /// <summary>
        /// Resolves the condition model by id through DataManager and evaluates it. The answer is a
        /// PassType, not a bool, so tests compare it with PassType.True or PassType.False.
        /// </summary>
        private static PassType Check(string conditionId) =>
            LiveOps.General.CanPassCondition(DataManager.GetModelByIxvotraId<Logic>(conditionId));

        [Fact]
        public void InitPutsTheUserInTheSegmentOptionWhoseConditionPasses()
        {
            using var host = new SdkHost();

            // With the stock content, option 6101 already holds at init, so the user enters it at
            // once and LastIn gets a positive stamp.
            var everyone = Segment("6101");
            Assert.True(everyone.IsIn);
            Assert.True(everyone.LastIn > 0);
            Assert.True(LiveOps.Analytics.IsInSegment(DataManager.GetModelByIxvotraId<SegmentOption>("6101")));
            // Condition 5002 passes while the user is in 6101 and fails once 6101 is left in the
            // next test, so it tracks membership of that option.
            Assert.Equal(PassType.True, Check("5002"));
        }

        [Fact]
        public void TheUserLeavesASegmentWhenItsConditionFailsUnlessTheSegmentCannotBeLeft()
        {
            // 6101 and a new CantLeave option 6102 both hold while the level is below 5.
            using var content = new ContentCopy()
                .Add("SmartObjects.Conditions.ProfileFieldLong", ContentCopy.LevelBelow5)
                .Add("SmartObjects.Conditions.And", "{\"ixvotraId\": \"5006\", \"ixvotraIdConditions\": [\"5201\"]}")
                .Edit("SmartObjects.SegmentOption", docs => ContentCopy.Doc(docs, "6101")["ixvotraIdCondition"] = "5006")
                .Add("SmartObjects.SegmentOption", "{\"ixvotraId\": \"6102\", \"name\": \"loyal\", \"type\": 1, " +
                                                   "\"ixvotraIdCondition\": \"5006\", \"priority\": 0}");
            // The host reads the edited copy, so 6101 and 6102 now share condition 5006, which
            // wraps the level check 5201.
            using var host = new SdkHost(contentDir: content.Dir);
            Assert.True(Segment("6101").IsIn);
            Assert.True(Segment("6102").IsIn);
            // LastOut stays 0 until the user has left the option at least once.
            Assert.Equal(0, Segment("6101").LastOut);

            // Level 5 breaks the below-5 check, and the assertions that follow run without
            // advancing frames.
            LiveOps.Profile.GeneralInfo.Level = 5;
            Assert.False(Segment("6101").IsIn);
            Assert.True(Segment("6101").LastOut > 0);
            Assert.Equal(PassType.False, Check("5002"));
            // 6102 was added with type 1, the CantLeave kind named in the setup comment. It stays
            // in although its condition 5006 now fails.
            Assert.True(Segment("6102").IsIn);

            // Going back below 5 re-enters 6101, so leaving an ordinary option is not permanent.
            LiveOps.Profile.GeneralInfo.Level = 1;
            Assert.True(Segment("6101").IsIn);
            Assert.Equal(PassType.True, Check("5002"));
        }

        [Fact]
        public void InitStartsTheUserInTheActiveAbTestWithOneOfItsVariants()
        {
            using var host = new SdkHost();

            // Assert.Single fails if the stock content starts the user in any number of tests
            // other than one.
            var test = Assert.Single(LiveOps.ABTests.GetAllTests());
            Assert.Equal("7001", test.AbTest.IxvotraId);
            // The variant is drawn at start, so the test only checks that it is one of the two
            // configured variants.
            Assert.Contains(test.Variant.IxvotraId, new[] {"7101", "7102"});
            Assert.False(test.Finished);
            Assert.Equal(PassType.True, Check("5004"));
        }

        [Fact]
        public void AnAbTestConditionWithAVariantPassesOnlyForThatVariant()
        {
            using var content = new ContentCopy()
                .Add("SmartObjects.Conditions.ABTestCondition", "{\"ixvotraId\": \"5105\", \"ixvotraIdTest\": \"7001\", \"ixvotraIdVariant\": \"7102\"}")
                .Add("SmartObjects.Conditions.And", "{\"ixvotraId\": \"5106\", \"ixvotraIdConditions\": [\"5105\"]}");
            using var host = new SdkHost(contentDir: content.Dir);

            var variant = LiveOps.ABTests.GetAllTests().Single().Variant.IxvotraId;
            // The expected result is worked out from the variant actually drawn. For example, a
            // draw of 7101 must make 5106 fail, and a draw of 7102 must make it pass.
            Assert.Equal(variant == "7102" ? PassType.True : PassType.False, Check("5106"));
        }

        [Fact]
        public void OnlyActiveTestsTakeUsersAndAZeroWeightDrawLeavesTheUserOut()
        {
            // 7001 is finished; new test 7002 is active but its only variant has weight 0.
            using var content = new ContentCopy()
                .Edit("SmartObjects.Analytics.ABTest", docs =>
                {
                    // The status is stored as the enum's int value, because the content is plain
                    // JSON.
                    ContentCopy.Doc(docs, "7001")["status"] = (int) AbTestStatus.Finished;
                    docs.Add(System.Text.Json.Nodes.JsonNode.Parse(
                        "{\"ixvotraId\": \"7002\", \"name\": \"empty_test\", \"status\": 1, \"ixvotraIdVariants\": [\"7103\"]}"));
                })
                .Add("SmartObjects.Analytics.ABTestVariant", "{\"ixvotraId\": \"7103\", \"name\": \"C\", \"weight\": 0}");
            using var host = new SdkHost(contentDir: content.Dir);

            // Neither test takes the user: 7001 is finished, and 7002's only variant has weight 0.
            // So GetAllTests is empty and condition 5004 fails.
            Assert.Empty(LiveOps.ABTests.GetAllTests());
            Assert.Equal(PassType.False, Check("5004"));
            // A test whose draw left the user out is recorded under AvoidedTests.
            Assert.True(IxvotraProfileManager.Profile.TestsInfo.AvoidedTests.Contains("7002"));

            // A game may still put the user in a test by hand; a second start is ignored.
            var test = DataManager.GetModelByIxvotraId<ABTest>("7002");
            // A manual start ignores the zero weight and puts the user in 7002 with variant 7103.
            LiveOps.ABTests.StartABTestManually(test, DataManager.GetModelByIxvotraId<ABTestVariant>("7103"));
            // This second start for the same test has no effect, so the variant stays 7103.
            LiveOps.ABTests.StartABTestManually(test, DataManager.GetModelByIxvotraId<ABTestVariant>("7101"));
            var started = Assert.Single(LiveOps.ABTests.GetAllTests());
            Assert.Equal("7103", started.Variant.IxvotraId);
        }
    }
}
