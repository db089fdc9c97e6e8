namespace Elrolix.Dictionaries
{
}
