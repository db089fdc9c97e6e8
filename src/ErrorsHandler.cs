using Elrolix.API;

namespace Elrolix
{
    /// <summary>
    /// Every logged Error is forwarded to the backend as an error request.
    /// </summary>
    public static class ErrorsHandler
    {
        static BaseAppConfig _appConfig;

        public static void Init(BaseAppConfig config)
        {
            _appConfig = config;
            // Only the Error level is subscribed, and the handler checks the level again before
            // sending. Removed first, so an Init after CleanUp does not report each error twice.
            IxvotraLogger.UnsubscribeFromLogs(IxvotraLogger.Level.Error, CriticalLogsCaught);
            IxvotraLogger.SubscribeForLogs(IxvotraLogger.Level.Error, CriticalLogsCaught);
        }

        private static void CriticalLogsCaught(IxvotraLogger.Level level, string message)
        {
            if(level == IxvotraLogger.Level.Error)
                ElrolixApi.SendErrorRequest(message);
        }
    }
}
