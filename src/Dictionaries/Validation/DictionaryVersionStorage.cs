namespace Elrolix.Dictionaries.Validation
{
}
