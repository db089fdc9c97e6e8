/*
 * Tracks one asynchronous load as Loading, Finished or Cancelled; instances come only from
 * CreateHandler, which sets the starting status, Loading by default.
 */
namespace Elrolix
{
    public class AsyncLoadHandler
    {
        public enum Status
        {
            Loading,
            Finished,
            Cancelled
        }
        
        private Status _status;

        public Status GetStatus()
        {
            return _status;
        }

        /// <summary>
        /// Only a load still in progress can be cancelled, while Finish overwrites any status,
        /// Cancelled included.
        /// </summary>
        public void Cancel()
        {
            if (_status == Status.Loading)
                _status = Status.Cancelled;
        }

        public void Finish()
        {
            _status = Status.Finished;
        }

        private AsyncLoadHandler()
        {
        }

        public static AsyncLoadHandler CreateHandler(Status status = Status.Loading)
        {
            var handler = new AsyncLoadHandler();
            handler._status = status;
            return handler;
        }
    }
}
