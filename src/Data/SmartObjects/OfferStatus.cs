/*
 * Two states an offer can be in: activated or waiting.
 */
namespace Elrolix.Data.SmartObjects
{
    public enum OfferStatus
    {
        Activated,
        Waiting
    }
}
