// Stand-in for Unity's coroutine scheduler and its yield instructions: Coroutine, WaitForSeconds,
// WaitUntil, WaitForEndOfFrame, CustomYieldInstruction and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    /// <summary>
    /// Waits this many seconds of scaled game time; checked after Update, from the next frame on.
    /// </summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>
    /// Resumes after LateUpdate of the current frame.
    /// </summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    /// <summary>
    /// The predicate is checked each frame after Update; the coroutine goes on once it is true.
    /// </summary>
    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting { get { return !predicate(); } }
    }

    /// <summary>
    /// An operation a coroutine can wait for; it resumes the frame after the operation is done.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        internal bool done;

        public bool isDone { get { return done; } }
    }

    /// <summary>
    /// A running routine of a MonoBehaviour. Yielding it waits until it ends. Yielding a nested
    /// IEnumerator starts it as a coroutine of the same behaviour and waits for it.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal static readonly List<Coroutine> all = new List<Coroutine>();
        private static long phase;

        internal MonoBehaviour owner;
        internal IEnumerator routine;
        private object wait;
        private int yieldFrame;
        private long yieldPhase;
        private double resumeAt;
        private Coroutine child;
        private List<Coroutine> waiters;
        private bool done;
        private bool finished;

        private Coroutine()
        {
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine();
            c.owner = owner;
            c.routine = routine;
            all.Add(c);
            owner.coroutines.Add(c);
            c.Resume();
            return c;
        }

        private void Resume()
        {
            while (true)
            {
                if (done)
                {
                    return;
                }

                bool more;
                try
                {
                    more = routine.MoveNext();
                }
                catch (Exception e)
                {
                    Engine.LogException(e);
                    Stop();
                    return;
                }

                if (done)
                {
                    return;
                }
                if (!more)
                {
                    Finish();
                    return;
                }

                object y = routine.Current;
                wait = y;
                child = null;
                yieldFrame = Time.frameCount;
                yieldPhase = phase;

                if (y is WaitForSeconds seconds)
                {
                    resumeAt = Time.Now + seconds.seconds;
                    return;
                }
                if (y is Coroutine other)
                {
                    if (other.finished)
                    {
                        continue;
                    }
                    other.AddWaiter(this);
                    return;
                }
                if (y is IEnumerator nested)
                {
                    Coroutine c = Start(owner, nested);
                    if (c.finished)
                    {
                        continue;
                    }
                    child = c;
                    wait = c;
                    c.AddWaiter(this);
                    return;
                }
                return;
            }
        }

        private void AddWaiter(Coroutine c)
        {
            if (waiters == null)
            {
                waiters = new List<Coroutine>();
            }
            waiters.Add(c);
        }

        /// <summary>
        /// A stopped coroutine never ends, so whatever waits on it waits for good, as in Unity.
        /// </summary>
        internal void Stop()
        {
            if (done)
            {
                return;
            }
            done = true;
            owner.coroutines.Remove(this);
            if (child != null)
            {
                child.Stop();
            }
        }

        private void Finish()
        {
            done = true;
            finished = true;
            owner.coroutines.Remove(this);
            if (waiters != null)
            {
                foreach (var w in waiters)
                {
                    w.Resume();
                }
            }
        }

        /// <summary>
        /// Resumes the coroutines whose wait is over: after Update (null, WaitForSeconds, WaitUntil,
        /// operations), or at the end of the frame (WaitForEndOfFrame).
        /// </summary>
        internal static void RunPhase(bool endOfFrame)
        {
            phase++;
            foreach (var c in all.ToArray())
            {
                if (c.done || !c.Ready(endOfFrame))
                {
                    continue;
                }
                c.Resume();
            }
            all.RemoveAll(c => c.done);
        }

        private bool Ready(bool endOfFrame)
        {
            object y = wait;
            if (y is WaitForEndOfFrame)
            {
                return endOfFrame && yieldPhase < phase;
            }
            if (endOfFrame || y is Coroutine)
            {
                return false;
            }
            if (y is WaitForSeconds)
            {
                return Time.frameCount > yieldFrame && Time.Now + 1e-6 >= resumeAt;
            }
            if (y is CustomYieldInstruction custom)
            {
                if (yieldPhase >= phase)
                {
                    return false;
                }
                try
                {
                    return !custom.keepWaiting;
                }
                catch (Exception e)
                {
                    Engine.LogException(e);
                    Stop();
                    return false;
                }
            }
            if (y is AsyncOperation operation && !operation.isDone)
            {
                return false;
            }
            return Time.frameCount > yieldFrame;
        }
    }
}
