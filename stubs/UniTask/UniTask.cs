// Stand-in for the UniTask plug-in (Cysharp.Threading.Tasks): awaitables completing on the frame loop.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using Cysharp.Threading.Tasks.CompilerServices;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        readonly Promise _p; // null: completed
        internal UniTask(Promise p) { _p = p; }

        public Awaiter GetAwaiter() => new Awaiter(_p);

        // Scaled loop time; frames count from the one after the call.
        public static UniTask Delay(TimeSpan delay)
        {
            var p = new Promise(); int frame = Time.frameCount; double elapsed = 0, secs = delay.TotalSeconds;
            StandIns.FrameLoop.Add(false, () =>
            {
                if (Time.frameCount == frame) return true;
                elapsed += Time.deltaTime;
                if (elapsed < secs) return true;
                p.Complete(null); return false;
            });
            return new UniTask(p);
        }

        public static UniTask NextFrame()
        {
            var p = new Promise(); int frame = Time.frameCount;
            StandIns.FrameLoop.Add(false, () => { if (Time.frameCount == frame) return true; p.Complete(null); return false; });
            return new UniTask(p);
        }

        /// <summary>
        /// Always waits for a later frame in this stub; UniTask's Yield resumes at the next Update
        /// timing of the player loop, which can still fall in the current frame.
        /// </summary>
        public static UniTask Yield() => NextFrame();

        internal static UniTask FromException(Exception e) { var p = new Promise(); p.Complete(e); return new UniTask(p); }

        internal void OnDone(Action<Exception> a) { if (_p == null) a(null); else { var p = _p; p.OnDone(() => a(p.Error)); } }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly Promise _p;
            internal Awaiter(Promise p) { _p = p; }
            public bool IsCompleted => _p == null || _p.IsDone;
            public void GetResult() { if (_p?.Error != null) ExceptionDispatchInfo.Capture(_p.Error).Throw(); }
            public void OnCompleted(Action continuation) => _p.OnDone(continuation);
            public void UnsafeOnCompleted(Action continuation) => _p.OnDone(continuation);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget() { }
    }

    public static class UniTaskExtensions
    {
        public static void Forget(this UniTask task) => task.OnDone(e => { if (e != null) Debug.LogError(e.ToString()); });
    }

    internal class Promise
    {
        Action _cont;
        public bool IsDone { get; private set; }
        public Exception Error { get; private set; }

        public void Complete(Exception error)
        {
            if (IsDone) return;
            IsDone = true; Error = error;
            var c = _cont; _cont = null; c?.Invoke();
        }

        public void OnDone(Action a) { if (IsDone) a(); else _cont += a; }
    }
}

namespace Cysharp.Threading.Tasks.CompilerServices
{
    // Holds the boxed state machine of an async method that awaited, and its result.
    internal abstract class StateMachineRunner : Promise { public Action MoveNext; }

    internal sealed class StateMachineRunner<TStateMachine> : StateMachineRunner where TStateMachine : IAsyncStateMachine
    {
        public TStateMachine StateMachine;
        public StateMachineRunner() { MoveNext = () => StateMachine.MoveNext(); }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        StateMachineRunner _runner;
        Exception _syncError;

        public static AsyncUniTaskMethodBuilder Create() => default;
        public UniTask Task => _runner != null ? new UniTask(_runner) : _syncError != null ? UniTask.FromException(_syncError) : default;

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void SetResult() => _runner?.Complete(null);
        public void SetException(Exception exception) { if (_runner != null) _runner.Complete(exception); else _syncError = exception; }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.OnCompleted(Box(ref stateMachine));

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.UnsafeOnCompleted(Box(ref stateMachine));

        Action Box<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            if (_runner == null)
            {
                // Set first, so the copy taken into the box carries the runner too.
                var runner = new StateMachineRunner<TStateMachine>();
                _runner = runner;
                runner.StateMachine = stateMachine;
            }
            return _runner.MoveNext;
        }
    }

    public struct AsyncUniTaskVoidMethodBuilder
    {
        AsyncUniTaskMethodBuilder _inner;

        public static AsyncUniTaskVoidMethodBuilder Create() => default;
        public UniTaskVoid Task => default;

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void SetResult() { }
        public void SetException(Exception exception) => Debug.LogError(exception.ToString());

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => _inner.AwaitOnCompleted(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => _inner.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }
}
