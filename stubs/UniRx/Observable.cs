// Stand-in for the UniRx plug-in: frame-loop observables, the operators the scripts use (handed on to System.Reactive) and AddTo.
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using UnityEngine;
using UnityEngine.Events;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static class Observable
    {
        public static IObservable<long> EveryUpdate() => Every(false);
        public static IObservable<long> EveryFixedUpdate() => Every(true);

        static IObservable<long> Every(bool fixedStep) => Rx.Create<long>(o =>
        {
            long n = 0; bool alive = true;
            StandIns.FrameLoop.Add(fixedStep, () => { if (alive) o.OnNext(n++); return alive; });
            return () => alive = false;
        });

        public static IObservable<Unit> AsObservable(this UnityEvent unityEvent) => Rx.Create<Unit>(o =>
        {
            UnityAction h = () => o.OnNext(Unit.Default);
            unityEvent.AddListener(h);
            return () => unityEvent.RemoveListener(h);
        });

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.Where(source, predicate);
        public static IObservable<R> Select<T, R>(this IObservable<T> source, Func<T, R> selector) => Rx.Select(source, selector);
        public static IObservable<R> SelectMany<T, R>(this IObservable<T> source, Func<T, IObservable<R>> selector) => Rx.SelectMany(source, selector);
        public static IObservable<T> Take<T>(this IObservable<T> source, int count) => Rx.Take(source, count);
        public static IObservable<T> SkipUntil<T, TOther>(this IObservable<T> source, IObservable<TOther> other) => Rx.SkipUntil(source, other);
        public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime) => Rx.Delay(source, dueTime, FrameScheduler.Instance);
    }

    public static class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, CompositeDisposable container) where T : IDisposable { container.Add(disposable); return disposable; }

        // Ends the subscription when the component (or its game object) is destroyed.
        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable
        {
            if (component == null) { disposable.Dispose(); return disposable; }
            var trigger = component.GetComponent<DisposeOnDestroy>() ?? component.gameObject.AddComponent<DisposeOnDestroy>();
            trigger.Add(component, disposable);
            return disposable;
        }
    }

    // Runs on the frame loop, timed by the loop's (scaled) time.
    sealed class FrameScheduler : IScheduler
    {
        public static readonly FrameScheduler Instance = new();
        static readonly DateTimeOffset Epoch = new(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);
        public DateTimeOffset Now => Epoch.AddTicks((long)(StandIns.FrameLoop.Time * TimeSpan.TicksPerSecond));

        public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action) => Schedule(state, TimeSpan.Zero, action);
        public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action) => Schedule(state, dueTime - Now, action);
        public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            var result = new SingleAssignmentDisposable();
            var cancel = new BooleanDisposable();
            double due = StandIns.FrameLoop.Time + Math.Max(0, dueTime.TotalSeconds);
            StandIns.FrameLoop.Add(false, () =>
            {
                if (cancel.IsDisposed) return false;
                if (StandIns.FrameLoop.Time < due) return true;
                result.Disposable = action(this, state);
                return false;
            });
            return StableCompositeDisposable.Create(cancel, result);
        }
    }

    sealed class DisposeOnDestroy : MonoBehaviour
    {
        [NonSerialized] List<(Component owner, IDisposable d)> _items;
        [NonSerialized] bool _awake, _watching;

        void Awake() => _awake = true;

        public void Add(Component owner, IDisposable d)
        {
            (_items ??= new()).Add((owner, d));
            // The engine sends OnDestroy only to awoken scripts: until then, watch for the owner's end.
            if (!_awake && !_watching)
            {
                _watching = true;
                StandIns.FrameLoop.Add(false, () => { Sweep(); return _watching = !_awake && _items is { Count: > 0 }; });
            }
        }

        // A component destroyed on its own (not with its game object) ends its subscriptions too.
        void LateUpdate() => Sweep();
        /// <summary>
        /// Disposes and drops entries whose owner component is gone; UniRx's AddTo with a component
        /// ends the subscription only when the game object is destroyed.
        /// </summary>
        void Sweep() => _items?.RemoveAll(x => { if (x.owner != null) return false; x.d.Dispose(); return true; });

        void OnDestroy()
        {
            var items = _items; _items = null;
            if (items != null) foreach (var x in items) x.d.Dispose();
        }
    }
}
