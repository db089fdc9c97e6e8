/*
 * Holds the serialized list of script instances and lets callers either clear it or remove one
 * entry by the instance id stored in its State.
 */
using Elrolix.VisualScripting;
using Newtonsoft.Json;

namespace Elrolix.Data.SmartObjects
{
	internal class ScriptsState : BaseData
	{
		[ JsonProperty ]
		[ JsonConverter (typeof (SmartListConverter<ScriptInstance>)) ] 
		private SmartList<ScriptInstance> states;

		[ JsonIgnore ]
		public SmartList<ScriptInstance> States => states;
		
		protected override void InitParams ()
		{
			base.InitParams ();

			ValidateData (ref states);
		}
		
		public void Reset()
		{
			states.Clear ();
		}

		public void RemoveScript(string instanceId)
		{
			for (int i = 0; i < states.Count; i++)
			{
				if (states[i].State.InstanceId == instanceId)
				{
					states.RemoveAt (i);
					// Only the first match is removed, so a later entry with the same instance id
					// stays in the list.
					break;
				}
			}
		}
	}
}
