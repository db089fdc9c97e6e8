namespace Elrolix
{
    /// <summary>
    /// The SDK's own error codes. They are negative and below -2, so they never meet an HTTP
    /// status, the 0 of a missing reply, ApiError's -1 or the -2 of a launch time limit.
    /// </summary>
    internal static class Errors
    {
        public const int Unknown = -10;
        public const int NoAccessToken = -11;
        public const int NoUserInfo = -12;
        public const int NoPurchaseItem = -13;
        public const int NoSuchProduct = -14;
        public const int StorageError = -15;
        public const int StorageRequestsMadeTooOften = -16;
    }
}
