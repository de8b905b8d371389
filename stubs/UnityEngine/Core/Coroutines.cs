// Stand-in for Unity's coroutine types: Coroutine handles and the yield instructions the scripts use,
// resumed by the engine loop (Engine.cs) in virtual time.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal double resumeAt;
        internal bool done;
        internal string methodName;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        bool finished;
        public virtual bool isDone => finished;
        /// <summary>
        /// Private here, whereas Unity's AsyncOperation has a public completed event and a progress
        /// value, so callers of this stub can only poll isDone.
        /// </summary>
        event Action<AsyncOperation> onCompleted;
        protected void InvokeCompleted()
        {
            finished = true;
            var handlers = onCompleted;
            onCompleted = null;
            handlers?.Invoke(this);
        }
        internal void Finish() => InvokeCompleted();
    }
}
