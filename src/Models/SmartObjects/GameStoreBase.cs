/*
 * Holds a store's pages and tracks which of them currently pass their conditions for one user.
 * Init resolves the pages, registers each page's condition with that user's conditions manager
 * with this object as listener, and keeps the user; ConditionPassed and ConditionFailed then add
 * pages to or remove them from the active list. Each change raises a store-updated notice that is
 * deferred, so several changes merge into one. Clear removes what Init registered and forgets the
 * user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elrolix.Data.SmartObjects;
using Elrolix.Models.LiveOps.Store;
using Elrolix.Server;
using Elrolix.SmartObjects;
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects
{
    public class GameStoreBase : ConditionalTemplate, IConditionsListener
    {
        [JsonProperty("ixvotraIdStore")] 
        private string[] ixvotraIdPages;
        private Page[] pages;
        [JsonIgnore]
        internal Page[] Pages
        {
            get
            {
                // Resolved once from the ids and cached; an id that does not resolve leaves a null
                // slot, which Init and Clear skip. Every read still passes through
                // ValidateListOfDocuments.
                if (pages == null)
                {
                    if (ixvotraIdPages == null)
                        return pages = Array.Empty<Page>();
                    
                    pages = new Page[ixvotraIdPages.Length];
                    for (var i = 0; i < ixvotraIdPages.Length; i++)
                        pages[i] = DataManager.GetModelByIxvotraId<Page>(ixvotraIdPages[i]);
                }

                return DataManager.ValidateListOfDocuments(pages);
            }
            private set => pages = value;
        }

        List<Page> activePages = new List<Page>();
        public List<Page> ActivePages => DataManager.ValidateListOfDocuments(activePages);
        
        private UserData _userData;
        public static event Action<GameStoreBase> OnStoreUpdatedEvent;

        internal GameStoreBase CreateConfig()
        {
            return this;
        }
        
        internal void Init(UserData userData)
        {
            foreach (var page in Pages)
            {
                if(page == null) continue;
                
                // The page itself is passed as the data object, which is how ConditionPassed and
                // ConditionFailed know which page changed.
                userData.ConditionsManager.Subscribe(page.Condition, page, this, SmartObjects.Conditions.PassType.False);
                page.Init(userData, this);
            }

            // Set only after the loop, so a pass reported while subscribing only adds the page,
            // with no sorting and no notice.
            _userData = userData;
        }

        public void Clear()
        {
            // Nothing to remove if Init never ran or Clear already ran.
            if (_userData == null) return; 
            
            foreach (var page in Pages)
            {
                if(page == null) continue;
                
                page.Clear(_userData.ConditionsManager);
                _userData.ConditionsManager.Unsubscribe(page, this);
            }
            
            activePages.Clear();
            _userData = null;
        }

        public void ConditionPassed(object data)
        {
            // A repeated pass for the same page is ignored, so each page appears once.
            if (data is Page page && !activePages.Contains(page))
            {
                activePages.Add(page);

                if (_userData != null)
                {
                    // Rebuilds the active list in Pages order: with pages A, B, C, and A passing
                    // after C, the list goes from C, A to A, C.
                    SortActivePages();
                    OnUpdated();
                }
            }
        }

        void SortActivePages()
        {
            var list = new List<Page>();
            foreach (var page in Pages)
            {
                if (IsPageActive(page))
                    list.Add(page);
            }

            activePages = list;
        }

        private bool IsPageActive(Page page)
        {
            return activePages.Contains(page); 
        }

        public void ConditionFailed(object data)
        {
            if (data is Page page)
            {
                // Removal keeps the order of the remaining pages, so no new sort is needed.
                activePages.Remove(page);

                if (_userData != null)
                    OnUpdated();
            }
        }
        
        internal void OnUpdated()
        {
            InvokeOnUpdateOnce();
        }

        private System.Threading.CancellationTokenSource invokeTask;
        private void InvokeOnUpdateOnce()
        {
            // While a deferred notice is pending, later updates merge into it; three changes
            // before the callback runs give one notice.
            if(invokeTask != null)
                return;

            invokeTask = Tasks.WaitOneFrame(() =>
            {
                // Cleared before notifying, so a handler that changes the store schedules a new
                // notice instead of having it dropped.
                invokeTask = null;
                InternalEvents.Store.InvokeStoreUpdated(this);
                OnStoreUpdatedEvent?.Invoke(this);
            });
        }
    }
}
