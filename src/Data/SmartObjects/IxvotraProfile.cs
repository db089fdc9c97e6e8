using Newtonsoft.Json;

namespace Elrolix.Data.SmartObjects
{
    /// <summary>
    /// Root profile of a user. Each part is a property holding a BaseData, so SmartObjectWatcher
    /// saves it as its own file and cloud key, named after the property in lower camel case
    /// ("generalInfo", "payments", ...), which is also the name of the field it loads into.
    /// </summary>
    internal class IxvotraProfile : ParentBaseData
    {
        [JsonProperty] private GeneralInfo generalInfo;
        [JsonProperty] private AdsInfo adsInfo;
        [JsonProperty] private Inventories inventories;
        [JsonProperty] private Payments payments;
        [JsonProperty] private SmartInfo smartInfo;
        [JsonProperty] private SegmentsInfo segmentsInfo;
        [JsonProperty] private TestsInfo testsInfo;
        [JsonProperty] private ScriptsState scriptsState;
        [JsonProperty] private LiveOpsInfo liveOpsInfo;

        [JsonIgnore] public GeneralInfo GeneralInfo => generalInfo;
        [JsonIgnore] public AdsInfo AdsInfo => adsInfo;
        [JsonIgnore] public Inventories Inventories => inventories;
        [JsonIgnore] public Payments Payments => payments;
        [JsonIgnore] public SmartInfo SmartInfo => smartInfo;
        [JsonIgnore] public SegmentsInfo SegmentsInfo => segmentsInfo;
        [JsonIgnore] internal TestsInfo TestsInfo => testsInfo;
        [JsonIgnore] internal ScriptsState ScriptsState => scriptsState;
        [JsonIgnore] internal LiveOpsInfo LiveOpsInfo => liveOpsInfo;

        protected override void InitParams()
        {
            base.InitParams();
            ValidateData(ref generalInfo);
            ValidateData(ref adsInfo);
            ValidateData(ref inventories);
            ValidateData(ref payments);
            ValidateData(ref smartInfo);
            ValidateData(ref segmentsInfo);
            ValidateData(ref testsInfo);
            ValidateData(ref scriptsState);
            ValidateData(ref liveOpsInfo);
        }

        protected override void AddAllParamsToCache(string path, IInternalStorageCache cache)
        {
            base.AddAllParamsToCache(path, cache);
            AddCachedItem(path + nameof(GeneralInfo), generalInfo, null, cache);
            AddCachedItem(path + nameof(AdsInfo), adsInfo, null, cache);
            AddCachedItem(path + nameof(Inventories), inventories, null, cache);
            AddCachedItem(path + nameof(Payments), payments, null, cache);
            AddCachedItem(path + nameof(SmartInfo), smartInfo, null, cache);
            AddCachedItem(path + nameof(SegmentsInfo), segmentsInfo, null, cache);
            AddCachedItem(path + nameof(TestsInfo), testsInfo, null, cache);
            AddCachedItem(path + nameof(ScriptsState), scriptsState, null, cache);
            AddCachedItem(path + nameof(LiveOpsInfo), liveOpsInfo, null, cache);
        }

        /// <summary>
        /// Moves the profile to a new admin day; the daily ad counters start over.
        /// </summary>
        public void OnDayChanged(int newDay)
        {
            generalInfo.CurrentDay = newDay;
            adsInfo.OnDayChanged();
        }
    }
}
