/*
 * Stores a user's A/B test records and a list of ids of tests to avoid. Both lists are validated
 * on init and registered with the storage cache under "Tests" and "AvoidedTests". Avoidance is
 * tracked by id, not by object.
 */
using Elrolix.Data.SmartObjects;
using Elrolix.Models.SmartObjects.Analytics;
using Newtonsoft.Json;

namespace Elrolix.Data.SmartObjects
{
	internal class TestsInfo : BaseData
	{	
		[ JsonProperty ]
		[ JsonConverter (typeof (SmartListConverter<AbTestInfo>)) ] 
		private SmartList <AbTestInfo> tests;
		
		[ JsonProperty ]
		[ JsonConverter (typeof (SmartListConverter<string>)) ] 
		private SmartList<string> avoidedTests;
		
		[ JsonIgnore ] 
		public SmartList <AbTestInfo> Tests => tests;
		
		[ JsonIgnore ] 
		public SmartList<string> AvoidedTests => avoidedTests;

		protected override void InitParams ()
		{
			base.InitParams ();
			
			ValidateData (ref tests);
			ValidateData (ref avoidedTests);
		}
		
		public static TestsInfo Instantiate()
		{
			var res = new TestsInfo ();
			res.Init ();
			return res;
		}
		
		protected override void AddAllParamsToCache (string path, IInternalStorageCache cache)
		{
			base.AddAllParamsToCache (path, cache);

			// Both lists are registered with a null update callback, unlike scalar fields that
			// pass a setter.
			AddCachedItem (path + "Tests", Tests, null, cache);
			AddCachedItem (path + "AvoidedTests", AvoidedTests, null, cache);
		}

		internal void AddAvoidedTest (ABTest test)
		{
			if (test != null)
				avoidedTests.Add (test.IxvotraId);
		}
		
		internal bool HasAvoidedTest (ABTest test)
		{
			// Matching is by IxvotraId, so another ABTest object with the same id also counts. A
			// null test is never avoided.
			return test != null && avoidedTests.Contains (test.IxvotraId);
		}
	}
}
