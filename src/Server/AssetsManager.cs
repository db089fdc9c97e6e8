using System.Collections.Generic;
using Elrolix.Dictionaries;
using Elrolix.Models.SmartObjects;
using Elrolix.Models.SmartObjects.Conditions;
using Elrolix.SmartObjects;

namespace Elrolix.Server
{
    /// <summary>
    /// Per-user asset lifetimes from the AssetsLifeTime content: the data objects of a lifetime are
    /// preloaded when its preload condition passes and removed from memory and disk when its
    /// keep-alive condition fails. A missing condition always passes.
    /// </summary>
    internal class AssetsManager
    {
        private readonly UserData _userData;
        private readonly List<LifeTimeListener> _listeners = new List<LifeTimeListener>();

        public AssetsManager(UserData userData)
        {
            _userData = userData;
        }

        /// <summary>
        /// Preload starts from False, so a condition already passing preloads at once; keep-alive
        /// starts from True, so objects whose lifetime ended while the game was closed are removed.
        /// </summary>
        public void Init()
        {
            var models = DataManager.GetModelsByTemplate(DataManager.GetClassName<AssetsLifeTime>());
            if (models == null)
                return;

            foreach (var model in models)
            {
                var lifeTime = (AssetsLifeTime) model;
                var preload = new LifeTimeListener(lifeTime, true);
                var keepAlive = new LifeTimeListener(lifeTime, false);
                _listeners.Add(preload);
                _listeners.Add(keepAlive);
                // Each listener is its own subscription key, as ConditionsManager allows one per object.
                _userData.ConditionsManager.Subscribe(lifeTime.PreloadCondition, preload, preload, PassType.False);
                _userData.ConditionsManager.Subscribe(lifeTime.KeepAliveCondition, keepAlive, keepAlive, PassType.True);
            }
        }

        public void Clear()
        {
            foreach (var listener in _listeners)
                _userData.ConditionsManager.Unsubscribe(listener, listener);
            _listeners.Clear();
        }

        private class LifeTimeListener : IConditionsListener
        {
            private readonly AssetsLifeTime _lifeTime;
            private readonly bool _preload;

            public LifeTimeListener(AssetsLifeTime lifeTime, bool preload)
            {
                _lifeTime = lifeTime;
                _preload = preload;
            }

            public void ConditionPassed(object data)
            {
                if (!_preload)
                    return;

                foreach (var obj in _lifeTime.Content)
                    DataObjectsManager.PreloadObject(obj.IxvotraId);
            }

            public void ConditionFailed(object data)
            {
                if (_preload)
                    return;

                foreach (var obj in _lifeTime.Content)
                    DataObjectsManager.CleanUpObject(obj.IxvotraId);
            }
        }
    }
}
