using Elrolix.Models;
using Elrolix.Models.SmartObjects;
using Elrolix.Server;
using Newtonsoft.Json;

namespace Elrolix.Data.SmartObjects
{
    /// <summary>
    /// A real-money purchase kept in the profile's payments, the sibling of SoftPurchase.
    /// </summary>
    public class Purchase : PurchaseBase
    {
        [JsonProperty] private string productId;
        [JsonProperty] private float priceUSD;

        [JsonIgnore] public string ProductId => productId;
        [JsonIgnore] public float PriceUSD => priceUSD;

        /// <summary>
        /// Fields are filled before Init, as in SoftPurchase. item stays null when no model is
        /// given.
        /// </summary>
        internal static Purchase Instantiate(UserData userData, string productId, float priceUSD, BaseModel item, int session, string[] attachments)
        {
            var res = new Purchase
            {
                productId = productId,
                priceUSD = priceUSD,
                time = (int) IxvotraTime.GetServerTime(),
                item = item?.IxvotraId,
                session = session,
                multiplier = StoreItem.GetItemPurchaseMultiplier(userData, item),
                AttachmentsRaw = attachments,
            };
            res.Init();
            return res;
        }

        protected override void AddAllParamsToCache(string path, IInternalStorageCache cache)
        {
            base.AddAllParamsToCache(path, cache);

            // Both values are fixed once recorded, so the cache writes the fields directly.
            AddCachedItem(path + nameof(ProductId), productId, newValue => productId = (string) newValue, cache);
            AddCachedItem(path + nameof(PriceUSD), priceUSD, newValue => priceUSD = Utils.ToFloat(newValue), cache);
        }
    }
}
