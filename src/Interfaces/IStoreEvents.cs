/*
 * Callback contract for store changes: a new resource multiplier, an updated store, or one updated
 * page of it; all members carry Preserve.
 */
using Elrolix.Models.LiveOps.Store;
using Elrolix.Models.SmartObjects;

namespace Elrolix.Interfaces
{
    
    [Preserve(AllMembers = true)]
    public interface IStoreEvents
    {
        void OnStoreResourcesMultiplierChanged(float multiplier);
        void OnStoreUpdated(GameStoreBase storeConfig);
        void OnStorePageUpdated(GameStoreBase storeConfig, Page page);
    }
}
