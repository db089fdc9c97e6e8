/*
 * Enums naming initialization stages in order, and how much data preloads before them.
 */
namespace Elrolix
{
    public enum ElrolixInitStatus
    {
        PreInitFromResourcesOrCache,
        PreInitLocalProfile,
        DictionariesReady,
        Finished
    }
    
    public enum PreInitType
    {
        None,
        LoadStaticData,
        LoadStaticDataAndLocalProfile,
    }
}
