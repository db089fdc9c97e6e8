namespace Elrolix
{
    /// <summary>
    /// Result of a content load or update: the dictionaries that changed and the deploy version now
    /// in use.
    /// </summary>
    public class LoaderResponseData : ResponseData
    {
        /// <summary>
        /// Names of the dictionaries whose content version changed; null when none did.
        /// </summary>
        public string[] AffectedDictionaries { get; set; }

        /// <summary>
        /// Names of the dictionaries downloaded in this load; null when none were.
        /// </summary>
        public string[] UpdatedDictionaries { get; set; }

        public int DeployVersion { get; set; }
    }
}
