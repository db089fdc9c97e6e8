/*
 * Evaluates condition logic on behalf of listeners and reports only changes between True and
 * False. Each subscription is keyed by its data object. It registers OnUpdate with its Logic so
 * the logic can trigger re-evaluation, and it evaluates once immediately. A result of Delayed, or
 * one equal to the stored state, is ignored. Any other result is stored, and ConditionPassed or
 * ConditionFailed is called with the data.
 */
using System.Collections.Generic;
using Elrolix.Data.SmartObjects;
using Elrolix.Models.SmartObjects;
using Elrolix.Models.SmartObjects.Conditions;
using Elrolix.Server;

namespace Elrolix.SmartObjects
{
    internal class ConditionsManager
    {
        private UserData _userData;
        /// <summary>
        /// Keyed by the data object itself through its Equals and GetHashCode, so there is one
        /// subscription per object.
        /// </summary>
        private readonly Dictionary<object, SubscriptionData> _activeSubscriptions = new Dictionary<object, SubscriptionData>();

        internal ConditionsManager(UserData userData)
        {
            _userData = userData;
        }

        internal void UpdateUserId(string oldUserId, string newUserId)
        {
            foreach (var subscription in _activeSubscriptions)
            {
                subscription.Value.UpdateUserId(oldUserId, newUserId);
            }
        }
            
        /// <summary>
        /// Overwrites the stored state and re-evaluates at once. For example, forcing Delayed on a
        /// passing subscription makes it report True again.
        /// </summary>
        internal void ForceUpdateStatus(Logic conditionLogic, object data, PassType passType)
        {
            if (!_activeSubscriptions.TryGetValue(data, out var subscription))
            {
                IxvotraLogger.Critical("No object found in ForceUpdateStatus: " + data);
                return;
            }
            
            subscription.UpdateStatus(passType);
        }
        
        /// <summary>
        /// A second Subscribe for the same data is logged and ignored, which keeps the first
        /// listener. The entry is added before Init runs, so callbacks raised during Init already
        /// find it registered.
        /// </summary>
        internal void Subscribe(Logic conditionLogic, object data, IConditionsListener listener, PassType passType)
        {
            if (_activeSubscriptions.ContainsKey(data))
            {
                IxvotraLogger.Critical("such object is already signed up for conditions: " + data);
                return;
            }

            var subscription = new SubscriptionData(conditionLogic, data, listener, passType, _userData);
            _activeSubscriptions.Add(data, subscription);
            subscription.Init();
        }

        internal void Unsubscribe(object data, IConditionsListener listener)
        {
            if (_activeSubscriptions.TryGetValue(data, out var subscription))
            {
                subscription.CleanUp();
                _activeSubscriptions.Remove(data);
            }
        }

        public void Clear()
        {
            foreach (var subscription in _activeSubscriptions)
            {
                subscription.Value.CleanUp();
            }
            
            _activeSubscriptions.Clear();
        }

        private class SubscriptionData
        {
            private readonly Logic _conditionLogic;
            private readonly IConditionsListener _listener;
            private readonly object _data;

            private PassType _conditionPassed;
            private IUserConditionEnvironment _environment;

            /// <summary>
            /// passType is the state assumed before the first evaluation, so it decides whether the
            /// initial result gets reported. Starting at False keeps an initially failing condition
            /// silent.
            /// </summary>
            public SubscriptionData(Logic conditionLogic, object data, IConditionsListener listener, PassType passType, IUserConditionEnvironment environment)
            {
                _conditionLogic = conditionLogic;
                _data = data;
                _listener = listener;
                _conditionPassed = passType;
                _environment = environment;
            }
            
            internal void UpdateUserId(string oldUserId, string newUserId)
            {
                _conditionLogic?.UpdateUserId(oldUserId, newUserId);
            }

            /// <summary>
            /// Evaluating right after subscribing reports the current result without waiting for
            /// the logic to change.
            /// </summary>
            public void Init()
            {
                _conditionLogic?.Subscribe(OnUpdate, _environment);
                OnUpdate(_environment);
            }
            
            public void CleanUp()
            {
                _conditionLogic?.Unsubscribe(OnUpdate, _environment);
            }

            public void UpdateStatus(PassType newStatus)
            {
                _conditionPassed = newStatus;
                OnUpdate(_environment);
            }

            /// <summary>
            /// Null logic counts as always passing. A Delayed result never changes the stored
            /// state.
            /// </summary>
            private void OnUpdate(IUserConditionEnvironment environment)
            {
                var canPass = _conditionLogic?.CanPass(environment) ?? PassType.True;
                if (canPass != _conditionPassed && canPass != PassType.Delayed)
                {
                    _conditionPassed = canPass;
                    switch (canPass)
                    {
                        case PassType.True:
                            _listener.ConditionPassed(_data);
                            break;
                        case PassType.False:
                            _listener.ConditionFailed(_data);
                            break;
                    }
                }
            }
        }
    }
}
