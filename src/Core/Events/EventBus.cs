using System;
using System.Collections.Generic;

namespace Core.Events
{
    /// <summary>
    /// Static bus, one per event type. Handlers are called in the order they were bound.
    /// </summary>
    public static class EventBus<T>
    {
        private static readonly List<Binding> _bindings = new List<Binding>();

        public static IEventBinding<T> Bind(Action<T> handler)
        {
            var binding = new Binding(handler);
            if (handler != null) _bindings.Add(binding);
            return binding;
        }

        /// <summary>
        /// Removes the latest binding of this handler, as `-=` does for a C# event.
        /// </summary>
        public static void Unbind(Action<T> handler)
        {
            if (handler == null) return;
            for (int i = _bindings.Count - 1; i >= 0; i--)
            {
                if (_bindings[i].Handler == handler)
                {
                    _bindings[i].Unbind();
                    return;
                }
            }
        }

        public static void Raise(T evt)
        {
            // A snapshot, because handlers may bind or unbind while the event is raised.
            // Handlers bound during Raise wait for the next one; unbound ones are skipped.
            var snapshot = _bindings.ToArray();
            foreach (var binding in snapshot)
            {
                if (binding.IsBound) binding.Handler(evt);
            }
        }

        private sealed class Binding : IEventBinding<T>
        {
            public readonly Action<T> Handler;
            public bool IsBound { get; private set; }

            public Binding(Action<T> handler)
            {
                Handler = handler;
                IsBound = handler != null;
            }

            public void Unbind()
            {
                if (!IsBound) return;
                IsBound = false;
                _bindings.Remove(this);
            }
        }
    }
}
