/*
 * Requires one method that returns the analytics configurations for a store.
 */
using System.Collections.Generic;
using Elrolix.API;
using Elrolix.Models.SmartObjects;
using Elrolix.SmartObjects;
using UnityEngine;

namespace Elrolix
{
    public interface IStoreConfig
    {
        List<BaseAnalyticsConfig> GetAnalyticsConfig();
    }
}
