namespace Elrolix.API.Payments
{
}
