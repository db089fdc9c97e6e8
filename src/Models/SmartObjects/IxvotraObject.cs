namespace Elrolix.Models.SmartObjects
{
    /// <summary>
    /// Reference from content to a data object (an image); its ixvotraId is the data object's id.
    /// </summary>
    public class IxvotraObject : BaseModel
    {
    }
}
