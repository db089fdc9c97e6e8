namespace Elrolix.Server
{
    /// <summary>
    /// Per-user manager that UserData creates first among its managers and initialises and clears
    /// with the others. No content or profile part is registered with it, so it keeps no state.
    /// </summary>
    internal class SingletonsManager
    {
        public SingletonsManager(UserData userData)
        {
        }

        public void Init()
        {
        }

        public void Clear()
        {
        }
    }
}
