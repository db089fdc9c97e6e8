/*
 * Plain payment fields that PurchaseMeta and DefaultSocial's validate and bypass calls copy into
 * request bodies.
 */
namespace Elrolix.API.Payments
{
    [System.Serializable]
    public class PaymentInfo
    {
        public string Receipt;
        public string ProductId;
        public string Currency;
        public float Price;
        public string OrderId;
    }   
}
