using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Elrolix
{
    /// <summary>
    /// Timers on the engine's frame loop: every task is a coroutine on one hidden host object,
    /// made on first use, so callbacks run on the main thread between frames. The handle of a task
    /// is the CancellationTokenSource that stops it.
    /// </summary>
    internal static class Tasks
    {
        private class TasksHost : MonoBehaviour
        {
        }

        private static TasksHost _host;
        private static readonly List<CancellationTokenSource> _running = new List<CancellationTokenSource>();

        /// <summary>
        /// The object the coroutines run on; Coroutines uses it too.
        /// </summary>
        internal static MonoBehaviour Host
        {
            get
            {
                if (!_host)
                {
                    var go = new GameObject("ElrolixTasks");
                    Object.DontDestroyOnLoad(go);
                    _host = go.AddComponent<TasksHost>();
                }

                return _host;
            }
        }

        /// <summary>
        /// Calls back once after the given seconds of game time.
        /// </summary>
        public static CancellationTokenSource Wait(float seconds, Action callback)
        {
            var task = Register();
            Host.StartCoroutine(WaitRoutine(seconds, callback, task));
            return task;
        }

        /// <summary>
        /// Calls back on the next frame.
        /// </summary>
        public static CancellationTokenSource WaitOneFrame(Action callback)
        {
            var task = Register();
            Host.StartCoroutine(WaitOneFrameRoutine(callback, task));
            return task;
        }

        /// <summary>
        /// Calls back every period seconds until stopped, the first time after delay seconds (at
        /// once when delay is not above 0). The callback gets the seconds passed since its previous
        /// call, or since the start for the first one.
        /// </summary>
        public static CancellationTokenSource Periodic(float delay, float period, Action<float> callback)
        {
            var task = Register();
            Host.StartCoroutine(PeriodicRoutine(delay, period, callback, task));
            return task;
        }

        /// <summary>
        /// Completes after the given seconds of game time, on the frame loop. Stopping all tasks
        /// cancels it, so the awaiting code gets a TaskCanceledException.
        /// </summary>
        public static Task Delay(float seconds)
        {
            var task = Register();
            var completion = new TaskCompletionSource<bool>();
            task.Token.Register(() => completion.TrySetCanceled());
            Host.StartCoroutine(DelayRoutine(seconds, completion, task));
            return completion.Task;
        }

        /// <summary>
        /// Stops one task; its callback does not run. A null handle stops nothing.
        /// </summary>
        public static void StopTaskRemotely(CancellationTokenSource task)
        {
            if (task == null)
                return;

            _running.Remove(task);
            task.Cancel();
        }

        /// <summary>
        /// Stops every task still pending and every coroutine started through Coroutines: their
        /// host goes, and the next task makes a new one.
        /// </summary>
        public static void StopAllTasks()
        {
            if (_host)
                Object.Destroy(_host);
            _host = null;
            // Copied first: a cancelled Delay resumes its awaiting code at once, and that code may
            // start new tasks.
            var tasks = _running.ToArray();
            _running.Clear();
            foreach (var task in tasks)
                task.Cancel();
        }

        private static CancellationTokenSource Register()
        {
            var task = new CancellationTokenSource();
            _running.Add(task);
            return task;
        }

        /// <summary>
        /// True when the task may fire its last callback; it leaves the running list then.
        /// </summary>
        private static bool Finish(CancellationTokenSource task)
        {
            if (task.IsCancellationRequested)
                return false;

            _running.Remove(task);
            return true;
        }

        private static IEnumerator WaitRoutine(float seconds, Action callback, CancellationTokenSource task)
        {
            yield return new WaitForSeconds(seconds);
            if (Finish(task))
                callback();
        }

        private static IEnumerator WaitOneFrameRoutine(Action callback, CancellationTokenSource task)
        {
            yield return null;
            if (Finish(task))
                callback();
        }

        private static IEnumerator PeriodicRoutine(float delay, float period, Action<float> callback,
            CancellationTokenSource task)
        {
            var lastTime = Time.time;
            if (delay > 0)
                yield return new WaitForSeconds(delay);

            while (!task.IsCancellationRequested)
            {
                var now = Time.time;
                callback(now - lastTime);
                lastTime = now;
                yield return new WaitForSeconds(period);
            }
        }

        private static IEnumerator DelayRoutine(float seconds, TaskCompletionSource<bool> completion,
            CancellationTokenSource task)
        {
            yield return new WaitForSeconds(seconds);
            if (Finish(task))
                completion.TrySetResult(true);
        }
    }
}
