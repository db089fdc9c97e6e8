using Elrolix.Models.SmartObjects;
using Newtonsoft.Json;

namespace Elrolix.Data.SmartObjects
{
    /// <summary>
    /// An activated single offer (GameOffer) with the product, discount and reward it was
    /// activated with and the number of times it was bought.
    /// </summary>
    public class OfferInfo : OfferBase
    {
        [JsonProperty] private string ixvotraIdGameOffer;
        [JsonProperty] private string productId;
        [JsonProperty] private int discount;
        [JsonProperty] private float priceElrolix;
        [JsonProperty] private string nodeId;
        [JsonProperty] private int purchasesCount;
        // Kept whole, not by id: a dynamic reward has no document behind it.
        [JsonProperty] private Reward reward;

        [JsonIgnore] public GameOffer GameOffer
        {
            get => DataManager.GetModelByIxvotraId<GameOffer>(ixvotraIdGameOffer);
            set
            {
                if (GameOffer == value)
                    return;

                ixvotraIdGameOffer = value?.IxvotraId;
                SetDirty(false);
            }
        }

        [JsonIgnore] public int GameOfferIntIxvotraId => Utils.GetIntIxvotraId(ixvotraIdGameOffer);

        [JsonIgnore] public string ProductId
        {
            get => productId;
            set => UpdateValue(ref productId, value);
        }

        [JsonIgnore] public int Discount
        {
            get => discount;
            set => UpdateValue(ref discount, value);
        }

        [JsonIgnore] public float PriceElrolix
        {
            get => priceElrolix;
            set => UpdateValue(ref priceElrolix, value);
        }

        [JsonIgnore] public string NodeId
        {
            get => nodeId;
            set => UpdateValue(ref nodeId, value);
        }

        [JsonIgnore] public Reward Reward
        {
            get => reward;
            set => UpdateValue(ref reward, value);
        }

        [JsonIgnore] public int PurchasesCount => purchasesCount;

        /// <summary>
        /// False once the offer has been bought GameOffer.Limit times; a Limit of 0 never runs out.
        /// </summary>
        [JsonIgnore] public bool CanPurchaseAgain => GameOffer.Limit <= 0 || purchasesCount < GameOffer.Limit;

        public static OfferInfo Instantiate(int session)
        {
            var data = Instantiate<OfferInfo>(session);
            data.Init();
            return data;
        }

        internal void OfferWasPurchase()
        {
            UpdateValue(ref purchasesCount, purchasesCount + 1);
        }

        /// <summary>
        /// Requires GameOffer to resolve to a model.
        /// </summary>
        protected override int GetOfferDuration()
            => GameOffer.Duration;

        protected override void AddAllParamsToCache(string path, IInternalStorageCache cache)
        {
            base.AddAllParamsToCache(path, cache);
            AddCachedItem(path + nameof(GameOffer), GameOffer, newValue => GameOffer = newValue as GameOffer, cache);
        }
    }
}
