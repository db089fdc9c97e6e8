// Stand-in for the game engine: its frame loop, coroutines and main-thread task queue.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// The stand-in's own frame loop. The host calls RunFrame in a loop on its main thread.
    /// As in the engine, awaits made on that thread resume on it during a later frame: RunFrame
    /// and Reset install a synchronization context there, so call one of them before starting
    /// the SDK.
    /// </summary>
    public static class EngineLoop
    {
        private static readonly object Gate = new object();
        private static readonly List<GameObject> GameObjects = new List<GameObject>();
        private static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly FrameContext Context = new FrameContext();
        private static int _frame;

        /// <summary>
        /// Runs one frame: Start for behaviours not started yet, then Update on every live
        /// behaviour, then every coroutine whose wait is over, then the continuations posted
        /// to the main thread before this point.
        /// </summary>
        public static void RunFrame()
        {
            Install();
            _frame++;
            Time.NextFrame();

            foreach (var behaviour in Behaviours())
            {
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
            }
            foreach (var behaviour in Behaviours())
            {
                if (behaviour)
                    Call(behaviour, "Update");
            }

            Coroutine[] coroutines;
            lock (Gate)
                coroutines = Coroutines.ToArray();
            foreach (var coroutine in coroutines)
            {
                if (coroutine.frame == _frame)
                    continue;
                if (!coroutine.owner)
                    coroutine.finished = true;
                if (coroutine.finished || !coroutine.Step())
                {
                    lock (Gate)
                        Coroutines.Remove(coroutine);
                }
            }

            Context.RunPosted();
        }

        /// <summary>Calls OnApplicationPause(paused) on every live behaviour.</summary>
        public static void Pause(bool paused)
        {
            foreach (var behaviour in Behaviours())
                Call(behaviour, "OnApplicationPause", paused);
        }

        /// <summary>Calls OnApplicationQuit on every live behaviour.</summary>
        public static void Quit()
        {
            foreach (var behaviour in Behaviours())
                Call(behaviour, "OnApplicationQuit");
        }

        /// <summary>Destroys every game object, stops every coroutine and drops posted continuations.</summary>
        public static void Reset()
        {
            Install();
            GameObject[] gameObjects;
            lock (Gate)
                gameObjects = GameObjects.ToArray();
            foreach (var gameObject in gameObjects)
                Destroy(gameObject);
            lock (Gate)
                Coroutines.Clear();
            Context.Clear();
        }

        private static void Install()
        {
            if (SynchronizationContext.Current != Context)
                SynchronizationContext.SetSynchronizationContext(Context);
        }

        internal static void Add(GameObject gameObject)
        {
            lock (Gate)
                GameObjects.Add(gameObject);
        }

        internal static void Add(Coroutine coroutine)
        {
            coroutine.frame = _frame;
            lock (Gate)
                Coroutines.Add(coroutine);
        }

        internal static void Destroy(GameObject gameObject)
        {
            gameObject.destroyed = true;
            foreach (var component in gameObject.components.ToArray())
                component.DestroyComponent();
            lock (Gate)
                GameObjects.Remove(gameObject);
        }

        private static List<MonoBehaviour> Behaviours()
        {
            var behaviours = new List<MonoBehaviour>();
            lock (Gate)
            {
                foreach (var gameObject in GameObjects)
                    foreach (var component in gameObject.components)
                        if (component is MonoBehaviour behaviour)
                            behaviours.Add(behaviour);
            }
            return behaviours;
        }

        /// <summary>Calls the behaviour's own method of that name, if it has one; exceptions are logged.</summary>
        internal static void Call(MonoBehaviour behaviour, string name, params object[] args)
        {
            var method = behaviour.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null || method.GetParameters().Length != args.Length)
                return;
            try
            {
                method.Invoke(behaviour, args);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException);
            }
        }

        internal static void LogException(Exception e)
        {
            Console.Error.WriteLine("Exception: " + e);
        }

        /// <summary>The main thread's queue of continuations, run once a frame.</summary>
        private sealed class FrameContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback, object)> _posted = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state)
            {
                _posted.Enqueue((d, state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }

            internal void RunPosted()
            {
                for (var count = _posted.Count; count > 0 && _posted.TryDequeue(out var item); count--)
                {
                    try
                    {
                        item.Item1(item.Item2);
                    }
                    catch (Exception e)
                    {
                        LogException(e);
                    }
                }
            }

            internal void Clear()
            {
                while (_posted.TryDequeue(out _))
                {
                }
            }
        }
    }

    public class YieldInstruction
    {
    }

    /// <summary>Waits the given number of real seconds.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>An operation a coroutine can yield: it resumes once the operation is done.</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal virtual bool Done => true;
    }

    /// <summary>
    /// A running routine. A yielded nested IEnumerator runs to its end first; null (or any other
    /// value) waits one frame; WaitForSeconds and AsyncOperation wait until they are over.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal int frame;
        private readonly Stack<IEnumerator> _routines = new Stack<IEnumerator>();
        private object _waitFor;
        private float _resumeAt;
        internal bool finished;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            _routines.Push(routine);
        }

        /// <summary>Runs up to the next yield; false once the routine has ended.</summary>
        internal bool Step()
        {
            if (Time.realtimeSinceStartup < _resumeAt)
                return true;
            if (_waitFor is AsyncOperation operation && !operation.Done)
                return true;
            _waitFor = null;

            while (_routines.Count > 0)
            {
                var routine = _routines.Peek();
                try
                {
                    if (!routine.MoveNext())
                    {
                        _routines.Pop();
                        continue;
                    }
                }
                catch (Exception e)
                {
                    EngineLoop.LogException(e);
                    break;
                }

                var current = routine.Current;
                if (current is IEnumerator inner)
                {
                    _routines.Push(inner);
                    continue;
                }
                if (current is WaitForSeconds wait)
                    _resumeAt = Time.realtimeSinceStartup + wait.seconds;
                else
                    _waitFor = current;
                return true;
            }

            finished = true;
            return false;
        }
    }
}
