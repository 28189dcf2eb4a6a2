// Stand-in for the UniTask library (namespace Cysharp.Threading.Tasks), which no registry serves: async
// UniTask/UniTaskVoid methods, Delay and Yield, all single-threaded on the player loop (Engine.Updating).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public enum DelayType { DeltaTime, UnscaledDeltaTime, Realtime }

    public enum PlayerLoopTiming
    {
        Initialization, EarlyUpdate, FixedUpdate, PreUpdate, Update, PreLateUpdate, PostLateUpdate,
        LastInitialization, LastEarlyUpdate, LastFixedUpdate, LastPreUpdate, LastUpdate, LastPreLateUpdate, LastPostLateUpdate
    }

    // The completion of a pending UniTask; a UniTask without one has completed.
    internal sealed class Promise
    {
        bool done, forgotten;
        ExceptionDispatchInfo error;
        Action continuation;

        internal bool IsDone => done;

        internal void Complete(Exception e)
        {
            if (done) return;
            done = true;
            if (e != null) { error = ExceptionDispatchInfo.Capture(e); if (forgotten) Report(e); }
            var c = continuation;
            continuation = null;
            c?.Invoke();
        }

        /// <summary>
        /// Continuations pile up, so one task can be awaited several times and every awaiter
        /// resumes, whereas UniTask does not allow awaiting the same task twice.
        /// </summary>
        internal void OnCompleted(Action c) { if (done) c(); else continuation += c; }
        internal void GetResult() => error?.Throw();
        internal void Forget() { forgotten = true; if (done && error != null) Report(error.SourceException); }

        internal static void Report(Exception e) { if (!(e is OperationCanceledException)) Debug.LogException(e); }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        readonly Promise promise;
        internal UniTask(Promise promise) { this.promise = promise; }

        public static UniTask CompletedTask => default;

        public Awaiter GetAwaiter() => new Awaiter(promise);
        public void Forget() => promise?.Forget();

        /// <summary>
        /// In every Delay overload delayTiming is ignored, and a negative delay completes after one
        /// frame; UniTask runs the check at the chosen player-loop stage and throws
        /// ArgumentOutOfRangeException for a negative delay.
        /// </summary>
        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default) =>
            PlayerLoop.Wait(millisecondsDelay / 1000.0, ignoreTimeScale ? DelayType.UnscaledDeltaTime : DelayType.DeltaTime, cancellationToken);

        public static UniTask Delay(int millisecondsDelay, DelayType delayType,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default) =>
            PlayerLoop.Wait(millisecondsDelay / 1000.0, delayType, cancellationToken);

        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default) =>
            PlayerLoop.Wait(delayTimeSpan.TotalSeconds, ignoreTimeScale ? DelayType.UnscaledDeltaTime : DelayType.DeltaTime, cancellationToken);

        public static UniTask Delay(TimeSpan delayTimeSpan, DelayType delayType,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default) =>
            PlayerLoop.Wait(delayTimeSpan.TotalSeconds, delayType, cancellationToken);

        // Every timing resumes at the next frame's player-loop pass: the stand-in has a single one.
        public static UniTask Yield() => PlayerLoop.Wait(0, DelayType.DeltaTime, default);
        public static UniTask Yield(PlayerLoopTiming timing) => PlayerLoop.Wait(0, DelayType.DeltaTime, default);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly Promise promise;
            internal Awaiter(Promise promise) { this.promise = promise; }
            public bool IsCompleted => promise == null || promise.IsDone;
            public void GetResult() => promise?.GetResult();
            public void OnCompleted(Action continuation) => promise.OnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation) => promise.OnCompleted(continuation);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget() { }   // it runs on its own; its exceptions are logged by its builder
    }

    // Timed waits, checked once per frame on Engine.Updating.
    internal static class PlayerLoop
    {
        sealed class Waiter { public Promise promise; public double left; public DelayType type; public CancellationToken token; public int frame; }
        static List<Waiter> waiters = new List<Waiter>();
        static int generation;

        static PlayerLoop()
        {
            Engine.Updating += Tick;
            Engine.Resetting += () => { waiters = new List<Waiter>(); generation++; };
        }

        internal static UniTask Wait(double seconds, DelayType type, CancellationToken token)
        {
            var p = new Promise();
            if (token.IsCancellationRequested) p.Complete(new OperationCanceledException(token));
            else waiters.Add(new Waiter { promise = p, left = seconds, type = type, token = token, frame = Time.frameCount });
            return new UniTask(p);
        }

        static void Tick()
        {
            int gen = generation;
            var current = waiters;
            var kept = new List<Waiter>();
            waiters = new List<Waiter>();   // waits started by continuations below land here
            foreach (var w in current)
            {
                if (generation != gen) return;   // reset by a continuation: drop the rest
                Exception error = null;
                if (w.token.IsCancellationRequested) error = new OperationCanceledException(w.token);
                else if (w.frame == Time.frameCount) { kept.Add(w); continue; }   // counts from the next frame
                else
                {
                    // Realtime is the unscaled frame time too: the stand-in's clock is simulated.
                    w.left -= w.type == DelayType.DeltaTime ? Time.deltaTime : Time.unscaledDeltaTime;
                    if (w.left > 0) { kept.Add(w); continue; }
                }
                try { w.promise.Complete(error); }
                catch (Exception e) { Debug.LogException(e); }
            }
            if (generation != gen) return;
            kept.AddRange(waiters);
            waiters = kept;
        }
    }

    internal interface IStateMachineBox { Action MoveNext { get; } }

    internal sealed class StateMachineBox<TStateMachine> : IStateMachineBox where TStateMachine : IAsyncStateMachine
    {
        public TStateMachine machine;
        public Action MoveNext { get; }
        public StateMachineBox() { MoveNext = () => machine.MoveNext(); }

        // The first await moves the state machine (and the builder inside it) to the heap, once.
        internal static Action Of(ref object box, ref TStateMachine stateMachine)
        {
            if (box == null)
            {
                var b = new StateMachineBox<TStateMachine>();
                box = b;                    // set before the copy so the copy carries it
                b.machine = stateMachine;
            }
            return ((IStateMachineBox)box).MoveNext;
        }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        Promise promise;
        object box;

        public static AsyncUniTaskMethodBuilder Create() => default;
        public UniTask Task => new UniTask(promise);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void SetResult() => promise?.Complete(null);

        public void SetException(Exception exception)
        {
            if (promise == null) promise = new Promise();
            promise.Complete(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            if (promise == null) promise = new Promise();
            awaiter.OnCompleted(StateMachineBox<TStateMachine>.Of(ref box, ref stateMachine));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            if (promise == null) promise = new Promise();
            awaiter.UnsafeOnCompleted(StateMachineBox<TStateMachine>.Of(ref box, ref stateMachine));
        }
    }

    public struct AsyncUniTaskVoidMethodBuilder
    {
        object box;

        public static AsyncUniTaskVoidMethodBuilder Create() => default;
        public UniTaskVoid Task => default;

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void SetResult() { }
        public void SetException(Exception exception) => Promise.Report(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine =>
            awaiter.OnCompleted(StateMachineBox<TStateMachine>.Of(ref box, ref stateMachine));

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine =>
            awaiter.UnsafeOnCompleted(StateMachineBox<TStateMachine>.Of(ref box, ref stateMachine));
    }
}
