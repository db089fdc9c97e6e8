using System;
using System.Collections;

namespace Elrolix
{
    /// <summary>
    /// Runs a coroutine for code that is not a MonoBehaviour, on the same host object as Tasks.
    /// </summary>
    internal static class Coroutines
    {
        /// <summary>
        /// onComplete runs once the routine (with any routine it yields) has ended.
        /// </summary>
        public static void StartRemoteCoroutine(IEnumerator routine, Action onComplete)
        {
            Tasks.Host.StartCoroutine(RunAndComplete(routine, onComplete));
        }

        private static IEnumerator RunAndComplete(IEnumerator routine, Action onComplete)
        {
            yield return routine;
            onComplete();
        }
    }
}
