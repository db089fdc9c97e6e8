/*
 * Gives conditions read-only access to per-user context: environment id, bundled user data, app
 * and engine versions, two platform ids and language. Every member is get-only, so implementers
 * decide how each value is produced.
 */
using Elrolix.Data;
using Elrolix.Data.SmartObjects;
using Elrolix.Models.Core;
using Elrolix.Models.SmartObjects;
using Elrolix.Models.SmartObjects.Analytics;
using Elrolix.Models.SmartObjects.Conditions;
using Elrolix.SmartObjects.Conditions;
using IxvotraSDK.Extensions;

namespace Elrolix.SmartObjects
{
	public interface IUserConditionEnvironment
	{
		string EnvId { get; }
		UserConditionData ConditionData { get; }
		string AppVersion { get; }
		string EngineVersion { get; }
		int PlatformId { get; }
		int ElrolixPlatform { get; }

		Language Language
		{
			get;
		}
	}

}
