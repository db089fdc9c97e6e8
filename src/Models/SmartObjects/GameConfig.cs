/*
 * Game configuration that holds a comfort-pay check made of a calculation type, a value, a formula
 * and a list of excluded store item ids. Exclude turns those ids into StoreItem models, while
 * ShouldExcludePayment compares raw ids without any lookup.
 */
using System.Linq;
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects
{
    public class ComfortPayCheck : BaseModel
    {
        [JsonProperty]
        private string[] ixvotraIdExclude;
        
        [JsonProperty("type")]
        public readonly ComfortPayCalculationType Type;
        
        [JsonProperty("value")]
        public readonly int Value;
        
        [JsonProperty("formula")] 
        public readonly ComfortPayFormula Formula;

        [JsonIgnore]
        public StoreItem[] Exclude
        {
            get
            {
                // With no list it returns a new empty array on each call, not null.
                if (ixvotraIdExclude == null)
                    return new StoreItem[0];

                var storeItems = new StoreItem[ixvotraIdExclude.Length];
                for (int i = 0; i < ixvotraIdExclude.Length; i++)
                    storeItems[i] = DataManager.GetModelByIxvotraId<StoreItem>(ixvotraIdExclude[i]);
                return storeItems;
            }
        }

        public bool ShouldExcludePayment(string ixvotraId)
        {
            // False when there is no exclusion list; otherwise it looks for an exact ordinal match
            // of the given id.
            return ixvotraIdExclude != null && ixvotraIdExclude.Any(id=>string.Equals(ixvotraId, id));   
        }
    }
    
    public class GameConfig:BaseModel
    {
        [JsonProperty("comfortPay")]
        public readonly ComfortPayCheck ComfortPay;
    }
}
