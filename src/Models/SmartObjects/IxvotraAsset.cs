namespace Elrolix.Models.SmartObjects
{
    /// <summary>
    /// Reference from content to an asset, given by its ixvotraId.
    /// </summary>
    internal class IxvotraAsset : BaseModel
    {
    }
}
