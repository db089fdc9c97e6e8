namespace Elrolix
{
    /// <summary>
    /// Result handed to the ready callback of Controller.Init, with the deploy version in use.
    /// </summary>
    public class InitializedResponseData : ResponseData
    {
        public int DeployVersion { get; set; }
    }
}
