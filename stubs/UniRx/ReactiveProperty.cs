// Stand-in for the UniRx plug-in: reactive properties, the reactive collection and CompositeDisposable, over System.Reactive.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Subjects;
using UnityEngine;

namespace UniRx
{
    /// <summary>
    /// Not disposable in this stub, unlike UniRx's ReactiveProperty, which implements IDisposable.
    /// </summary>
    [Serializable]
    public class ReactiveProperty<T> : IObservable<T>
    {
        [SerializeField] T value;
        [NonSerialized] Subject<T> _subject;
        Subject<T> Subj => _subject ??= new Subject<T>();

        public ReactiveProperty() { }
        public ReactiveProperty(T initialValue) { value = initialValue; }

        public T Value
        {
            get => value;
            set { if (!EqualityComparer<T>.Default.Equals(this.value, value)) SetValueAndForceNotify(value); }
        }

        public void SetValueAndForceNotify(T value) { this.value = value; _subject?.OnNext(value); }

        // Sends the current value, then each change.
        public IDisposable Subscribe(IObserver<T> observer)
        {
            observer.OnNext(value);
            return Subj.Subscribe(observer);
        }

        public IDisposable Subscribe(Action<T> onNext) => Subscribe(Observer.Create(onNext));
    }

    [Serializable] public class IntReactiveProperty : ReactiveProperty<int> { public IntReactiveProperty() { } public IntReactiveProperty(int v) : base(v) { } }
    [Serializable] public class FloatReactiveProperty : ReactiveProperty<float> { public FloatReactiveProperty() { } public FloatReactiveProperty(float v) : base(v) { } }
    [Serializable] public class BoolReactiveProperty : ReactiveProperty<bool> { public BoolReactiveProperty() { } public BoolReactiveProperty(bool v) : base(v) { } }

    public readonly struct CollectionReplaceEvent<T>
    {
        public int Index { get; }
        public T OldValue { get; }
        public T NewValue { get; }
        public CollectionReplaceEvent(int index, T oldValue, T newValue) { Index = index; OldValue = oldValue; NewValue = newValue; }
    }

    /// <summary>
    /// Only replacement by index is reported here; UniRx's ReactiveCollection also has observables
    /// for adds, removes, moves, resets and count changes.
    /// </summary>
    public class ReactiveCollection<T> : Collection<T>
    {
        [NonSerialized] Subject<CollectionReplaceEvent<T>> _replace;

        protected override void SetItem(int index, T item)
        {
            T old = this[index];
            base.SetItem(index, item);
            _replace?.OnNext(new CollectionReplaceEvent<T>(index, old, item));
        }

        public IObservable<CollectionReplaceEvent<T>> ObserveReplace() => _replace ??= new Subject<CollectionReplaceEvent<T>>();
    }

    public sealed class CompositeDisposable : IDisposable
    {
        readonly System.Reactive.Disposables.CompositeDisposable _inner = new();
        public void Add(IDisposable item) => _inner.Add(item);
        public void Clear() => _inner.Clear();
        public void Dispose() => _inner.Dispose();
    }
}
