namespace Elrolix
{
    /// <summary>
    /// Why a call failed: an HTTP status, 0 when no reply came, or one of the Errors codes, plus a
    /// readable message.
    /// </summary>
    public class Error
    {
        public int Code { get; set; }
        public string Message { get; set; }
    }
}
