/*
 * Dictionary identity: a name, a fixed version, a settable second version.
 */
namespace Elrolix.Dictionaries
{
    internal interface IDictionaryInfo
    {
        int Version { get; }
        int Version2 { get; set; }

        string Name { get; }

        string GetUniqueId();
    }
}
