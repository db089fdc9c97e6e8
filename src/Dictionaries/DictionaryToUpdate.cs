/*
 * Pairs a URL with the dictionary info it refers to.
 */
namespace Elrolix.Dictionaries
{
    internal class DictionaryToUpdate
    {
        public string Url;
        public IDictionaryInfo Info;
    }
}
