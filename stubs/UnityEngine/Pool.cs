// Stand-in for the Unity engine's UnityEngine.Pool object pool (the engine is not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    public interface IObjectPool<T> where T : class
    {
        T Get();
        void Release(T element);
        void Clear();
    }

    public class ObjectPool<T> : IObjectPool<T> where T : class
    {
        readonly List<T> _stack;
        readonly Func<T> _create;
        readonly Action<T> _onGet, _onRelease, _onDestroy;
        readonly bool _collectionCheck;
        readonly int _maxSize;


        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null, Action<T> actionOnDestroy = null,
                          bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            if (createFunc == null) throw new ArgumentNullException(nameof(createFunc));
            if (maxSize <= 0) throw new ArgumentException("Max Size must be greater than 0", nameof(maxSize));
            _stack = new List<T>(defaultCapacity);
            _create = createFunc; _onGet = actionOnGet; _onRelease = actionOnRelease; _onDestroy = actionOnDestroy;
            _collectionCheck = collectionCheck; _maxSize = maxSize;
        }

        public T Get()
        {
            T element;
            if (_stack.Count == 0) element = _create();
            else { element = _stack[_stack.Count - 1]; _stack.RemoveAt(_stack.Count - 1); }
            _onGet?.Invoke(element);
            return element;
        }

        public void Release(T element)
        {
            // The repeat-release check runs in every build here, whereas Unity performs collection
            // checks only in the Editor.
            if (_collectionCheck)
                foreach (var e in _stack)
                    if (ReferenceEquals(e, element)) throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
            _onRelease?.Invoke(element);
            if (_stack.Count < _maxSize) _stack.Add(element);
            else _onDestroy?.Invoke(element);
        }

        public void Clear()
        {
            foreach (var e in _stack) _onDestroy?.Invoke(e);
            _stack.Clear();
        }
    }
}
