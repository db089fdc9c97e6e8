/*
 * Holds a localization code together with its version number.
 */
namespace Elrolix.Dictionaries
{
    internal class LocalizationToUpdate
    {
        public int Version { get; set; }
        public string Code { get; set; }
    }
}
