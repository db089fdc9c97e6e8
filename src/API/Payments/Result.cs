/*
 * Three-way outcome with an Unsupported case alongside true and false.
 */
namespace Elrolix.API.Payments
{
    public enum Result
    {
        True,
        False,
        Unsupported
    }
}
