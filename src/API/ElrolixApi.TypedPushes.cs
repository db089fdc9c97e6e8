namespace Elrolix.API
{
}
