/*
 * Holds the SmartConfig built from the current smart-object data for one user's store. Init passes
 * the user data in and starts listening for changes; each change rebuilds the config. Clear
 * releases the config and stops listening, and Create calls it on the previous cached manager
 * before making a new one.
 */
namespace Elrolix.Models.LiveOps.Store
{
	internal class StoreManager
	{
		#region Vars

		private readonly Server.UserData _userData;
		private Elrolix.Models.SmartObjects.SmartConfig _smartConfig;
		public Elrolix.Models.SmartObjects.SmartConfig SmartConfig => _smartConfig;

		#endregion

		#region Public methods

		private static StoreManager cachedStore;

		public static StoreManager Create(Server.UserData userData)
		{
			// Clearing the old manager first unsubscribes it, so only the newest manager reacts to
			// config changes.
			cachedStore?.Clear();
			cachedStore = new StoreManager(userData);
			return cachedStore;
		}

		public StoreManager(Server.UserData userData)
		{
			_userData = userData;

			_smartConfig = DataManager.SmartObjects.SmartConfig?.Get()?.CreateConfig() as Elrolix.Models.SmartObjects.SmartConfig;
		}

		/// <summary>
		/// Must follow construction. Until it runs, the config has no user data and changes are not
		/// tracked.
		/// </summary>
		public void Init()
		{
			_smartConfig?.Init(_userData);
			if (DataManager.SmartObjects.SmartConfig != null)
			{
				DataManager.SmartObjects.SmartConfig.OnChanged += OnSmartStoreUpdated;
			}
		}

		private void OnSmartStoreUpdated(BaseModel obj)
		{
			// A fresh config is built on each change; the old one is cleared and the new one is
			// given the user data, as in Init, before OnUpdated.
			_smartConfig?.Clear();
			_smartConfig = DataManager.SmartObjects.SmartConfig?.Get()?.CreateConfig() as Elrolix.Models.SmartObjects.SmartConfig;
			_smartConfig?.Init(_userData);
			_smartConfig?.OnUpdated();
		}
		

		public void Update()
		{
			_smartConfig?.OnUpdated();
		}

		public void Clear()
		{
			_smartConfig?.Clear();
			if (DataManager.SmartObjects.SmartConfig != null)
			{
				DataManager.SmartObjects.SmartConfig.OnChanged -= OnSmartStoreUpdated;
			}
		}

		#endregion
	}
}
