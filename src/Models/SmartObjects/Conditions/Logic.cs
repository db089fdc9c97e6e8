/*
 * Holds the child list shared by And and Or. The ids from JSON are resolved to conditions once,
 * and subscription, re-keying and searches are passed down to every non-null child.
 */
using System;
using Newtonsoft.Json;
using Elrolix.SmartObjects;

namespace Elrolix.Models.SmartObjects.Conditions
{
    public abstract class Logic : Base
    {
        [JsonProperty]
        private String[] ixvotraIdConditions;

        private Base[] conditions;

        [JsonIgnore]
        public Base[] Conditions
        {
            // Resolved on first access and cached. A null id array caches an empty array, and ids
            // that resolve to null stay as null entries that callers skip.
            get
            {
                if (conditions == null)
                {
                    if (ixvotraIdConditions == null)
                        return conditions = new Base[0];

                    conditions = new Base[ixvotraIdConditions.Length];
                    for (var i = 0; i < ixvotraIdConditions.Length; i++)
                        conditions[i] = DataManager.GetModelByIxvotraId<Base>(ixvotraIdConditions[i]);
                }

                return conditions;
            }
        }

        internal override void UpdateUserId(string oldUserId, string newUserId)
        {
            base.UpdateUserId(oldUserId, newUserId);
            foreach (var c in Conditions)
                c?.UpdateUserId(oldUserId, newUserId);
        }

        /// <summary>
        /// Each child gets this node's OnUpdate as its callback, so a child change reaches this
        /// node's own registration for the same environment.
        /// </summary>
        public override void Subscribe(IUserConditionEnvironment environment)
        {
            base.Subscribe(environment);
            foreach (var c in Conditions)
                c?.Subscribe(OnUpdate, environment);
        }

        public override void Unsubscribe(IUserConditionEnvironment environment)
        {
            base.Unsubscribe(environment);
            foreach (var condition in Conditions)
                condition?.Unsubscribe(OnUpdate, environment);
        }

        /// <summary>
        /// Searches depth-first, this node first and then each child in order, and returns the
        /// first match.
        /// </summary>
        public override T GetFirstCondition<T>()
        {
            var result = base.GetFirstCondition<T>();
            if (result != null)
                return result;

            foreach (var condition in Conditions)
            {
                result = condition?.GetFirstCondition<T>();
                if (result != null)
                    return result;
            }

            return default(T);
        }

        public StoreItem GetFirstStoreItemInConditions()
        {
            var condition = GetFirstCondition<StoreItemWasPurchased>();
            return condition?.StoreItem;
        }
    }
}
