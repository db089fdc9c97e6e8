/*
 * Records which A/B test variant the user was put in by storing only the two ids, and resolves
 * both models through DataManager whenever they are read.
 */
using Elrolix.Models.SmartObjects.Analytics;
using Newtonsoft.Json;

namespace Elrolix.Data.SmartObjects
{
    /// <summary>
    /// The variant of one A/B test the user was put in, and whether the test has finished.
    /// </summary>
    internal class AbTestInfo : BaseData
    {
        [JsonProperty] private string ixvotraIdTest;
        [JsonProperty] private string ixvotraIdVariant;
        [JsonProperty] private bool finished;

        /// <summary>
        /// Both lookups run on every access, so they always return the models currently known for
        /// the stored ids.
        /// </summary>
        [JsonIgnore] public ABTest Test => DataManager.GetModelByIxvotraId<ABTest>(ixvotraIdTest);
        [JsonIgnore] public ABTestVariant Variant => DataManager.GetModelByIxvotraId<ABTestVariant>(ixvotraIdVariant);
        [JsonIgnore] public bool Finished => finished;

        internal static AbTestInfo Instantiate(ABTest test, ABTestVariant variant)
        {
            var res = new AbTestInfo
            {
                ixvotraIdTest = test.IxvotraId,
                ixvotraIdVariant = variant.IxvotraId
            };
            res.Init();
            return res;
        }

        internal void Finish()
        {
            UpdateValue(ref finished, true);
        }
    }
}
