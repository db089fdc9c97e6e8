/*
 * Describes the branch list read from JSON. Each branch applies to an app version range and a
 * bitmask of environments, and CanUseBranch requires both to match.
 */
using static Elrolix.Constants;
using Newtonsoft.Json;
using Version = System.Version;

namespace Elrolix.Dictionaries
{
	public class BranchesFile
	{
		public class BranchCondition
		{
			public static Version ZeroVersion = new Version("0.0.0");

			public string minVersion;
			public string maxVersion;
			public int environments;

			[JsonIgnore] private Version _minVersion = null;
			[JsonIgnore] private Version _maxVersion = null;

			[JsonIgnore]
			public Version MinVersion => _minVersion ?? (_minVersion = new Version(minVersion));
			[JsonIgnore]
			public Version MaxVersion => _maxVersion ?? (_maxVersion = new Version(maxVersion));

			public bool IsVersionAccepted(Version appVersion)
			{
				if (appVersion < MinVersion)
					return false;

				// A maxVersion of exactly 0.0.0 means there is no upper bound: with a minimum of
				// 1.2.0, version 5.0.0 passes. Version equality compares part counts, so a
				// maxVersion of 0.0 does not count as no upper bound.
				if (MaxVersion != ZeroVersion && appVersion > MaxVersion)
					return false;

				return true;
			}

			public bool IsEnvironmentAccepted(Environment environment)
			{
				// Each environment value is one bit: environments 5 (binary 101) accepts values 0
				// and 2.
				return ((1 << (int) environment) & environments) != 0;
			}
		}

		public class BranchInfo
		{
			[JsonProperty("condition")] public readonly BranchCondition Condition;
			[JsonProperty("name")] public readonly string Name;
			[JsonProperty("description")] public readonly string Description;
			[JsonProperty("id")] public readonly int Id;

			public bool CanUseBranch(Version appVersion, Environment environment)
			{
				return Condition.IsVersionAccepted(appVersion) && Condition.IsEnvironmentAccepted(environment);
			}

			public string GetBranchUrl()
			{
				return "SOME_URL/" + Name;
			}
		}

		[JsonProperty("branches")] public readonly BranchInfo[] Branches;
	}
}
