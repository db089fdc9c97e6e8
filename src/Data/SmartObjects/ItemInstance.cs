using Elrolix.Models.SmartObjects;

namespace Elrolix.Data.SmartObjects
{
    /// <summary>
    /// An item and an amount of it, as Utils.CreateUniqueItemsPrice sums a price up.
    /// </summary>
    public class ItemInstance
    {
        public Item Item { get; private set; }
        public int Amount { get; set; }

        public static ItemInstance Instantiate(Item item, int amount)
        {
            return new ItemInstance {Item = item, Amount = amount};
        }
    }
}
