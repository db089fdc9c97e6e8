/*
 * Passes when the total amount of one item in the environment's inventory compares to Value under
 * the configured comparison. It re-checks that environment whenever the inventory gains or loses
 * that item.
 */
using System;
using Newtonsoft.Json;
using Elrolix.Data.SmartObjects;
using Elrolix.Server;
using Elrolix.SmartObjects;

namespace Elrolix.Models.SmartObjects.Conditions
{
    public class InventoryItems : Base
    {
        [JsonProperty]
        private String ixvotraIdItem;
        
        [JsonProperty("comparison")]
        public readonly ComparisonType Comparison;
        
        [JsonProperty("value")]
        public readonly int Value;

        [JsonIgnore]
        public Item Item
        {
            // The item is looked up by id on every access and is not cached.
            get
            {
                return DataManager.GetModelByIxvotraId<Item>(ixvotraIdItem);
            }
        }
        
        public override PassType CanPass(IUserConditionEnvironment environment)
        {
            var amount = environment.ConditionData.InventoryManager.GetTotalAmountOfItems(Item);
            if (Utils.Compare(amount, Value, Comparison) == false)
                return PassType.False;

            return PassType.True;
        }

        public override void Subscribe(IUserConditionEnvironment environment)
        {
            base.Subscribe(environment);
            var invManager = environment.ConditionData.InventoryManager;
            // Both the add and the remove events are needed, since either can change the total.
            invManager.OnNewItemWasAdded += OnUpdate;
            invManager.OnItemWasRemoved += OnUpdate;
        }

        public override void Unsubscribe(IUserConditionEnvironment environment)
        {
            base.Unsubscribe(environment);
            var invManager = environment.ConditionData.InventoryManager;
            invManager.OnNewItemWasAdded -= OnUpdate;
            invManager.OnItemWasRemoved -= OnUpdate;
        }
        
        /// <summary>
        /// Ignores other items, then dispatches with the event's user data as the environment, so
        /// only the callback registered under its EnvId runs.
        /// </summary>
        private void OnUpdate(UserData userData, Inventory inventory, Item item, int count, int slotIndex)
        {
            if (item == Item)
                OnUpdate(userData);
        }
    }
}
