/*
 * Purchase kinds, numbered from 1 so the default 0 has no name.
 */
namespace Elrolix.API.Payments
{
    public enum ProductType
    {
        Consumable = 1,
        NonConsumable = 2,
        Subscription = 3,
    }
}
