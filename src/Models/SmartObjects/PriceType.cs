/*
 * Names three price kinds, Hard, Soft and Ads, implicitly numbered 0 to 2.
 */
using Elrolix.Data.SmartObjects;
using Elrolix.Models.Core;
using Elrolix.Models.SmartObjects.Store;
using Teldetor.Extensions;

namespace Elrolix.Models.SmartObjects
{
    public enum PriceType
    {
        Hard, Soft, Ads
    }
}
